/*
 * SimplePool is a singleton, made on first access, that records every SPool it creates so that
 * ClearAllPool can destroy them together and then forget them. Each SPool owns every instance it
 * makes from one prefab, and an instance counts as idle whenever it is inactive. Spawn reuses an
 * idle instance before making a new one. Recycle hides a returned instance and moves it back under
 * the pool's parent, or destroys it once the idle count has reached the cap. Create is the only
 * place where instances enter the list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelroDor
{
    /// <summary>
    /// 简单对象池管理：记下建出的每个池，关卡结束时一起清掉。
    /// </summary>
    public class SimplePool
    {
        private static SimplePool _instance;

        public static SimplePool Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SimplePool();
                }
                return _instance;
            }
        }

        private readonly List<SPool> _pools = new List<SPool>();

        /// <summary>
        /// preload objects are made at once (inactive); at most max idle objects are kept, extra
        /// ones are destroyed when recycled. worldPositionStays is passed to SetParent.
        /// </summary>
        public SPool CreatePool(GameObject prefab, int preload, int max, Transform parent, bool worldPositionStays)
        {
            SPool pool = new SPool(prefab, preload, max, parent, worldPositionStays);
            _pools.Add(pool);
            return pool;
        }

        /// <summary>
        /// 销毁所有池里的对象。
        /// </summary>
        public void ClearAllPool()
        {
            for (int i = 0; i < _pools.Count; i++)
            {
                // This also destroys instances that are still spawned, so anyone holding one will
                // find it null afterwards.
                _pools[i].Destroy();
            }
            _pools.Clear();
        }
    }

    /// <summary>
    /// 一个预制体的对象池。池里不活动（activeSelf 为 false）的对象就是空闲的，
    /// so an object that hides itself (an AttackRound that is done) is reused as well.
    /// </summary>
    public class SPool
    {
        private readonly GameObject _prefab;
        private readonly Transform _parent;
        private readonly int _max;
        private readonly bool _worldPositionStays;
        private readonly List<GameObject> _objects = new List<GameObject>();

        public SPool(GameObject prefab, int preload, int max, Transform parent, bool worldPositionStays)
        {
            _prefab = prefab;
            _max = max;
            _parent = parent;
            _worldPositionStays = worldPositionStays;
            // If the prefab is missing, Create returns null on the first pass and the loop stops,
            // so the error is logged once instead of once per preload.
            for (int i = 0; i < preload; i++)
            {
                GameObject go = Create();
                if (go == null)
                {
                    break;
                }
                go.SetActive(false);
            }
        }

        /// <summary>
        /// Returns an idle object made active again, or a new active copy of the prefab under the
        /// pool's parent. Never null unless the prefab is missing.
        /// </summary>
        public GameObject Spawn()
        {
            // Walking backwards lets RemoveAt drop destroyed entries without skipping the next
            // index. The newest idle instance is reused first.
            for (int i = _objects.Count - 1; i >= 0; i--)
            {
                GameObject go = _objects[i];
                if (go == null)
                {
                    // 被外部销毁了
                    _objects.RemoveAt(i);
                    continue;
                }
                // Any inactive instance qualifies, including one that hid itself without going
                // through Recycle.
                if (!go.activeSelf)
                {
                    go.SetActive(true);
                    return go;
                }
            }

            GameObject newGo = Create();
            if (newGo != null)
            {
                newGo.SetActive(true);
            }
            return newGo;
        }

        /// <summary>
        /// 回收：隐藏并放回池的父节点下。不是本池的对象（或池已销毁）直接销毁。
        /// </summary>
        public void Recycle(GameObject go)
        {
            if (go == null)
            {
                return;
            }
            // An object not made by this pool, or made before Destroy cleared the list, is
            // destroyed rather than adopted.
            if (!_objects.Contains(go))
            {
                Object.Destroy(go);
                return;
            }
            if (!go.activeSelf)
            {
                // 已经回收过
                return;
            }
            // For example, with _max 3 and three idle instances, a fourth returned object is
            // removed and destroyed. A _max of 0 or less means there is no cap.
            if (_max > 0 && IdleCount() >= _max)
            {
                _objects.Remove(go);
                Object.Destroy(go);
                return;
            }

            go.SetActive(false);
            // An instance moved under another parent while in use goes back under the pool's
            // parent here.
            if (_parent != null && go.transform.parent != _parent)
            {
                go.transform.SetParent(_parent, _worldPositionStays);
            }
        }

        /// <summary>
        /// 销毁池里的所有对象（已取出的也一样）。可以重复调用。
        /// </summary>
        public void Destroy()
        {
            for (int i = 0; i < _objects.Count; i++)
            {
                if (_objects[i] != null)
                {
                    Object.Destroy(_objects[i]);
                }
            }
            // After the list is cleared, a repeated Destroy does nothing, and a later Recycle
            // destroys any survivor through the not-owned branch.
            _objects.Clear();
        }

        private int IdleCount()
        {
            int count = 0;
            for (int i = 0; i < _objects.Count; i++)
            {
                if (_objects[i] != null && !_objects[i].activeSelf)
                {
                    count++;
                }
            }
            return count;
        }

        private GameObject Create()
        {
            if (_prefab == null)
            {
                Debug.LogError("SPool has no prefab.");
                return null;
            }
            GameObject go = Object.Instantiate(_prefab);
            if (_parent != null)
            {
                go.transform.SetParent(_parent, _worldPositionStays);
            }
            _objects.Add(go);
            return go;
        }
    }
}
