/*
 * Gives interact requests their own timed external request slot.
 */
using UnityEngine;


public class InteractRequested : ExternalActionRequested
{
}
