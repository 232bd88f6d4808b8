/*
 * Holds a free-text note on an object, stored as a serialized public field.
 */
using UnityEngine;

public class Note : MonoBehaviour
{
	public string m_note = "Add interesting implementation details, etc.";
}
