/*
 * Keeps one stack per type by using the nested generic static class, since each Pool<T> gets its
 * own static stack. Each stack is locked on its own, so pushing and popping on different types
 * never wait on each other.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

internal static class StaticObjectPool
{
    public static void Push<T>(T obj)
    {
        Pool<T>.Push(obj);
    }

    public static bool TryPop<T>(out T obj)
    {
        return Pool<T>.TryPop(out obj);
    }

    [CanBeNull]
    public static T PopOrDefault<T>()
    {
        // When the stack is empty this returns default(T), which is null for reference types.
        TryPop(out T obj);
        return obj;
    }

    public static T PopOrNew<T>() where T : new()
    {
        return TryPop(out T obj) ? obj : new T();
    }

    private static class Pool<T>
    {
        private static readonly Stack<T> pool = new Stack<T>();

        public static void Push(T obj)
        {
            lock (pool)
            {
                pool.Push(obj);
            }
        }

        public static bool TryPop(out T obj)
        {
            lock (pool)
            {
                // The count check and the pop share one lock, so two threads cannot both take the
                // last item.
                if (pool.Count > 0)
                {
                    obj = pool.Pop();
                    return true;
                }
            }

            // Reached only when the stack was empty.
            obj = default(T);

            return false;
        }
    }
}
