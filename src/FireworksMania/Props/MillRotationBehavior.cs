/*
 * Spins its object every frame around a local axis at a speed chosen at random once in Awake.
 */
using UnityEngine;

namespace FireworksMania.Props
{
    public class MillRotationBehavior : MonoBehaviour
    {
        private float _rotationSpeed = 5f;
        [SerializeField]
        private Vector3 _rotateAxis = new Vector3(0f, 0f, -1f);

        private void Awake()
        {
            // The base speed of 5 becomes a random value between 2.5 and 7.5 degrees per second,
            // so separate mills turn out of step.
            _rotationSpeed = Random.Range(_rotationSpeed * 0.5f, _rotationSpeed * 1.5f);
        }

        // Update is called once per frame
        private void Update()
        {
            transform.Rotate(_rotateAxis, _rotationSpeed * Time.deltaTime, Space.Self);
        }
    }
}
