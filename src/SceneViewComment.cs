/*
 * Holds a multi-line note on a scene object; it has no behaviour.
 */
using UnityEngine;

public class SceneViewComment : MonoBehaviour
{
#pragma warning disable 0169
    [Multiline]
    public string m_comment;
#pragma warning restore 0169
}
