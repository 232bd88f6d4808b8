/*
 * MonoBehaviour carrying a single public reachTime value.
 */
using UnityEngine;

public class SwatNode : MonoBehaviour
{
	public float reachTime;
}
