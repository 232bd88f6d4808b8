/*
 * Declares an internal class with no members and no behaviour.
 */
using UnityEngine;

internal class LanranixPS4Bindings
{
}
