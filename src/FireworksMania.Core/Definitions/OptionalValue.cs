using System;
using UnityEngine;

namespace FireworksMania.Core.Definitions
{
    /// <summary>
    /// A setting which can be left unset, so the map's default is kept (works for reference types too, unlike Nullable)
    /// </summary>
    [Serializable]
    public struct OptionalValue<T>
    {
        [SerializeField] private bool _hasValue;
        [SerializeField] private T _value;

        public OptionalValue(T value)
        {
            _hasValue = true;
            _value = value;
        }

        public bool HasValue => _hasValue;
        public T Value => _value;
    }
}
