/*
 * Attached to a camera, renders the shared PrimitiveDrawer after the camera draws in play, or
 * during gizmo drawing in the editor, each gated by the drawer's own flag. It then calls
 * ClearRequired at most once per rendered frame.
 */
using UnityEngine;

public class CameraPrimitiveDrawer : MonoBehaviour
{
    PrimitiveDrawer m_drawer;
    int m_lastDrawFrameNum = -1;

    void Start()
    {
        m_drawer = (PrimitiveDrawer)PersistentScripts.PrimitiveDrawer;
    }

    void OnPostRender()
    {
        PreCheck();
        if ((m_drawer != null) && m_drawer.m_renderInGame)
        {
            m_drawer.Render();
        }
        PostCheck();
    }
    void OnDrawGizmos()
    {
        PreCheck();
        if ((m_drawer != null) && m_drawer.m_renderInEditor)
        {
            m_drawer.Render();
        }
        PostCheck();
    }
    void PreCheck()
    {
    }
    void PostCheck()
    {
        // When timeScale is 0 the call is skipped and the frame number is not recorded.
        if (Time.renderedFrameCount != m_lastDrawFrameNum && Time.timeScale > 0.0f)
        {
            m_lastDrawFrameNum = Time.renderedFrameCount;
            if (m_drawer != null)
            {
                m_drawer.ClearRequired();
            }
        }
    }
}
