/*
 * Adds IsID, which compares a state's shortNameHash (the hash without the layer name) with an id
 * such as an AnimationStateID value.
 */
using UnityEngine;

public static class AnimatorStateInfoExtensions
{
    public static bool IsID(this AnimatorStateInfo animatorStateInfo, int id)
    {
        return (id == animatorStateInfo.shortNameHash);
    }
}
