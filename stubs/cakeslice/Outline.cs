// Replacement for cakeslice's outline effect: keeps the set of outlined renderers and their colour index.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace cakeslice
{
    public class Outline : MonoBehaviour
    {
        public int color;
    }

    public class OutlineEffect : MonoBehaviour
    {
        private readonly HashSet<Outline> _outlines = new HashSet<Outline>();

        public IReadOnlyCollection<Outline> Outlines => _outlines.Where(o => o != null).ToList();

        public void AddOutline(Outline outline)
        {
            _outlines.Add(outline);
        }

        public void RemoveOutline(Outline outline)
        {
            _outlines.Remove(outline);
        }
    }
}
