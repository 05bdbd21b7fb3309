// Stand-in for Doozy UI's message system: named game events dispatched to listeners.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Doozy.Engine
{
    public class Message
    {
        private static readonly Dictionary<(Type, string), List<Delegate>> s_listeners = new Dictionary<(Type, string), List<Delegate>>();

        static Message()
        {
            UnityEngine.Engine.Resetting += () =>
            {
                s_listeners.Clear();
                GameEventMessage.SentEvents.Clear();
            };
        }

        public static void AddListener<T>(string messageName, Action<T> callback) where T : Message
        {
            if (!s_listeners.TryGetValue((typeof(T), messageName), out var list))
            {
                list = new List<Delegate>();
                s_listeners[(typeof(T), messageName)] = list;
            }
            list.Add(callback);
        }

        public static void RemoveListener<T>(string messageName, Action<T> callback) where T : Message
        {
            if (s_listeners.TryGetValue((typeof(T), messageName), out var list))
            {
                list.Remove(callback);
            }
        }

        public static void Send<T>(string messageName, T message) where T : Message
        {
            if (s_listeners.TryGetValue((typeof(T), messageName), out var list))
            {
                foreach (var callback in list.ToArray())
                {
                    ((Action<T>)callback).Invoke(message);
                }
            }
        }
    }

    public class GameEventMessage : Message
    {
        public static readonly List<string> SentEvents = new List<string>();

        public string EventName { get; }

        public GameEventMessage(string eventName)
        {
            EventName = eventName;
        }

        public static void SendEvent(string gameEvent)
        {
            SentEvents.Add(gameEvent);
            Send(gameEvent, new GameEventMessage(gameEvent));
        }
    }
}
