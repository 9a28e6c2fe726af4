// Small replacement of GameFramework: IReference and ReferencePool (a free list per type).
using System;
using System.Collections.Generic;

namespace GameFramework
{
    /// <summary>
    /// An object that ReferencePool can hand out again after Clear.
    /// </summary>
    public interface IReference
    {
        void Clear();
    }

    public static class ReferencePool
    {
        private static readonly Dictionary<Type, Queue<IReference>> s_Pools = new Dictionary<Type, Queue<IReference>>();

        public static T Acquire<T>() where T : class, IReference, new()
        {
            Queue<IReference> pool;
            if (s_Pools.TryGetValue(typeof(T), out pool) && pool.Count > 0)
            {
                return (T)pool.Dequeue();
            }

            return new T();
        }

        public static void Release(IReference reference)
        {
            if (reference == null)
            {
                throw new GameFrameworkException("Reference is invalid.");
            }

            reference.Clear();
            Type type = reference.GetType();
            Queue<IReference> pool;
            if (!s_Pools.TryGetValue(type, out pool))
            {
                pool = new Queue<IReference>();
                s_Pools.Add(type, pool);
            }

            // A second release of the same object is dropped silently, whereas GameFramework
            // queues it again, or throws when strict check is on.
            if (!pool.Contains(reference))
            {
                pool.Enqueue(reference);
            }
        }
    }
}
