/*
 * Draws outlines around an object and its child renderers by attaching or reusing an Outline
 * component on each renderer and registering it with a shared OutlineEffect, which the tooltip
 * says lives on a camera. The component tracks one object at a time: StartHighlight records it,
 * the parameterless StopHighlight clears whatever is recorded, and the overload stops any object
 * passed to it.
 */
using cakeslice;
using UnityEngine;

namespace FireworksMania.Interactions
{
    public class ObjectHighlighter : MonoBehaviour
    {
        /// <summary>
        /// The numeric value of each member is written to Outline.color, so the order matters:
        /// Purple is 0, Red 1, White 2.
        /// </summary>
        public enum HighlightColor
        {
            Purple,
            Red,
            White
        }

        [SerializeField]
        [Tooltip(
            "These are set on cameras, so you want to look for a camera with a OutlineEffect on it")]
        private OutlineEffect _outlineEffect;
        private GameObject _objectToHighlight;

        private void Awake()
        {
            if (_outlineEffect == null)
            {
                Debug.LogError("OutlineEffect is missing", this);
                // The return only ends Awake; the component stays enabled and later calls still
                // use the field.
                return;
            }
        }

        public void StartHighlight(GameObject objectToHighlight, HighlightColor highlightColor = HighlightColor.White)
        {
            // Repeat calls for the object already tracked return early, so outlines are not
            // re-added or recolored; a null argument is ignored and leaves the tracked object
            // unchanged.
            if (_objectToHighlight == objectToHighlight) { return; }

            if (objectToHighlight != null)
            {
                StartHighlightRender(objectToHighlight, highlightColor);
            }
        }

        public void StopHighlight()
        {
            StopHighlightRender(_objectToHighlight);
        }
        public void StopHighlight(GameObject objectToStopHighlight)
        {
            StopHighlightRender(objectToStopHighlight);
        }

        private void StartHighlightRender(GameObject objectToHighlight, HighlightColor highlightColor = HighlightColor.White)
        {        
            _objectToHighlight = objectToHighlight;

            Renderer[] childRenderers = _objectToHighlight.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < childRenderers.Length; i++)
            {
                // Particle renderers are skipped and never get an outline.
                if (childRenderers[i] is ParticleSystemRenderer) { continue; }

                // An existing Outline is reused, so repeated highlights add at most one Outline
                // component per renderer.
                Outline childHighlight = childRenderers[i].GetComponent<Outline>();
                if (childHighlight == null)
                {
                    childHighlight = childRenderers[i].gameObject.AddComponent<Outline>();
                }

                childHighlight.color = (int)highlightColor;
                childHighlight.enabled = true;

                _outlineEffect.AddOutline(childHighlight);
            }
        }

        private void StopHighlightRender(GameObject targetObject)
        {
            if (targetObject == null) { return; }

            Renderer[] childRenderers = targetObject.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < childRenderers.Length; i++)
            {
                Outline childHighlight = childRenderers[i].GetComponent<Outline>();
                if (childHighlight != null)
                {
                    // The Outline is disabled and unregistered but left on the object, ready for
                    // the next highlight to reuse.
                    childHighlight.enabled = false;

                    _outlineEffect.RemoveOutline(childHighlight);
                }
            }

            // The record is only cleared when the stopped object is the tracked one; stopping some
            // other object leaves it intact.
            if (targetObject == _objectToHighlight)
            {
                _objectToHighlight = null;
            }
        }
    }
}
