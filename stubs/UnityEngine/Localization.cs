// Stand-in for Unity Localization: a LocalizedString holds its entry's text, formatted with SmartFormat when it has arguments.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEngine.Localization
{
    /// <summary>
    /// Text is returned as stored, or formatted through SmartFormat when Arguments are set;
    /// subscribing to StringChanged calls the handler at once.
    /// </summary>
    [Serializable]
    public class LocalizedString
    {
        public delegate void ChangeHandler(string value);

        [SerializeField] private string _text = "";
        [NonSerialized] private ChangeHandler _stringChanged;

        public LocalizedString() { }
        public LocalizedString(string text) { _text = text ?? ""; }

        public IList<object> Arguments { get; set; }

        public event ChangeHandler StringChanged
        {
            add
            {
                _stringChanged += value;
                value(GetLocalizedString());
            }
            remove => _stringChanged -= value;
        }

        public string GetLocalizedString() =>
            Arguments != null && Arguments.Count > 0 ? SmartFormat.Smart.Format(_text ?? "", Arguments.ToArray()) : _text ?? "";

        public void RefreshString() => _stringChanged?.Invoke(GetLocalizedString());

        public override string ToString() => GetLocalizedString();
    }
}

namespace UnityEngine.Localization.SmartFormat
{
    public static class Smart
    {
        public static string Format(string format, params object[] args) => global::SmartFormat.Smart.Format(format, args);
    }
}
