/*
 * Lets UI buttons step the Slider on the same GameObject up or down by one unit.
 */
using UnityEngine;
using UnityEngine.UI;

namespace FireworksMania.UI.Settings
{
    [RequireComponent(typeof(Slider))]
    public class SliderActions : MonoBehaviour
    {
        Slider _slider;

        void Start()
        {
            this._slider = GetComponent<Slider>();
        }

        public void IncreaseValue()
        {
            // The Slider clamps the result to its minimum and maximum.
            this._slider.value++;
        }

        public void DecreaseValue()
        {
            this._slider.value--;
        }

    }
}
