/*
 * Lets the player link fuses by looking at fuse connection points and pressing the primary action.
 * The first press picks a source point. Each later press on a different fuse spawns a
 * FuseConnection between the source and the looked-at fuse, then makes that point the new source,
 * so links can be chained. Look-at events from the Messenger, received only while the tool is
 * enabled, set the looked-at point, the highlight and the tooltips. Update reads input each frame,
 * and LateUpdate stretches a line from the source point to the tool. The modifier input steps
 * through the configured fuse types, and connections are kept as children of the FireworksManager
 * transform, which is searched to find or remove them.
 */
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using FireworksMania.Common;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Tools;
using FireworksMania.Fireworks.Parts;
using FireworksMania.Input;
using FireworksMania.ScriptableObjects;
using TMPro;
using UnityEngine;

namespace FireworksMania.Interactions.Tools
{
    public class FuseConnectionTool : BaseTool, IFuseConnectionTool
    {
        [Header("UI")]
        [SerializeField]
        private TMP_Text _fuseTypeText;

        [Header("Sounds")]
        [SerializeField, SoundGroup]
        private string _fuseConnectionStripSound;

        [SerializeField, SoundGroup]
        private string _fuseTypeSelectedSound;


        [Header("Common")]
        [SerializeField]
        private Transform _fuseConnectionPointAtTool;

        [SerializeField]
        private ObjectHighlighter _objectHighlighter;

        [SerializeField]
        private FuseConnection _fuseConnectionPrefab;

        /// <summary>
        /// Updated by look-at events; null when the looked-at object has no
        /// IHaveFuseConnectionPoint.
        /// </summary>
        private IFuseConnectionPoint _currentLookingAtFuseConnectionPoint;
        /// <summary>
        /// Checked with both != null and Equals(null) throughout, because an interface reference to
        /// a destroyed Unity object is not C# null, but UnityEngine.Object's Equals reports it as
        /// null.
        /// </summary>
        private IFuseConnectionPoint _currentSourceFuseConnectionPoint;

        [SerializeField]
        private FuseConnectionMetadata[] _fuseConnectionTypes;
        /// <summary>
        /// The type handed to each new connection; it also sets the text and both materials.
        /// </summary>
        private FuseConnectionMetadata _currentFuseConnectionType;
        /// <summary>
        /// Kept within 0 to _fuseConnectionTypes.Length - 1 by the clamp in UpdateFuseType.
        /// </summary>
        private int _currentFuseConnectionTypeIndex;

        [SerializeField]
        private LineRenderer _fuseToToolLineRenderer;

        [SerializeField]
        private Renderer _toolTipRenderer;

		[Header("Tooltips")]
        public TooltipMetadata BeginConnectFuseTooltip;
        public TooltipMetadata CancelConnectFuseTooltip;
        public TooltipMetadata DetachConnectedFusesToolTip;
        public TooltipMetadata SwitchFuseTypeToolTip;

        public GameObject CurrentGameObject
        {
            get { return gameObject; }
        }

        /// <summary>
        /// Applies the first fuse type so the text, line and tip materials start out set; indexing
        /// element 0 needs at least one entry.
        /// </summary>
        private void Awake()
        {
            SetFuseConnection(0);
        }

        private void Start()
        {
            if (_fuseTypeText == null)
            {
                Debug.LogError("Missing Fusetime text", this);
            }

            if (_fuseToToolLineRenderer == null)
            {
                Debug.LogError("Missing 'LineRenderer'", this);
            }

            if (_fuseConnectionTypes == null || _fuseConnectionTypes.Length == 0)
            {
                Debug.LogError("Yo, we are missing some FuseConnectionMetadata here", this);
            }

            if (_objectHighlighter == null)
            {
                Debug.LogError("Missing 'ObjectHighlighter'", this);
            }

            // Hidden until Update picks a source point.
            _fuseToToolLineRenderer.enabled = false;
        }

        public override void Enable()
        {
            Messenger.AddListener<MessengerEventPlayerLookAtObject>(OnPlayerLookAtObject);
            Messenger.Broadcast(new MessengerEventFuseConnectionToolEnableChanged(this, true));

            base.Enable();

            // Disable does not clear the source, so a selection survives a disable/enable cycle,
            // but only while its fuse is neither used nor ignited; otherwise the selection is
            // dropped.
            if (_currentSourceFuseConnectionPoint != null && !_currentSourceFuseConnectionPoint.Fuse.IsUsed && !_currentSourceFuseConnectionPoint.Fuse.IsIgnited)
            {
                CancelConnectFuseTooltip.Show();
            }
            else
            {
                CancelConnectFuseTooltip.Hide();
                ClearSelection();
            }

            SwitchFuseTypeToolTip.Show();
        }

        public override void Disable()
        {
            Messenger.RemoveListener<MessengerEventPlayerLookAtObject>(OnPlayerLookAtObject);
            Messenger.Broadcast(new MessengerEventFuseConnectionToolEnableChanged(this, false));

            BeginConnectFuseTooltip.Hide();
            CancelConnectFuseTooltip.Hide();
            DetachConnectedFusesToolTip.Hide();
            SwitchFuseTypeToolTip.Hide();

            // Passing null clears the looked-at point, stops the highlight and, through
            // UpdateTooltips, hides the connect and detach tooltips.
            OnLookingAtGameObjectChanged(null);
            base.Disable();
        }

        private void OnPlayerLookAtObject(MessengerEventPlayerLookAtObject args)
        {
            OnLookingAtGameObjectChanged(args.GameObject);
        }

        private void OnLookingAtGameObjectChanged(GameObject lookingAtObject)
        {
            var fuseConnectionPoint = lookingAtObject?.GetComponent<IHaveFuseConnectionPoint>();
            if (fuseConnectionPoint != null)
            {
                _currentLookingAtFuseConnectionPoint = fuseConnectionPoint.ConnectionPoint;
                _objectHighlighter.StartHighlight(lookingAtObject, ObjectHighlighter.HighlightColor.White);
            }
            else
            {
                _currentLookingAtFuseConnectionPoint = null;
                _objectHighlighter.StopHighlight();
            }

            UpdateTooltips();
        }

        private void UpdateTooltips()
        {
            // The connect tooltip is hidden when the looked-at point is already the source; the
            // detach tooltip shows when any connection references the looked-at fuse.
            if (_currentLookingAtFuseConnectionPoint != null && !_currentLookingAtFuseConnectionPoint.Equals(null))
            {
                if (_currentLookingAtFuseConnectionPoint != _currentSourceFuseConnectionPoint)
                {
                    BeginConnectFuseTooltip.Show();
                }
                else
                {
                    BeginConnectFuseTooltip.Hide();
                }
                

                var hasFuseConnections = GetFuseConnections(_currentLookingAtFuseConnectionPoint.Fuse).Any();
                if (hasFuseConnections)
                {
                    DetachConnectedFusesToolTip.Show();
                }
                else
                {
                    DetachConnectedFusesToolTip.Hide();
                }
            }
            else
            {
                BeginConnectFuseTooltip.Hide();
                DetachConnectedFusesToolTip.Hide();
            }
        }

        private void Update()
        {
            UpdateFuseType();

            // Needs a live looked-at point whose fuse exists and is neither used nor ignited. Each
            // branch makes the looked-at point the source, so further frames aimed at the same
            // point do nothing more.
            if (_currentLookingAtFuseConnectionPoint != null 
                && !_currentLookingAtFuseConnectionPoint.Equals(null) 
                && _currentLookingAtFuseConnectionPoint.Fuse != null
                && !_currentLookingAtFuseConnectionPoint.Fuse.IsUsed
                && !_currentLookingAtFuseConnectionPoint.Fuse.IsIgnited  
                && InputManager.Instance.PrimaryActionPressed
            )
            {
                if (_currentSourceFuseConnectionPoint == null || _currentSourceFuseConnectionPoint.Equals(null))
                {
                    SetCurrentSourceFuseConnectionPoint(_currentLookingAtFuseConnectionPoint);

                    PlayFuseConnectionSound(_currentLookingAtFuseConnectionPoint.Position);
                    _fuseToToolLineRenderer.enabled = true;
                }
                else if(_currentSourceFuseConnectionPoint.Fuse != _currentLookingAtFuseConnectionPoint.Fuse)
                {
                    // A duplicate pair in either direction is skipped, yet the point still becomes
                    // the source. For example, aiming at A, then B, then C yields the links A–B
                    // and B–C.
                    if(!FuseConnectionExists(_currentSourceFuseConnectionPoint.Fuse, _currentLookingAtFuseConnectionPoint.Fuse))
                    {
                        // Parented under FireworksManager so FuseConnectionExists and
                        // GetFuseConnections can find it.
                        var fuseConnection = Instantiate(_fuseConnectionPrefab, FireworksManager.Instance.transform);
                        fuseConnection.SetupConnection(_currentSourceFuseConnectionPoint.Fuse, _currentLookingAtFuseConnectionPoint.Fuse, _currentFuseConnectionType);

                        PlayFuseConnectionSound(_currentLookingAtFuseConnectionPoint.Position);
                    }

                    SetCurrentSourceFuseConnectionPoint(_currentLookingAtFuseConnectionPoint);
                }
                UpdateTooltips();
            }

            // Secondary action while aiming at a point with no source selected removes that fuse's
            // connections. In every case the selection is then cleared, so a first press with a
            // source only cancels it.
            if (InputManager.Instance.SecondaryActionTriggered)
            {
                if(_currentLookingAtFuseConnectionPoint != null)
                {
                    if(_currentSourceFuseConnectionPoint == null || _currentSourceFuseConnectionPoint.Equals(null))
                    {
                        ClearAllFuseConnections(_currentLookingAtFuseConnectionPoint);
                    }
                }

                ClearSelection();
            }
        }

        /// <summary>
        /// Scans all FuseConnection children on each call and matches the pair in either order.
        /// </summary>
        private bool FuseConnectionExists(Fuse fuseA, Fuse fuseB)
        {
            return FireworksManager.Instance.transform.GetComponentsInChildren<FuseConnection>().Any(
                x => (x.FuseA == fuseA && x.FuseB == fuseB) || (x.FuseA == fuseB && x.FuseB == fuseA)
            );
        }

        /// <summary>
        /// A positive modifier steps up one type and a negative one steps down one, on every frame
        /// it is nonzero. The clamp stops wrapping: with 3 types at index 2, a positive input stays
        /// at 2 and plays no sound.
        /// </summary>
        private void UpdateFuseType()
        {
            var fuseTypeSelectInput = InputManager.Instance.Modifier;
            var nextFuseConnectionTypeIndex = _currentFuseConnectionTypeIndex;

            if (fuseTypeSelectInput > 0)
            {
                nextFuseConnectionTypeIndex++;
            }
            else if (fuseTypeSelectInput < 0)
            {
                nextFuseConnectionTypeIndex--;
            }
            nextFuseConnectionTypeIndex = Mathf.Clamp(nextFuseConnectionTypeIndex, 0, _fuseConnectionTypes.Length - 1);

            if (_currentFuseConnectionTypeIndex != nextFuseConnectionTypeIndex)
            {
                _currentFuseConnectionTypeIndex = nextFuseConnectionTypeIndex;
                SetFuseConnection(_currentFuseConnectionTypeIndex);
                PlayFuseTypeSelectionSound();
            }
        }

        /// <summary>
        /// For example, a type named Fast with burn rate 2 shows "Fast (2 m/s)".
        /// </summary>
        private void SetFuseConnection(int index)
        {
            _currentFuseConnectionType = _fuseConnectionTypes[index];
            _fuseTypeText.text = $"{_currentFuseConnectionType.TypeName} ({_currentFuseConnectionType.BurnRateInMeterPerSecond} m/s)";
            _fuseToToolLineRenderer.material = _currentFuseConnectionType.Material;
            _toolTipRenderer.material = _currentFuseConnectionType.Material;
        }

        private void PlayFuseConnectionSound(Vector3 connectionPosition)
        {
            Messenger.Broadcast(new MessengerEventPlaySoundAtVector3(_fuseConnectionStripSound, connectionPosition, false));
        }

        private void PlayFuseTypeSelectionSound()
        {
            Messenger.Broadcast(new MessengerEventPlaySoundAtVector3(_fuseTypeSelectedSound, transform.position, false));
        }

        /// <summary>
        /// Turns off the previous source before flagging the new one, so this tool marks one active
        /// source at a time; the argument must not be null.
        /// </summary>
        private void SetCurrentSourceFuseConnectionPoint(IFuseConnectionPoint fuseConnectionPoint)
        {
            if (_currentSourceFuseConnectionPoint != null && !_currentSourceFuseConnectionPoint.Equals(null))
            {
                _currentSourceFuseConnectionPoint.SetAsActiveSource(false);
            }

            _currentSourceFuseConnectionPoint = fuseConnectionPoint;
            _currentSourceFuseConnectionPoint.SetAsActiveSource(true);
            CancelConnectFuseTooltip.Show();
        }

        /// <summary>
        /// LateUpdate runs after every Update, so the line uses this frame's source and tool
        /// positions. Point 0 is the source and point 1 is the tool tip.
        /// </summary>
        private void LateUpdate()
        {
            if (_currentSourceFuseConnectionPoint != null && !_currentSourceFuseConnectionPoint.Equals(null))
            {
                _fuseToToolLineRenderer.SetPosition(0, _currentSourceFuseConnectionPoint.Position);
                _fuseToToolLineRenderer.SetPosition(1, _fuseConnectionPointAtTool.position);
            }
        }

        /// <summary>
        /// Always drops the source and hides the line, even when the stored reference is already
        /// destroyed.
        /// </summary>
        private void ClearSelection()
        {
            if(_currentSourceFuseConnectionPoint != null && !_currentSourceFuseConnectionPoint.Equals(null)) 
            {
                _currentSourceFuseConnectionPoint.SetAsActiveSource(false);
                CancelConnectFuseTooltip.Hide();
            }

            _currentSourceFuseConnectionPoint = null;
            _fuseToToolLineRenderer.enabled = false;
        }

        /// <summary>
        /// Removes every connection touching this fuse, whichever end it sits on.
        /// </summary>
        private void ClearAllFuseConnections(IFuseConnectionPoint fuseConnectionPoint)
        {
            foreach (var fuseConnection in GetFuseConnections(fuseConnectionPoint.Fuse))
            {
                Destroy(fuseConnection.gameObject);
            }

            DetachConnectedFusesToolTip.Hide();
        }

        /// <summary>
        /// Lazy query; it is evaluated again on each enumeration, so it reflects connections added
        /// or destroyed since.
        /// </summary>
        private IEnumerable<FuseConnection> GetFuseConnections(Fuse fuse)
        {
            return FireworksManager.Instance.transform.GetComponentsInChildren<FuseConnection>().Where(x => x.FuseA == fuse || x.FuseB == fuse);
        }
    }
}
