// Replacement for DestroyIt's object pool: reuses inactive instances of a prefab instead of instantiating new ones.
using System.Collections.Generic;
using UnityEngine;

namespace DestroyIt
{
    public class ObjectPool : MonoBehaviour
    {
        private static ObjectPool s_instance;
        private readonly Dictionary<int, List<GameObject>> _pooled = new Dictionary<int, List<GameObject>>();
        private readonly Dictionary<int, int> _prefabOfInstance = new Dictionary<int, int>();

        static ObjectPool()
        {
            Engine.Resetting += () => s_instance = null;
        }

        public static ObjectPool Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = FindObjectOfType<ObjectPool>();
                }
                if (s_instance == null)
                {
                    s_instance = new GameObject("ObjectPool").AddComponent<ObjectPool>();
                }
                return s_instance;
            }
        }

        public GameObject Spawn(GameObject originalPrefab, Vector3 position, Quaternion rotation, Transform parent)
        {
            GameObject spawned = null;
            if (_pooled.TryGetValue(originalPrefab.GetInstanceID(), out var pooled))
            {
                while (spawned == null && pooled.Count > 0)
                {
                    spawned = pooled[pooled.Count - 1];
                    pooled.RemoveAt(pooled.Count - 1);
                }
            }
            if (spawned == null)
            {
                spawned = Instantiate(originalPrefab, parent);
                _prefabOfInstance[spawned.GetInstanceID()] = originalPrefab.GetInstanceID();
            }
            spawned.transform.SetParent(parent, false);
            spawned.transform.localPosition = position;
            spawned.transform.rotation = rotation;
            spawned.SetActive(true);
            return spawned;
        }

        public void PoolObject(GameObject obj)
        {
            if (obj == null)
            {
                return;
            }
            if (!_prefabOfInstance.TryGetValue(obj.GetInstanceID(), out var prefabId))
            {
                Destroy(obj);
                return;
            }
            obj.SetActive(false);
            obj.transform.SetParent(transform, false);
            if (!_pooled.TryGetValue(prefabId, out var pooled))
            {
                pooled = new List<GameObject>();
                _pooled[prefabId] = pooled;
            }
            if (!pooled.Contains(obj))
            {
                pooled.Add(obj);
            }
        }
    }
}
