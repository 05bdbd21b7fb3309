// Stand-in for Unity's rendering: renderers, materials, camera projection, lights, particles and curves as plain state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        [SerializeField] private Material[] _sharedMaterials = new Material[0];
        [NonSerialized] private bool _instanced;
        /// <summary>
        /// The size is the transform's lossy scale around its position, not the mesh or particle
        /// extents that Unity's Renderer.bounds covers.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
        public Material sharedMaterial
        {
            get => _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null;
            set => _sharedMaterials = new[] { value };
        }
        public Material[] sharedMaterials { get => (Material[])_sharedMaterials.Clone(); set => _sharedMaterials = (Material[])(value ?? new Material[0]).Clone(); }
        public Material material
        {
            get => materials.Length > 0 ? _sharedMaterials[0] : null;
            set
            {
                sharedMaterial = value;
                _instanced = true;
            }
        }
        public Material[] materials
        {
            get
            {
                if (!_instanced)
                {
                    _instanced = true;
                    for (var i = 0; i < _sharedMaterials.Length; i++)
                    {
                        if (_sharedMaterials[i] != null) _sharedMaterials[i] = new Material(_sharedMaterials[i]) { name = _sharedMaterials[i].name + " (Instance)" };
                    }
                }
                return sharedMaterials;
            }
            set
            {
                sharedMaterials = value;
                _instanced = true;
            }
        }
    }

    public class MeshRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }
    public class MeshFilter : Component { }

    public class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] _positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };
        public float startWidth = 1f;
        public float endWidth = 1f;
        public int positionCount { get => _positions.Length; set => Array.Resize(ref _positions, Math.Max(0, value)); }
        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
        public Vector3 GetPosition(int index) => _positions[index];
        public void SetPositions(Vector3[] positions) => Array.Copy(positions, _positions, Math.Min(positions.Length, _positions.Length));
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        public static int PropertyToID(string name)
        {
            lock (_ids)
            {
                if (!_ids.TryGetValue(name, out var id)) _ids[name] = id = _ids.Count + 1;
                return id;
            }
        }
        /// <summary>
        /// Always returns a new shader with the asked name, where Unity's Shader.Find returns null
        /// for a name it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        [NonSerialized] private Dictionary<int, Vector2> _offsets = new Dictionary<int, Vector2>();
        public Shader shader;
        public Color color = Color.white;
        public bool enableInstancing;
        public Texture mainTexture;
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            color = source.color;
            enableInstancing = source.enableInstancing;
            mainTexture = source.mainTexture;
            _offsets = new Dictionary<int, Vector2>(source._offsets);
        }
        public void SetTextureOffset(int nameID, Vector2 value) => _offsets[nameID] = value;
        public void SetTextureOffset(string name, Vector2 value) => SetTextureOffset(Shader.PropertyToID(name), value);
    }

    public class Texture : Object
    {
        public int width;
        public int height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture != null ? texture.name : "" };
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
        public Color color = Color.white;
        public float range = 10f;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float aspect = 16f / 9f;
        public float nearClipPlane = 0.3f;
        public static Camera main
        {
            // Takes the first active and enabled camera with no tag check, where Unity's
            // Camera.main requires the MainCamera tag.
            get
            {
                foreach (var camera in FindObjectsOfType<Camera>())
                {
                    if (camera.isActiveAndEnabled) return camera;
                }
                return null;
            }
        }
        /// <summary>
        /// Always a perspective projection; Unity's cameras can also be orthographic, which this
        /// stub cannot express.
        /// </summary>
        private Vector3 ViewDirection(Vector3 viewport)
        {
            var h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3((viewport.x * 2f - 1f) * h * aspect, (viewport.y * 2f - 1f) * h, 1f);
        }
        public Ray ViewportPointToRay(Vector3 position)
        {
            var local = ViewDirection(position);
            return new Ray(transform.position + transform.rotation * (local * nearClipPlane), transform.rotation * local);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position) => transform.position + transform.rotation * (ViewDirection(position) * position.z);
    }

    public class ParticleSystem : Component
    {
        private static readonly List<ParticleSystem> _timed = new List<ParticleSystem>();
        [SerializeField] private bool _loop = true;
        [SerializeField] private float _duration = 5f;
        [SerializeField] private float _startLifetime;
        [SerializeField] private bool _externalForcesEnabled;
        [SerializeField] private float _externalForcesMultiplier = 1f;
        [SerializeField] private LayerMask _externalForcesInfluenceMask = Physics.AllLayers;
        [NonSerialized] private float _time;
        [NonSerialized] private bool _playing;
        [NonSerialized] private float _aliveUntil;
        public bool isPlaying => _playing;
        public bool isEmitting => _playing;
        public ExternalForcesModule externalForces => new ExternalForcesModule(this);

        static ParticleSystem()
        {
            Engine.Resetting += () => _timed.Clear();
            Engine.Updated += Tick;
        }

        private static void Tick()
        {
            foreach (var system in _timed.ToArray())
            {
                if (system == null || !system.isPlaying)
                {
                    _timed.Remove(system);
                    continue;
                }
                system._time += Time.deltaTime;
                if (system._time >= system._duration) system.Stop(false);
            }
        }

        public void Play(bool withChildren = true)
        {
            foreach (var system in Systems(withChildren))
            {
                system._playing = true;
                system._time = 0f;
                if (!system._loop && !_timed.Contains(system)) _timed.Add(system);
            }
        }

        public void Stop(bool withChildren = true)
        {
            foreach (var system in Systems(withChildren))
            {
                // No particles are simulated, so IsAlive counts a stopped system alive for one
                // start lifetime after the stop, where Unity checks for remaining particles.
                if (system._playing) system._aliveUntil = Time.time + system._startLifetime;
                system._playing = false;
                _timed.Remove(system);
            }
        }

        public bool IsAlive(bool withChildren = true)
        {
            foreach (var system in Systems(withChildren))
            {
                if (system.isPlaying || Time.time < system._aliveUntil) return true;
            }
            return false;
        }

        private ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public struct ExternalForcesModule
        {
            private readonly ParticleSystem _system;
            internal ExternalForcesModule(ParticleSystem system) { _system = system; }
            public bool enabled { get => _system._externalForcesEnabled; set => _system._externalForcesEnabled = value; }
            public float multiplier { get => _system._externalForcesMultiplier; set => _system._externalForcesMultiplier = value; }
            public LayerMask influenceMask { get => _system._externalForcesInfluenceMask; set => _system._externalForcesInfluenceMask = value; }
        }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private Keyframe[] _keys = new Keyframe[0];
        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public Keyframe[] keys
        {
            get => (Keyframe[])_keys.Clone();
            set
            {
                _keys = (Keyframe[])(value ?? new Keyframe[0]).Clone();
                Array.Sort(_keys, (a, b) => a.time.CompareTo(b.time));
            }
        }
    }

    [Serializable]
    public class Gradient
    {
    }
}
