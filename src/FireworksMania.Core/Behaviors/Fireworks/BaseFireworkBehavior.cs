using System;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using UnityEngine;

namespace FireworksMania.Core.Behaviors.Fireworks
{
    public class BaseFireworkBehavior : MonoBehaviour
    {
        [SerializeField]
        private Fuse _fuse;

        private bool _isUsed;

        public event Action<BaseFireworkBehavior> OnDestroyed;

        public Fuse Fuse => _fuse;

        protected virtual void Start()
        {
            if (_fuse == null)
            {
                Debug.LogError("Missing Fuse", this);
                return;
            }

            _fuse.OnFuseCompleted += OnFuseCompleted;
        }

        private void OnFuseCompleted(Fuse fuse)
        {
            if (_isUsed)
            {
                return;
            }

            _isUsed = true;
            OnUsed();
        }

        /// <summary>
        /// Invoked when the fuse has burned, the firework does its thing and is then removed
        /// </summary>
        protected virtual void OnUsed()
        {
            if (CoreSettings.AutoDespawnFireworks)
            {
                Destroy(gameObject);
            }
        }

        protected virtual void OnDestroy()
        {
            if (_fuse != null)
            {
                _fuse.OnFuseCompleted -= OnFuseCompleted;
            }

            OnDestroyed?.Invoke(this);
        }
    }
}
