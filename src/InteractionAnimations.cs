/*
 * Empty abstract MonoBehaviour from which the door, ladder and generic interaction components
 * derive.
 */
using Tests.SceneValidation;
using UnityEngine;

public abstract class InteractionAnimations : MonoBehaviour
{
}
