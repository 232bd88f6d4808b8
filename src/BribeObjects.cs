/*
 * Holds an inspector-assigned list of GameObjects and has no behaviour of its own.
 */
using UnityEngine;
using System.Collections.Generic;

public class BribeObjects : MonoBehaviour 
{
	public List<GameObject> m_bribeObjects;
}
