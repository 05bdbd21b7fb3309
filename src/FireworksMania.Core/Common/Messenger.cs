/*
 * A string-keyed event bus. Listeners are stored per event name as untyped delegates, so one name
 * can hold listeners for different message types. AddListener ignores empty names, null listeners
 * and duplicates. Broadcast calls the listeners for a name whose delegate type accepts the
 * message. Along the way it drops listeners whose Unity target was destroyed and logs listeners of
 * the wrong type or that throw.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FireworksMania.Core.Common
{
    [Obsolete("Use FireworksMania.Core.Messaging.Messenger instead, this one is only kept so older mods keep working")]
    public static class Messenger
    {
        /// <summary>
        /// Static, so listeners stay registered until removed or dropped during a broadcast.
        /// </summary>
        private static readonly Dictionary<string, List<Delegate>> _listeners = new Dictionary<string, List<Delegate>>();

        public static void AddListener<T>(string eventName, Action<T> listener)
        {
            if (string.IsNullOrEmpty(eventName) || listener == null)
            {
                return;
            }

            if (!_listeners.TryGetValue(eventName, out var listeners))
            {
                listeners = new List<Delegate>();
                _listeners.Add(eventName, listeners);
            }

            // Delegate equality means the same method on the same target is added only once.
            if (!listeners.Contains(listener))
            {
                listeners.Add(listener);
            }
        }

        public static void RemoveListener<T>(string eventName, Action<T> listener)
        {
            if (eventName != null && listener != null && _listeners.TryGetValue(eventName, out var listeners))
            {
                listeners.Remove(listener);
            }
        }

        public static void Broadcast<T>(string eventName, T message)
        {
            if (eventName == null || !_listeners.TryGetValue(eventName, out var listeners))
            {
                return;
            }

            // Iterates over a copy so listeners can add or remove themselves during the broadcast.
            foreach (var listener in listeners.ToArray())
            {
                // A delegate whose Unity object target has been destroyed is removed instead of
                // called.
                if (listener.Target is UnityEngine.Object target && target == null)
                {
                    listeners.Remove(listener);
                    continue;
                }

                // Action is contravariant, so a listener for a base class also receives derived
                // messages; any other mismatch is logged and skipped.
                if (!(listener is Action<T> action))
                {
                    Debug.LogError($"Listener for '{eventName}' expects '{listener.GetType().GetGenericArguments()[0].Name}' but got '{typeof(T).Name}'");
                    continue;
                }

                // A throwing listener is logged and the remaining listeners still run.
                try
                {
                    action.Invoke(message);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
