/*
 * Keeps a global map from each enabled hackable's hit collider GameObject to its component.
 * Entries follow OnEnable and OnDisable, and the ContainsKey checks skip duplicate adds and
 * missing removes.
 */
using System.Collections.Generic;
using UnityEngine;

public class Hackable : MonoBehaviour
{
  public static Dictionary<GameObject, Hackable> m_gameObjectLookup = new Dictionary<GameObject, Hackable>();

  public TriggerCollider m_triggerCollider;
  public Collider m_hitCollider;

  private void OnEnable()
  {
    if (m_hitCollider != null && !m_gameObjectLookup.ContainsKey(m_hitCollider.gameObject))
      m_gameObjectLookup.Add(m_hitCollider.gameObject, this);
  }

  private void OnDisable()
  {
    if (m_hitCollider != null && m_gameObjectLookup.ContainsKey(m_hitCollider.gameObject))
      m_gameObjectLookup.Remove(m_hitCollider.gameObject);
  }
}
