/*
 * InteractionAnimations holding a ladder's climb position objects, tagged
 * TestNullGameObjectReferences.
 */
using Tests.SceneValidation;
using UnityEngine;

public class LadderAnimations : InteractionAnimations
{
	[TestNullGameObjectReferences]
    public GameObject[] m_ClimbPositions;
}
