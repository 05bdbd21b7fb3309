/*
 * Base for equippable tools: Enable activates the object and plays a short squash along local z,
 * Disable deactivates it.
 */
using DG.Tweening;
using UnityEngine;

namespace FireworksMania.Interactions.Tools
{
    public abstract class BaseTool : MonoBehaviour
    {
        protected  bool AnimateOnEnable { get; set; } = true;

        private Vector3 _equipScaleEffectStrength = new Vector3(0, 0, -0.3f);
        private float _equipScaleEffectDuration = 0.1f;

        public virtual void Disable()
        {
            gameObject.SetActive(false);
        }

        public virtual void Enable()
        {
            // Tools already active are left alone, so repeated Enable calls do not replay the
            // animation.
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
                if (AnimateOnEnable)
                {
                    PlayEquipAnimation();
                }
            }
        }

        protected void PlayEquipAnimation()
        {
            // Completing any running tween first stops overlapping punches from stacking scale
            // offsets.
            transform.DOKill(true);
            transform.DOPunchScale(_equipScaleEffectStrength, _equipScaleEffectDuration);
        }
    }
}
