// Stand-in for QFSW's Quantum Console: the console's open/closed state and its events, lines go to the log; scan rule types.
using System;
using System.Reflection;
using UnityEngine;

namespace QFSW.QC
{
    public class QuantumConsole : MonoBehaviour
    {
        public static QuantumConsole Instance { get; private set; }

        public event Action OnActivate;
        public event Action OnDeactivate;

        static QuantumConsole()
        {
            Engine.Resetting += () => Instance = null;
        }

        public bool IsActive { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void Activate(bool shouldFocus = true)
        {
            IsActive = true;
            OnActivate?.Invoke();
        }

        public void Deactivate()
        {
            IsActive = false;
            OnDeactivate?.Invoke();
        }

        /// <summary>
        /// Writes to the Unity log in this stub, unlike Quantum Console, which prints the text in
        /// its own console window.
        /// </summary>
        public void LogToConsole(string logText, bool newLine = true)
        {
            Debug.Log(logText);
        }
    }

    public enum ScanRuleResult
    {
        Accept,
        Reject
    }

    public interface IQcScanRule
    {
        ScanRuleResult ShouldScan<T>(T entity) where T : ICustomAttributeProvider;
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
    public class CommandDescriptionAttribute : Attribute
    {
        public readonly string Description;

        public CommandDescriptionAttribute(string description)
        {
            Description = description;
        }
    }

    public static class QuantumMacros { }
    public static class QuantumRegistry { }
}

namespace QFSW.QC.Extras
{
    public static class SceneCommands { }
    public static class HttpCommands { }
    public static class FileCommands { }
    public static class CoroutineCommands { }
    public static class MegaCommands { }
    public static class TypeCommands { }
    public static class GraphicsCommands { }
    public static class ScreenCommands { }
}
