/*
 * Lets the player erase objects that carry an IErasable component. While enabled it listens for
 * look-at events, outlines an erasable target in red and remembers it; on the primary action it
 * plays a sound at the target and calls Erase. Disable unsubscribes, hides the tooltip and clears
 * the highlight.
 */
using FireworksMania.Core.Behaviors;
using FireworksMania.Core.Messaging;
using FireworksMania.ScriptableObjects;
using UnityEngine;
using FireworksMania.Common;
using FireworksMania.Input;

namespace FireworksMania.Interactions.Tools
{
    public class EraserTool : BaseTool
    {
        [Header("Common")]
        private IErasable _currentLookingAtRemoveable;
        private GameObject _currentLookingAtGameObject;
        [SerializeField]
        private ObjectHighlighter _objectHighlighter;

        [Header("Sounds")]
        [SerializeField]
        [DarkTonic.MasterAudio.SoundGroup]
        private string _eraserSound;

        [Header("Tooltips")]
        public TooltipMetadata RemoveObjectTooltip;

        private void Awake()
        {
            if (_objectHighlighter == null)
            {
                Debug.LogError("Missing 'ObjectHighlighter'", this);
            }
        }

        public override void Enable()
        {
            // Subscribing only while enabled means a disabled eraser neither highlights nor tracks
            // targets.
            Messenger.AddListener<MessengerEventPlayerLookAtObject>(OnPlayerLookAtObject);

            RemoveObjectTooltip.Show();
            base.Enable();
        }

        public override void Disable()
        {
            Messenger.RemoveListener<MessengerEventPlayerLookAtObject>(OnPlayerLookAtObject);

            RemoveObjectTooltip.Hide();
            // Passing null runs the not-erasable branch, which stops the highlight and clears both
            // references.
            OnLookingAtGameObjectChanged(null);
            base.Disable();
        }

        private void OnPlayerLookAtObject(MessengerEventPlayerLookAtObject args)
        {
            OnLookingAtGameObjectChanged(args.GameObject);
        }

        private void OnLookingAtGameObjectChanged(GameObject lookingAtObject)
        {
            // Null when nothing is looked at or the object has no IErasable component.
            _currentLookingAtRemoveable = lookingAtObject?.GetComponent<IErasable>();
            var isLookingAtErasable = _currentLookingAtRemoveable != null;
            if (isLookingAtErasable)
            {
                _currentLookingAtGameObject = lookingAtObject;
                _objectHighlighter.StartHighlight(_currentLookingAtGameObject, ObjectHighlighter.HighlightColor.Red);
            }
            else
            {
                // Stops whatever object the highlighter currently tracks.
                _objectHighlighter.StopHighlight();
                _currentLookingAtGameObject = null;
                _currentLookingAtRemoveable = null;
            }
        }

        private void Update()
        {
            if (InputManager.Instance.PrimaryActionPressed)
            {
                if (_currentLookingAtRemoveable != null)
                {
                    // The sound position is read before Erase runs.
                    Messenger.Broadcast(
                        new MessengerEventPlaySoundAtVector3(_eraserSound, _currentLookingAtGameObject.transform.position, false));

                    _currentLookingAtRemoveable.Erase();
                    // Cleared so pressing again does nothing until a new look-at event supplies a
                    // target; the game object and its highlight are left as they are.
                    _currentLookingAtRemoveable = null;        
                }
            }
        }
    }
}
