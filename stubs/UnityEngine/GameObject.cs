// Stand-in for UnityEngine.GameObject: components, activation, hierarchy queries, SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal Engine.SceneData _scene;
        internal bool _isPrefab;
        private readonly Transform _transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Engine.CreationScene, false) { }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var type in components) AddComponent(type);
        }
        internal GameObject(string name, Engine.SceneData scene, bool isPrefab)
        {
            this.name = name;
            _isPrefab = isPrefab;
            _transform = new Transform();
            _transform._gameObject = this;
            _components.Add(_transform);
            if (!isPrefab && scene != null)
            {
                _scene = scene;
                scene.Roots.Add(this);
            }
        }

        public Transform transform => _transform;
        public GameObject gameObject => this;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (_transform.parent is null || _transform.parent.gameObject.activeInHierarchy);
        public bool isStatic { get; set; }
        public Scene scene => new Scene(Root._scene);
        internal GameObject Root => _transform.root.gameObject;
        internal bool IsLive => !_destroyed && Root._scene != null && Root._scene.Loaded;

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            var wasActive = activeInHierarchy;
            _activeSelf = value;
            if (!IsLive) return;
            if (!wasActive && activeInHierarchy) Engine.Activate(this);
            else if (wasActive && !activeInHierarchy) Engine.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && GetComponent(t) == null) AddComponent(t);
                }
            }
            var component = (Component)Activator.CreateInstance(componentType, true);
            Engine.InitializeSerializedFields(component, 0);
            component._gameObject = this;
            _components.Add(component);
            if (IsLive && activeInHierarchy) Engine.Wake(component);
            return component;
        }

        public T GetComponent<T>() => Alive().OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => Alive().FirstOrDefault(type.IsInstanceOfType);
        public Component GetComponent(string type) => Alive().FirstOrDefault(c => c.GetType().Name == type);
        public T[] GetComponents<T>() => Alive().OfType<T>().ToArray();
        public Component[] GetComponents(Type type) => Alive().Where(type.IsInstanceOfType).ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var result = new List<T>();
            Collect(this, includeInactive, result);
            return result.ToArray();
        }
        public T GetComponentInParent<T>()
        {
            for (var t = _transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
        private static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            result.AddRange(go.GetComponents<T>());
            foreach (var child in go._transform._children.ToArray()) Collect(child.gameObject, includeInactive, result);
        }
        private IEnumerable<Component> Alive() => _components.Where(c => !c._destroyed);

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            var received = false;
            foreach (var behaviour in Alive().OfType<MonoBehaviour>().ToArray())
            {
                // Disabled behaviours are skipped here; Unity still delivers the message to
                // disabled scripts on an active object.
                if (!behaviour.isActiveAndEnabled) continue;
                var method = Engine.FindMessage(behaviour.GetType(), methodName, value == null ? 0 : 1);
                if (method == null) continue;
                received = true;
                Engine.Call(behaviour, method, value == null ? Array.Empty<object>() : new[] { value });
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError($"SendMessage {methodName} has no receiver!", this);
            }
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: go.AddComponent<CapsuleCollider>(); break;
                // Cylinder, Plane and Quad get a BoxCollider here; Unity gives a cylinder a
                // CapsuleCollider and a plane or quad a MeshCollider.
                default: go.AddComponent<BoxCollider>(); break;
            }
            return go;
        }

        public static GameObject Find(string name) => Engine.AllSceneObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
    }
}
