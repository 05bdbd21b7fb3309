// Stand-in for Unity's physics: colliders with world bounds, raycasts and overlaps on them, a character controller that stands on the
// collider below, trigger enter/exit messages from bounds overlaps, rigidbody state (no simulation).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public Bounds bounds => WorldBounds();
        protected virtual Bounds LocalBox() => new Bounds(Vector3.zero, Vector3.one);
        protected virtual Bounds WorldBounds()
        {
            var local = LocalBox();
            var b = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
            for (var i = 0; i < 8; i++)
            {
                var corner = local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                b.Encapsulate(new Bounds(transform.TransformPoint(corner), Vector3.zero));
            }
            return b;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        protected override Bounds LocalBox() => new Bounds(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        protected override Bounds WorldBounds()
        {
            var s = transform.lossyScale;
            var r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * r));
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        /// <summary>
        /// Always lays the capsule along the local y axis, while Unity's CapsuleCollider also has a
        /// direction that can lay it along x or z.
        /// </summary>
        protected override Bounds LocalBox() => new Bounds(center, new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f));
    }

    /// <summary>
    /// Has no mesh, so its bounds stay the base unit box at its transform, while Unity's
    /// MeshCollider bounds follow its assigned mesh.
    /// </summary>
    public class MeshCollider : Collider { }

    public class WheelCollider : Collider
    {
        public float radius = 0.5f;
        protected override Bounds LocalBox() => new Bounds(Vector3.zero, Vector3.one * (radius * 2f));
        /// <summary>
        /// Gives the collider's own transform pose, while Unity's GetWorldPose gives the wheel's
        /// pose after suspension travel and spin.
        /// </summary>
        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            pos = transform.position;
            quat = transform.rotation;
        }
    }

    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        [NonSerialized] private Vector3 _velocity;
        public Vector3 velocity => _velocity;
        public bool isGrounded => (collisionFlags & CollisionFlags.Below) != 0;
        public CollisionFlags collisionFlags { get; private set; }
        protected override Bounds LocalBox() => new Bounds(center, new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f));

        // A downward motion stops on the top of the highest collider that it would pass into.
        public CollisionFlags Move(Vector3 motion)
        {
            // Only a downward motion can be stopped here, so Sides and Above are never set and
            // sideways or upward motion passes through colliders, unlike Unity's controller.
            var start = transform.position;
            var bottom = bounds.min.y;
            var toBottom = start.y - bottom;
            collisionFlags = CollisionFlags.None;
            transform.position += motion;
            if (motion.y < 0f)
            {
                foreach (var ground in Physics.Colliders(Physics.AllLayers))
                {
                    var top = ground.bounds.max.y;
                    if (ground.isTrigger || ground.gameObject == gameObject || top > bottom + 1e-4f || top < transform.position.y - toBottom) continue;
                    var below = ground.bounds;
                    below.center = new Vector3(below.center.x, bounds.center.y, below.center.z);
                    if (!below.Intersects(bounds)) continue;
                    transform.position = new Vector3(transform.position.x, top + toBottom, transform.position.z);
                    collisionFlags = CollisionFlags.Below;
                }
            }
            _velocity = Time.deltaTime > 0f ? (transform.position - start) / Time.deltaTime : Vector3.zero;
            return collisionFlags;
        }
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public bool isKinematic;
        public bool useGravity = true;
        public bool freezeRotation;
        public RigidbodyInterpolation interpolation;
        public Vector3 centerOfMass;
        [NonSerialized] public Vector3 velocity;
        [NonSerialized] public Vector3 angularVelocity;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        /// <summary>
        /// Only changes velocity, which this stub never applies to position, and ignores
        /// isKinematic; Unity applies the force in its physics step and gives kinematic bodies none
        /// of it.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: velocity += force / mass * Time.fixedDeltaTime; break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                default: velocity += force; break;
            }
        }
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            var from = explosionPosition - Vector3.up * upwardsModifier;
            var offset = position - from;
            var distance = (position - explosionPosition).magnitude;
            if (explosionRadius > 0f && distance > explosionRadius)
            {
                return;
            }
            var falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            var direction = offset.sqrMagnitude > 0f ? offset.normalized : Vector3.up;
            AddForce(direction * (explosionForce * falloff), mode);
        }
    }

    public class Collision
    {
        public Collision(Collider collider, Vector3 relativeVelocity = default)
        {
            this.collider = collider;
            this.relativeVelocity = relativeVelocity;
        }
        public Collider collider { get; }
        public Vector3 relativeVelocity { get; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => rigidbody != null ? rigidbody.transform : collider != null ? collider.transform : null;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        private static HashSet<(Collider Trigger, Collider Other)> _touching = new HashSet<(Collider, Collider)>();

        static Physics() => Engine.Resetting += () => _touching.Clear();

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(ray.origin, ray.direction, out _, maxDistance, layerMask);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = RaycastAll(origin, direction, maxDistance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : default;
            return hits.Length > 0;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(origin, direction, out _, maxDistance, layerMask);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            RaycastAll(ray.origin, ray.direction, maxDistance, layerMask);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            var dir = direction.normalized;
            if (dir.sqrMagnitude == 0f)
            {
                return hits.ToArray();
            }
            foreach (var collider in Colliders(layerMask))
            {
                // Tests each collider's axis-aligned world bounds, so a sphere, capsule or rotated
                // box is hit as its enclosing box, where Unity tests the real shape.
                if (Intersect(collider.bounds, origin, dir, out var distance, out var normal) && distance <= maxDistance)
                {
                    hits.Add(new RaycastHit { collider = collider, distance = distance, point = origin + dir * distance, normal = normal });
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            var result = new List<Collider>();
            foreach (var collider in Colliders(layerMask))
            {
                // Like the raycast, this measures distance to the bounds box rather than to the
                // collider's shape as Unity does.
                if (collider.bounds.SqrDistance(position) <= radius * radius)
                {
                    result.Add(collider);
                }
            }
            return result.ToArray();
        }

        // Run in each frame's fixed step: a trigger and another collider, one of them with a rigidbody or a character controller and not
        // both on the same rigidbody, send OnTriggerEnter to both objects when their bounds begin to overlap and OnTriggerExit when they no longer do.
        internal static void UpdateTriggers()
        {
            // Overlap is judged on bounds, and this method sends no OnTriggerStay, which Unity
            // sends each step while a pair keeps overlapping.
            var colliders = new List<Collider>(Colliders(AllLayers));
            var touching = new HashSet<(Collider, Collider)>();
            foreach (var trigger in colliders.FindAll(c => c.isTrigger))
            {
                foreach (var other in colliders)
                {
                    if (other == trigger || touching.Contains((other, trigger)) || !Moves(trigger) && !Moves(other) || SameBody(trigger, other) || !trigger.bounds.Intersects(other.bounds)) continue;
                    touching.Add((trigger, other));
                }
            }
            var ended = new List<(Collider, Collider)>(_touching);
            ended.RemoveAll(touching.Contains);
            var begun = new List<(Collider, Collider)>(touching);
            begun.RemoveAll(_touching.Contains);
            _touching = touching;
            ended.ForEach(pair => Send("OnTriggerExit", pair));
            begun.ForEach(pair => Send("OnTriggerEnter", pair));
        }

        private static bool Moves(Collider collider) => collider.attachedRigidbody != null || collider is CharacterController;
        private static bool SameBody(Collider a, Collider b) => a.attachedRigidbody != null && a.attachedRigidbody == b.attachedRigidbody;

        private static void Send(string message, (Collider A, Collider B) pair)
        {
            if (pair.A != null) pair.A.gameObject.SendMessage(message, pair.B, SendMessageOptions.DontRequireReceiver);
            if (pair.B != null) pair.B.gameObject.SendMessage(message, pair.A, SendMessageOptions.DontRequireReceiver);
        }

        internal static IEnumerable<Collider> Colliders(int layerMask)
        {
            foreach (var collider in Object.FindObjectsOfType<Collider>())
            {
                if (collider.enabled && collider.gameObject.activeInHierarchy && (layerMask & (1 << collider.gameObject.layer)) != 0)
                {
                    yield return collider;
                }
            }
        }

        private static bool Intersect(Bounds b, Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            var axis = -1;
            for (var i = 0; i < 3; i++)
            {
                if (Math.Abs(dir[i]) < 1e-8f)
                {
                    if (origin[i] < b.min[i] || origin[i] > b.max[i]) return false;
                    continue;
                }
                var t1 = (b.min[i] - origin[i]) / dir[i];
                var t2 = (b.max[i] - origin[i]) / dir[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tMin)
                {
                    tMin = t1;
                    axis = i;
                }
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            if (tMin < 0f || axis < 0)
            {
                return false;
            }
            distance = tMin;
            normal[axis] = dir[axis] > 0f ? -1f : 1f;
            return true;
        }
    }
}
