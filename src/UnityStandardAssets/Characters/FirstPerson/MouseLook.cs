using System;
using UnityEngine;

namespace UnityStandardAssets.Characters.FirstPerson
{
    [Serializable]
    public class MouseLook
    {
        [SerializeField]
        private float _xSensitivity = 2f;
        [SerializeField]
        private float _ySensitivity = 2f;
        [SerializeField]
        private float _minimumPitch = -90f;
        [SerializeField]
        private float _maximumPitch = 90f;

        private float _pitch;

        public float MouseXAxis { get; set; }
        public float MouseYAxis { get; set; }

        public void Init(Transform camera)
        {
            _pitch = camera.localEulerAngles.x;
            if (_pitch > 180f)
            {
                _pitch -= 360f;
            }
        }

        public void LookRotation(Transform character, Transform camera)
        {
            character.localRotation *= Quaternion.Euler(0f, MouseXAxis * _xSensitivity, 0f);
            _pitch = Mathf.Clamp(_pitch - MouseYAxis * _ySensitivity, _minimumPitch, _maximumPitch);
            camera.localRotation = Quaternion.Euler(_pitch, 0f, 0f);
        }

        public void ResetPitch(Transform camera)
        {
            _pitch = 0f;
            camera.localRotation = Quaternion.identity;
        }
    }
}
