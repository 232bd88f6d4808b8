/*
 * Component type with no members or behaviour of its own.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class InteractableObject : MonoBehaviour
{
}
