/*
 * Holds items dropped as a bag. Added items are parented under the bag and deactivated, and every
 * primary or secondary objective that targets an added item is listed. After each add the bag
 * picks a most important objective, and ObjectiveSuppressed then reports the bag's other
 * objectives as suppressed. All live bags are kept in the static m_all array.
 */
using System.Collections.Generic;

using UnityEngine;

public class InventoryDropsBag : MonoBehaviour
{
  private List<Item> m_storedItems = new List<Item>();
  private List<Objective> m_objectivesInBag = new List<Objective>(); // all objectives in this bag. used to test for suppression.
  private Objective m_mostImportantObjective = null; // null if no objective is more important than all others in this bag.


  //
  // Inspector set
  //
  public Rigidbody m_rigidBody;
  public BoxCollider m_boxCollider;
  public BoxCollider m_triggerBoxCollider;
  
  //
  // Cached
  //
  private UserManager m_userManager;
  private PlayerScoreTracking m_playerScoreTracking;
  
  // Instances
  //
  public static InventoryDropsBag[] m_all = new InventoryDropsBag[0];
  
  public List<Item> StoredItems
  {
    get
    {
      return m_storedItems;
    }
  }

  //
  // Unity implementations
  //
  private void Awake()
  {
    m_userManager = UserManager.Instance;
    
    m_playerScoreTracking = (PlayerScoreTracking)PersistentScripts.PlayerScoreTracking;
    
    // Added here and removed in OnDestroy.
    Helpers.AddToArray(ref m_all, this);
  }
  
  private void OnDestroy()
  {
      Helpers.RemoveFromArrayQuick(ref m_all, this);
  }
  
  public void AddItemToBag(Item item)
  {
    // The item is stored, reparented and deactivated before objectives are updated.
    m_storedItems.Add(item);
    item.gameObject.transform.parent = this.gameObject.transform;
    item.gameObject.SetActive(false);
    AddItemToObjectiveListIfObjective(item);

    PlayerScoreTracking.ObjectiveType currentObjectiveType;
    int currentObjectiveIndex;
    Objective currentSelectedObjective;
    // The HUD's current objective is passed on, so the selected objective can be preferred.
    m_userManager.HUDGlobal.GetCurrentObjective( out currentObjectiveType, out currentObjectiveIndex, out currentSelectedObjective, true );
    UpdateMostImportantObjective( currentSelectedObjective );
  }

  private void AddItemToObjectiveListIfObjective( Item item )
  {
    // Only primary objective index 0 and every secondary objective are tested; an item can add
    // several objectives.
    Objective primaryObjective = m_playerScoreTracking.GetObjective(PlayerScoreTracking.ObjectiveType.Primary, 0);
    if( primaryObjective.ItemIsObjectiveTarget(item) )
    {
      m_objectivesInBag.Add( primaryObjective );
    }

    int numberOfSecondaryObjectives = m_playerScoreTracking.GetNumberOfObjectives( PlayerScoreTracking.ObjectiveType.Secondary );
    for(int i=0; i<numberOfSecondaryObjectives; i++ )
    {
      Objective objective = m_playerScoreTracking.GetObjective(PlayerScoreTracking.ObjectiveType.Secondary, i);
      if( objective.ItemIsObjectiveTarget(item)) 
      {
        m_objectivesInBag.Add( objective );
      }
    }
  }


  public void UpdateMostImportantObjective( Objective currentSelectedObjective )
  {
    // The loop stops at its first change. With nothing chosen yet, the first bag objective is
    // taken. Otherwise the selected objective wins when found, and a lower m_objectiveType value
    // wins only when the current choice isn't the selected one.
    foreach( Objective objective in m_objectivesInBag )
    {
      if( m_mostImportantObjective == null )
      {
        m_mostImportantObjective = objective;
        break;
      }

      if( objective == currentSelectedObjective )
      {
        m_mostImportantObjective = currentSelectedObjective;
        break;
      }

      if( objective.m_objectiveType < m_mostImportantObjective.m_objectiveType 
          && m_mostImportantObjective != currentSelectedObjective )
      {
        m_mostImportantObjective = objective;
        break;
      }
    }
  }

  public bool ObjectiveSuppressed( Objective objective )
  {
    // True only for an objective in this bag that is not the chosen one; false while nothing is
    // chosen.
    return m_mostImportantObjective != null
    && m_mostImportantObjective != objective
    && m_objectivesInBag.Contains( objective );
  }

  public bool GetItemIsInBag( Item item )
  {
    return m_storedItems.Contains( item );
  }
}
