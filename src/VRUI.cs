/*
 * Holds one public Canvas reference and has no behavior of its own.
 */
using UnityEngine;

public class VRUI : MonoBehaviour
{
    public Canvas m_canvas;
}
