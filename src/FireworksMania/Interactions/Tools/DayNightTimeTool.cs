/*
 * Adjusts how fast in-game time passes in Enviro and shows the clock on the tool. Each scroll step
 * moves a speed index between 0 and 7; Update maps the index to a cycle length, pauses the
 * simulation at 0, turns a watch arm to match and plays a sound. The current hour and minute are
 * written to the text every frame, and the tooltip follows Enable and Disable.
 */
using Enviro;
using FireworksMania.Core.Messaging;
using FireworksMania.Input;
using FireworksMania.ScriptableObjects;
using TMPro;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;

namespace FireworksMania.Interactions.Tools
{
    public class DayNightTimeTool : BaseTool
    {
        [Header("Models")]
        [SerializeField]
        private Transform _watchArm;

        [Header("UI")]
        [SerializeField]
        private TMP_Text _text;

        [Header("Sounds")]
        [SerializeField, SoundGroup]
        private string _speedModifySound;

        [Header("Tooltips")]
        [SerializeField]
        private TooltipMetadata _modifyDayNightTimeToolTip;

        /// <summary>
        /// Starts at 1, the 120-minute cycle, with the arm at -90 degrees.
        /// </summary>
        private int _currentDayNightTimeSpeedIndex = 1;

        private void Awake()
        {
            if (_watchArm == null) 
            {
                Debug.LogError("Missing DayNightTool watch arm reference", this);
            }

            if (_text == null)
            {
                Debug.LogError("Missing TextMeshPro", this);
            }

            // Sets the arm to match the starting index.
            UpdateWatchArm();
        }

        private void Start()
        {
            if (EnviroManager.instance == null)
            {
                Debug.LogWarning("Enviro not found - disabling DayNightTime Tool", this);
                // Disabling the component stops Update, which reads EnviroManager.instance every
                // frame.
                enabled = false;
            }
        }

        public override void Enable()
        {
            _modifyDayNightTimeToolTip.Show();
            base.Enable();
        }

        public override void Disable()
        {
            _modifyDayNightTimeToolTip.Hide();
            base.Disable();
        }

        private void Update()
        {
            var mouseWheelDelta = InputManager.Instance.Modifier;
            if (mouseWheelDelta != 0)
            {
                // Only the sign of the modifier counts: any positive value steps up exactly one
                // index per frame.
                int nextSpeedIndex = _currentDayNightTimeSpeedIndex;
                if (mouseWheelDelta > 0)
                {
                    nextSpeedIndex += 1;
                }
                else if (mouseWheelDelta < 0)
                {
                    nextSpeedIndex -= 1;
                }

                // Clamped to the eight indices handled by both switches; at either end further
                // scrolling changes nothing and plays no sound.
                nextSpeedIndex = Mathf.Clamp(nextSpeedIndex, 0, 7);
                if (_currentDayNightTimeSpeedIndex != nextSpeedIndex)
                {
                    _currentDayNightTimeSpeedIndex = nextSpeedIndex;
                    var cycleLength = GetCycleLengthInMinutes(nextSpeedIndex);
                    // Index 0 pauses time and leaves the last cycle length in the settings.
                    if (cycleLength == 0)
                    {
                        EnviroManager.instance.Time.Settings.simulate = false;
                    }
                    else
                    {
                        EnviroManager.instance.Time.Settings.cycleLengthInMinutes = cycleLength;
                        EnviroManager.instance.Time.Settings.simulate = true;
                    }

                    UpdateWatchArm();
                    PlayModifySpeedSound();
                }
            }

            // D2 pads to two digits, e.g. hour 7 and minute 5 show as 07:05.
            _text.text = $"{EnviroManager.instance.Time.hours:D2}:{EnviroManager.instance.Time.minutes:D2}";
        }

        private void UpdateWatchArm()
        {
            // The arm angle is -120 + 30 × index degrees, from -120 when paused to 90 at the
            // fastest, tweened over 0.2 s.
            switch (_currentDayNightTimeSpeedIndex)
            {
                case 0:
                    _watchArm.DOLocalRotate(new Vector3(0, 0, -120), 0.2f);
                    break;
                case 1:
                    _watchArm.DOLocalRotate(new Vector3(0, 0, -90), 0.2f);
                    break;
                case 2:
                    _watchArm.DOLocalRotate(new Vector3(0, 0, -60), 0.2f);
                    break;
                case 3:
                    _watchArm.DOLocalRotate(new Vector3(0, 0, -30), 0.2f);
                    break;
                case 4:
                    _watchArm.DOLocalRotate(new Vector3(0, 0, 0f), 0.2f);
                    break;
                case 5:
                    _watchArm.DOLocalRotate(new Vector3(0, 0, 30), 0.2f);
                    break;
                case 6:
                    _watchArm.DOLocalRotate(new Vector3(0, 0, 60), 0.2f);
                    break;
                case 7:
                    _watchArm.DOLocalRotate(new Vector3(0, 0, 90), 0.2f);
                    break;
            }
        }

        private float GetCycleLengthInMinutes(int index)
        {
            // Smaller values mean faster days: index 7 runs a full cycle in 0.2 minutes (12
            // seconds), index 1 in two hours.
            switch (index)
            {
                case 0:
                    return 0;
                case 1:
                    return 120;
                case 2:
                    return 30;
                case 3:
                    return 15;
                case 4:
                    return 5;
                case 5:
                    return 1;
                case 6:
                    return 0.5f;
                case 7:
                    return 0.2f;
                default:
                    return 120;
            }
        }

        private void PlayModifySpeedSound()
        {
            Messenger.Broadcast(new MessengerEventPlaySoundAtVector3(_speedModifySound, transform.position, false));
        }
    }
}
