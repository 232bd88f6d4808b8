/*
 * Draws four translucent red bands along the screen edges as IMGUI boxes, each as thick as
 * m_screenEdgePercentage of the screen height for top and bottom, or of the width for the sides.
 * Start builds a one-pixel texture and calls Setup, which lays out the rectangles. OnEnable and
 * OnDisable register and unregister with OnGUIOverlord. DoSomeGUI draws the bands and reruns Setup
 * whenever the screen size differs from the one cached at the last layout.
 */
using UnityEngine;

public class DebugScreenEdgeOverlay : MonoBehaviour, IOnGUIUnderling
{
    private Texture2D m_texture;
    private GUIStyle m_topGUIStyle;
    private GUIStyle m_leftGUIStyle;
    private GUIStyle m_bottomGUIStyle;
    private GUIStyle m_rightGUIStyle;
    private Rect m_topRect = default(Rect);
    private Rect m_leftRect = default(Rect);
    private Rect m_bottomRect = default(Rect);
    private Rect m_rightRect = default(Rect);
    private Color m_textureColor;

    /// <summary>
    /// Band thickness as a fraction of the screen: at 1920x1080 and 0.05, the top and bottom bands
    /// are 54 pixels tall and the side bands 96 pixels wide.
    /// </summary>
    private float m_screenEdgePercentage = 0.05f;
    private Vector2 ScreenSize = default(Vector2);

    private void Start()
    {
        m_textureColor = new Color(1, 0, 0, 0.39215686f);
        m_texture = new Texture2D(1, 1);
        m_texture.SetPixel(0, 0, m_textureColor);

        Setup();
    }

    private void OnEnable()
    {
        OnGUIOverlord.RegisterOnGUIUnderling(this);
    }

    private void OnDisable()
    {
        OnGUIOverlord.UnRegisterOnGUIUnderling(this);
    }

    private void Setup()
    {
        m_topGUIStyle = new GUIStyle();
        m_topRect = new Rect(0, 0, Screen.width, Screen.height * m_screenEdgePercentage);
        m_topGUIStyle.normal.background = m_texture;

        m_leftGUIStyle = new GUIStyle();
        // Side bands start below the top band and are shortened by both horizontal bands so the
        // corners are not covered twice; at 1080 pixels high they start at y 54 and run for 972
        // pixels.
        m_leftRect = new Rect(0, Screen.height * m_screenEdgePercentage, Screen.width * m_screenEdgePercentage, Screen.height - Screen.height * (m_screenEdgePercentage * 2));
        m_leftGUIStyle.normal.background = m_texture;

        m_bottomGUIStyle = new GUIStyle();
        m_bottomRect = new Rect(0, Screen.height - Screen.height * m_screenEdgePercentage, Screen.width, Screen.height * m_screenEdgePercentage);
        m_bottomGUIStyle.normal.background = m_texture;

        m_rightGUIStyle = new GUIStyle();
        m_rightRect = new Rect(Screen.width - Screen.width * m_screenEdgePercentage, Screen.height * m_screenEdgePercentage, Screen.width * m_screenEdgePercentage, Screen.height - Screen.height * (m_screenEdgePercentage * 2));
        m_rightGUIStyle.normal.background = m_texture;

        ScreenSize.x = Screen.width;
        ScreenSize.y = Screen.height;
    }

    public void DoSomeGUI()
    {
        if (ScreenSize.x != Screen.width || ScreenSize.y != Screen.height)
        {
            Setup();
        }

        GUI.color = m_textureColor;

        GUI.Box(m_topRect, GUIContent.none, m_topGUIStyle);
        GUI.Box(m_leftRect, GUIContent.none, m_leftGUIStyle);
        GUI.Box(m_bottomRect, GUIContent.none, m_bottomGUIStyle);
        GUI.Box(m_rightRect, GUIContent.none, m_rightGUIStyle);
    }
}
