/*
 * Picks an agent's decision manager from its class type and hands it to the agent, and finds the
 * nearest other live agent of a given class. Start adds the one DecisionClass component matching
 * the type, registers the type's traits and assigns the manager to the agent, so the type must be
 * set before Start runs. Awake caches each instance's Health and BehaviourStack, which
 * GetClosestType then reads off the other instances to filter candidates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ClassType : MonoBehaviour
{
    public enum type
    {
        type1,
        type2,
        type3,
        type4,
        type5
    }

    Health m_health;
    BehaviourStack m_behaviourStack;

  

    /// <summary>
    /// Backing field for StartingType; Start and GetClosestType read this, so changing StartingType
    /// after Start does not swap the decision manager already added.
    /// </summary>
    type Type;
    public type StartingType
    {
        get { return Type; }
        set { Type = value; }
    }

    public EnemyVariants.EnemyVariantsKing m_VariantType { get; set; }

    void Awake()
    {
        m_health = gameObject.GetComponent<Health>();
        m_behaviourStack = gameObject.GetComponent<BehaviourStack>();
    }

	// Use this for initialization
	void Start () 
    {
        // On an active object AddComponent runs the new manager's Awake at once, so its decision
        // list is built here, before it is assigned to the agent below.
        DecisionManagerBase decision = null;
        if (Type == type.type1)
            decision = gameObject.AddComponent<DecisionClass1>();

        else if (Type == type.type2)
            decision = gameObject.AddComponent<DecisionClass2>();

        else if (Type == type.type3)
            decision = gameObject.AddComponent<DecisionClass3>();

        else if (Type == type.type4)
            decision = gameObject.AddComponent<DecisionClass4>();

        else if (Type == type.type5)
            decision = gameObject.AddComponent<DecisionClass5>();

        GetComponent<AITraits>().AddClassTraits(Type);

        AI ai = MovingEntity.GetAI(gameObject, false);
        ai.DecisionManager = decision;
	}

    //
    // This class checks for any ClassType other than this one.  It was used by the class 1 AIs, which
    // would check if a class 2 was near-by before setting the call for help request, so the class 2
    // would respond to that instead of responding to a scream alarm.
    //
    List<ClassType> PopulateTypesList()
    {
        // Scans the whole scene for ClassType components on every call, so each GetClosestType
        // call costs a scene-wide search.
        ClassType[] types = FindObjectsOfType<ClassType>();
        List<ClassType> retList = new List<ClassType>(types.Length);

        for (int i = 0; i < types.Length; ++i)
        {
            ClassType classType = types[i];

            if (classType.gameObject != gameObject)
            {
                retList.Add(classType);
            }
        }

        return retList;
    }

    /// <summary>
    /// Returns the nearest live agent of the given type that is not busy with SearchMap or
    /// MoveToObjective, preferring one on this object's layer: a same-layer match at 20 m wins over
    /// another-layer one at 5 m; null if none qualify.
    /// </summary>
    public ClassType GetClosestType(type type)
    {
        List<ClassType> retList = PopulateTypesList();

        ClassType closestTypeInLayer = null;
        ClassType closestTypeNotInLayer = null;

        float distanceInLayer = Mathf.Infinity;
        float distanceNotInLayer = Mathf.Infinity;

        Vector3 pos = transform.position;
        for (int i = 0, count = retList.Count; i < count; ++i)
        {
            ClassType classType = retList[i];
            if (classType.Type == type)
            {
                if (classType.gameObject != gameObject)
                {
                    if (classType.m_health != null && classType.m_health.Alive())
                    {
                        BehaviourStack stack = classType.m_behaviourStack;
                        if (stack != null && !stack.CurrentBehaviourIsType<SearchMap>() && !stack.CurrentBehaviourIsType<MoveToObjective>())
                        {
                            float dist = Vector3.Distance(classType.transform.position, pos);
                            if (classType.gameObject.layer == gameObject.layer)
                            {
                                if (dist < distanceInLayer)
                                {
                                    closestTypeInLayer = classType;
                                    distanceInLayer = dist;
                                }
                            }
                            else
                            {
                                if (dist < distanceNotInLayer)
                                {
                                    closestTypeNotInLayer = classType;
                                    distanceNotInLayer = dist;
                                }
                            }
                        }
                    }
                }
            }
        }

        return (closestTypeInLayer != null) ? closestTypeInLayer : closestTypeNotInLayer;
    }
}
