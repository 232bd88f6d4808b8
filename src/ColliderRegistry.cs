/*
 * Static map from collider to value, with a separate dictionary for each type argument.
 * Registering a collider that is already present throws, because Dictionary.Add throws;
 * unregistering a missing one does nothing. A failed lookup logs a warning and returns the type's
 * default value. The enumerators read the live dictionary lazily, so registering or unregistering
 * while one is being iterated throws InvalidOperationException.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColliderRegistry<Type> {
    private static Dictionary<Collider, Type> m_registry = new Dictionary<Collider, Type>();

    public static void RegisterCollider(Collider collider, Type value) {
        m_registry.Add(collider, value);
    }

    public static void UnregisterCollider(Collider collider) {
        m_registry.Remove(collider);
    }

    public static bool ColliderIsRegistered(Collider collider) {
        return m_registry.ContainsKey(collider);
    }

    /// <summary>
    /// On a miss, the value returned is the default (null for reference types) set by TryGetValue.
    /// </summary>
    public static Type GetRegisteredObjectForCollider(Collider collider) {
        if (!m_registry.TryGetValue(collider, out var value)) {
            Debug.LogWarning("Tried to get " + typeof(Type).ToString() + " for collider that isn't registered as one." + collider.name, collider);
        }
        return value;
    }

    public static IEnumerable<Collider> GetColliders() {
        Dictionary<Collider, Type>.KeyCollection.Enumerator enumerator = m_registry.Keys.GetEnumerator();
        while (enumerator.MoveNext()) {
            Collider current = enumerator.Current;
            yield return current;
        }
    }

    public static IEnumerable<Type> GetObjects() {
        Dictionary<Collider, Type>.ValueCollection.Enumerator enumerator = m_registry.Values.GetEnumerator();
        while (enumerator.MoveNext()) {
            Type current = enumerator.Current;
            yield return current;
        }
    }

    public static IEnumerable<KeyValuePair<Collider, Type>> GetEntries() {
        Dictionary<Collider, Type>.Enumerator enumerator = m_registry.GetEnumerator();
        while (enumerator.MoveNext()) {
            KeyValuePair<Collider, Type> current = enumerator.Current;
            yield return current;
        }
    }
}
