/*
 * Gives local search requests their own timed external request slot.
 */
using UnityEngine;


public class LocalSearchRequested : ExternalActionRequested
{
}
