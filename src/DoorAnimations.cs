/*
 * InteractionAnimations holding a door's pick-lock and kick-door position objects, each array
 * tagged TestNullGameObjectReferences.
 */
using UnityEngine;
using Tests.SceneValidation;

public class DoorAnimations : InteractionAnimations
{
	[TestNullGameObjectReferences]
    public GameObject[] m_PickLockPositions;
	[TestNullGameObjectReferences]
    public GameObject[] m_KickDoorPositions;
}
