/*
 * Marks an object with a serialized flag, on by default, that ShouldBeIgnored reports for pick-up
 * checks.
 */
using UnityEngine;

namespace FireworksMania.Core.Behaviors
{
    [DisallowMultipleComponent]
    public class IgnorePickUpBehavior : MonoBehaviour, IIgnorePickUpBehavior
    {
        [SerializeField]
        private bool _shouldBeIgnored = true;

        public bool ShouldBeIgnored => _shouldBeIgnored;
    }
}
