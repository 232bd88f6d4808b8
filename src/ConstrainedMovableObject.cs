/*
 * An Item subclass that declares no members of its own.
 */
using DeterministicGameplay;
using UnityEngine;

public class ConstrainedMovableObject : Item
{
}
