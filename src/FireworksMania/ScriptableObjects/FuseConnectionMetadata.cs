/*
 * Asset describing one kind of fuse connection: an identifying id, a display name, a burn rate in
 * metres per second and a material, all exposed read-only.
 */
using UnityEngine;

namespace FireworksMania.ScriptableObjects
{
    [CreateAssetMenu(fileName = "New Fuse Connection Type", menuName = "Fireworks Mania/Fuse Connection Type")]
    public class FuseConnectionMetadata : ScriptableObject
    {
        /// <summary>
        /// Used to uniquely identify this type
        /// </summary>
        [SerializeField] private string _typeId;

        [SerializeField] private string _typeName = "Unnamed fuse connection type";

        [SerializeField] private float _burnRateInMeterPerSecond = 1f;

        [SerializeField] private Material _material;

        /// <summary>
        /// Used to uniquely identify this type
        /// </summary>
        public string TypeId => _typeId;

        public string TypeName => _typeName;
        public float BurnRateInMeterPerSecond => _burnRateInMeterPerSecond;
        public Material Material => _material;

        /// <summary>
        /// Runs in the editor when the asset is loaded or edited. It only reports an empty id; it
        /// does not stop the asset from being saved.
        /// </summary>
        private void OnValidate()
        {
            if (string.IsNullOrEmpty(_typeId))
            {
                Debug.LogError("Missing TypeId", this);
            }
        }
    }
}
