/*
 * Static publish/subscribe hub keyed by message type. Listeners live in one shared dictionary with
 * one list per type. Broadcast calls the list for the compile-time type T, and Cleanup drops every
 * list whose type was not marked permanent. Because dispatch uses typeof(T), a derived message
 * broadcast through a base-typed variable reaches only the base-type listeners.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FireworksMania.Core.Messaging
{
    public static class Messenger
    {
        private static readonly Dictionary<Type, List<Delegate>> _listeners = new Dictionary<Type, List<Delegate>>();
        private static readonly HashSet<Type> _permanentMessageTypes = new HashSet<Type>();

        public static void AddListener<T>(Action<T> listener)
        {
            if (listener == null)
            {
                return;
            }

            if (!_listeners.TryGetValue(typeof(T), out var listeners))
            {
                listeners = new List<Delegate>();
                _listeners.Add(typeof(T), listeners);
            }

            // Delegate equality compares target and method, so registering the same handler twice
            // keeps a single entry.
            if (!listeners.Contains(listener))
            {
                listeners.Add(listener);
            }
        }

        public static void RemoveListener<T>(Action<T> listener)
        {
            // An unknown listener is ignored, and an emptied list stays in the dictionary until
            // Cleanup removes its type.
            if (listener != null && _listeners.TryGetValue(typeof(T), out var listeners))
            {
                listeners.Remove(listener);
            }
        }

        public static void Broadcast<T>(T message)
        {
            if (!_listeners.TryGetValue(typeof(T), out var listeners) || listeners.Count == 0)
            {
                return;
            }

            // Listeners may add or remove listeners while we are broadcasting
            foreach (var listener in listeners.ToArray())
            {
                // A throwing listener is logged, and the remaining listeners still run.
                try
                {
                    ((Action<T>)listener).Invoke(message);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// Listeners of permanent message types survive Cleanup, e.g. for managers living across scenes
        /// </summary>
        public static void MarkAsPermanent<T>()
        {
            _permanentMessageTypes.Add(typeof(T));
        }

        public static void Cleanup()
        {
            // The keys are copied first because removing entries while enumerating the
            // dictionary's own key collection would throw; permanent marks are never cleared.
            foreach (var messageType in new List<Type>(_listeners.Keys))
            {
                if (!_permanentMessageTypes.Contains(messageType))
                {
                    _listeners.Remove(messageType);
                }
            }
        }
    }
}
