/*
 * Zooms the player camera while the third action is held by easing its field of view toward 15
 * each frame. When the action is released, it eases the field of view back to the value read in
 * Start.
 */
using FireworksMania.Input;
using UnityEngine;

namespace FireworksMania.Interactions.Tools
{
    public class ZoomTool : MonoBehaviour
    {
        private float _targetZoomFieldOfView = 15f;
        private float _zoomSpeed = 10f;
        
        [SerializeField] private UnityEngine.Camera _playerCamera;
        
        private float _initialFieldOfView;
        private float _currentFieldOfView;

        private void Start()
        {
            if (_playerCamera == null)
            {
                Debug.LogError("Missing PlayerCamera, impossible to zoom without", this);
            }
            
            _initialFieldOfView = _currentFieldOfView = _playerCamera.fieldOfView;
        }

        private void Update()
        {
            if (InputManager.Instance.ThirdActionPressed)
            {
                // Lerp with t = 10 × deltaTime closes a fixed share of the gap each frame. At 60
                // fps t ≈ 0.167, so a 60° view becomes 52.5° on the first frame. Lerp clamps t, so
                // at 10 fps or slower the view snaps straight to the target.
                _currentFieldOfView = Mathf.Lerp(_playerCamera.fieldOfView, _targetZoomFieldOfView, _zoomSpeed * Time.deltaTime);
            }
            else if (_currentFieldOfView != _initialFieldOfView)
            {
                _currentFieldOfView = Mathf.Lerp(_currentFieldOfView, _initialFieldOfView, _zoomSpeed * Time.deltaTime);
            }

            // The camera is only written when the value differs.
            if (_currentFieldOfView != _playerCamera.fieldOfView)
            {
                _playerCamera.fieldOfView = _currentFieldOfView;
            }
        }
    }
}
