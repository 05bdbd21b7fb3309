/*
 * Base class for the game tests. Each instance resets the simulated engine into its own temporary
 * data folder, clears static messenger and manager state, and starts recording log output; Dispose
 * removes the log hook and resets the engine again. The static helpers build objects inactive, set
 * serialized fields by name through Inspector, and drive key input and frames. Test
 * parallelization is turned off for the assembly, so tests that share this process-wide state run
 * one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using FireworksMania.Common;
using FireworksMania.Inventory;
using FireworksMania.Persistance;
using FireworksMania.ScriptableObjects;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FireworksMania.Tests
{
    // Each test starts a fresh player: its own data folder, no scenes, no listeners left by another test.
    public abstract class GameTest : IDisposable
    {
        /// <summary>
        /// Types whose static fields the constructor wipes before each test.
        /// </summary>
        private static readonly Type[] StaticHolders =
        {
            typeof(Core.Messaging.Messenger), typeof(Core.Common.Messenger), typeof(GlobalSettings),
            typeof(InventoryManager), typeof(BlueprintManager), typeof(TooltipMetadata)
        };

        /// <summary>
        /// A new GUID per instance gives each test its own folder under the system temp path.
        /// </summary>
        protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "fm-tests", Guid.NewGuid().ToString("N"));
        protected readonly List<(string Message, LogType Type)> Log = new List<(string, LogType)>();

        protected GameTest()
        {
            Engine.Reset(DataPath);
            GlobalSettings.ApplyGlobalSettingsToCoreSettings();
            foreach (var type in StaticHolders)
            {
                foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    // Delegate fields such as event handlers are set to null. Any other field
                    // whose type has a parameterless Clear, such as a list or dictionary, is
                    // emptied in place. Fields without such a method are left unchanged.
                    if (typeof(Delegate).IsAssignableFrom(field.FieldType)) field.SetValue(null, null);
                    else field.FieldType.GetMethod("Clear", Type.EmptyTypes)?.Invoke(field.GetValue(null), null);
                }
            }
            // The handler is attached after the reset, so only this test's messages end up in Log.
            Application.logMessageReceived += OnLog;
        }

        public void Dispose()
        {
            // The handler is removed because logMessageReceived is static, so a finished test
            // would otherwise keep receiving and storing log messages.
            Application.logMessageReceived -= OnLog;
            Engine.Reset(DataPath);
        }

        private void OnLog(string message, string stackTrace, LogType type) => Log.Add((message, type));

        /// <summary>
        /// Matches by substring; a null type accepts messages of any log type.
        /// </summary>
        protected bool Logged(string text, LogType? type = null) => Log.Exists(l => l.Message.Contains(text) && (type == null || l.Type == type));

        // A scene object is built inactive, its serialized fields set, then activated: what loading a scene does.
        protected static GameObject Build(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>
        /// Unlike Build, this object stays active. A null parent leaves it at the scene root, and z
        /// sets only its local depth.
        /// </summary>
        protected static GameObject Child(string name, Transform parent = null, float z = 0f)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = new Vector3(0f, 0f, z);
            return go;
        }

        // One press of a key, as a player taps it: down for a frame, then up for a frame.
        protected static void Tap(string key)
        {
            Keyboard.Press(key);
            Engine.RunFrames(1);
            Keyboard.Release(key);
            Engine.RunFrames(1);
        }

        /// <summary>
        /// Passing in an earlier list lets several message types record into one list in arrival
        /// order.
        /// </summary>
        protected static List<object> Listen<T>(List<object> heard = null)
        {
            heard ??= new List<object>();
            Core.Messaging.Messenger.AddListener<T>(m => heard.Add(m));
            return heard;
        }

        protected static T Add<T>(GameObject go, params (string Field, object Value)[] fields) where T : Component
        {
            // Fields are set right after AddComponent. On an inactive object from Build this
            // happens before the component's Awake, as scene loading would do.
            var component = go.AddComponent<T>();
            foreach (var (field, value) in fields) Inspector.Set(component, field, value);
            return component;
        }

        protected static T Asset<T>(params (string Field, object Value)[] fields) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            foreach (var (field, value) in fields) Inspector.Set(asset, field, value);
            return asset;
        }
    }
}
