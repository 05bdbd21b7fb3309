// Stand-in for Unity's Component, Behaviour, MonoBehaviour and ScriptableObject: messages, coroutines, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject _gameObject;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject?.transform;
        public override string name { get => _gameObject?.name ?? ""; set { if (_gameObject != null) _gameObject.name = value; } }
        public string tag { get => _gameObject.tag; set => _gameObject.tag = value; }
        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => _gameObject.GetComponent(type);
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => _gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();
        public void SendMessage(string methodName) => _gameObject.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => _gameObject.SendMessage(methodName, value);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => _gameObject.SendMessage(methodName, value, options);
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [NonSerialized] internal bool _awoken;
        [NonSerialized] internal bool _onEnableCalled;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (_gameObject != null && _gameObject.IsLive && _gameObject.activeInHierarchy && _awoken) Engine.SetEnabled(this, value);
            }
        }
        public bool isActiveAndEnabled => m_Enabled && _gameObject != null && _gameObject.activeInHierarchy && !_destroyed;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool _started;
        [NonSerialized] internal readonly List<Coroutine> _coroutines = new List<Coroutine>();
        [NonSerialized] internal readonly List<Engine.InvokeEntry> _invokes = new List<Engine.InvokeEntry>();


        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            if (_gameObject == null || !_gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!", this);
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            _coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine((IEnumerator)Engine.FindMessage(GetType(), methodName, 0)?.Invoke(this, null));
        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.Finish();
            _coroutines.Remove(routine);
        }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in _coroutines.Where(c => c.Runs(routine)).ToArray()) StopCoroutine(c);
        }
        public void StopAllCoroutines()
        {
            foreach (var c in _coroutines.ToArray()) c.Finish();
            _coroutines.Clear();
        }

        public void Invoke(string methodName, float time) => _invokes.Add(new Engine.InvokeEntry(methodName, Time.time + time, -1f));
        public void InvokeRepeating(string methodName, float time, float repeatRate) => _invokes.Add(new Engine.InvokeEntry(methodName, Time.time + time, repeatRate));
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            // Unity leaves the name of a new instance empty; this stub names it after the type.
            instance.name = type.Name;
            Engine.InitializeSerializedFields(instance, 0);
            Engine.CallMessage(instance, "Awake");
            Engine.CallMessage(instance, "OnEnable");
            return instance;
        }
    }
}
