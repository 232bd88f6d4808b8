/*
 * Makes PersistentScripts reset the plan when this component awakens.
 */
using UnityEngine;

public class PlanReset : MonoBehaviour
{
    void Awake()
    {
        PersistentScripts.PlanReset();
    }
}
