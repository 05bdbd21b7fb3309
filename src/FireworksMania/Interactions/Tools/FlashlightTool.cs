/*
 * Equippable wrapper around a Flashlight: Toggle switches it and swaps the two tooltips so only
 * the one for the next action is visible.
 */
using FireworksMania.ScriptableObjects;
using UnityEngine;

namespace FireworksMania.Interactions.Tools
{
    public class FlashlightTool : BaseTool
    {
        [SerializeField]
        private Flashlight _flashlight;

        [Header("Tooltips")]
        public TooltipMetadata TurnOnToolTip;
        public TooltipMetadata TurnOffToolTip;

        private void Start()
        {
            if (_flashlight == null)
            {
                Debug.LogError("Missing flashlight for the flashlight tool", this);
            }
        }

        private void OnEnable()
        {
            // Only the turn-on tooltip is shown on enable, matching a light that starts off.
            TurnOnToolTip.Show();
        }

        private void OnDisable()
        {
            // Both tooltips are hidden, whichever one was showing.
            TurnOnToolTip.Hide();
            TurnOffToolTip.Hide();
        }

        public void Toggle()
        {
            if (_flashlight.IsTurnedOn)
            {
                TurnOffToolTip.Hide();
                TurnOnToolTip.Show();

                _flashlight.TurnOff(true);
            }
            else
            {
                TurnOffToolTip.Show();
                TurnOnToolTip.Hide();

                _flashlight.TurnOn();
            }
        }
    }
}
