/*
 * Sealed InteractionAnimations holding interaction point objects, tagged
 * TestNullGameObjectReferences.
 */
using Tests.SceneValidation;
using UnityEngine;

public sealed class GenericInteractionAnimations : InteractionAnimations
{
	[TestNullGameObjectReferences]
    public GameObject[] m_interactionPoints;
}
