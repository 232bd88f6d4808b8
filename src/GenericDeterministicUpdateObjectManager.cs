/*
 * Deterministic update manager specialised for GenericDeterministicUpdateObject instances.
 */
using UnityEngine;

public class GenericDeterministicUpdateObjectManager : DeterministicUpdateObjectManager<GenericDeterministicUpdateObject> 
{
}
