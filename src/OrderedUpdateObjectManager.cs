/*
 * Base manager for deterministic updates of ordered update objects, adding nothing to its base
 * class.
 */
using UnityEngine;

public abstract class OrderedUpdateObjectManager<T> : DeterministicUpdateObjectManager<OrderedUpdateObject<T>>
{
    //-----------------------------------------------------------------------------------------------
}
