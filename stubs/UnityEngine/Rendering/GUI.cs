// Stand-in for the Unity engine: immediate-mode GUI, Gizmos and Graphics (keep their state; nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUIStyleState
    {
        public Texture2D background { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle() { }
        /// <summary>
        /// Copies only name, background, alignment, font size and word wrap; Unity's copy
        /// constructor takes every setting of the style.
        /// </summary>
        public GUIStyle(GUIStyle other) { name = other.name; normal = new GUIStyleState { background = other.normal.background }; alignment = other.alignment; fontSize = other.fontSize; wordWrap = other.wordWrap; }
        public string name { get; set; } = "";
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public bool wordWrap { get; set; }
        // Headless text has no font to measure; a line is taken as 1.15 times the font size (13 when unset).
        public float lineHeight { get { return (fontSize > 0 ? fontSize : 13) * 1.15f; } }
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent();
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public string text { get; set; } = "";
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; set; } = new GUIStyle { name = "box" };
        readonly GUIStyle m_label = new GUIStyle { name = "label" };
        public GUIStyle[] customStyles { get; set; } = new GUIStyle[0];
        public GUIStyle GetStyle(string styleName)
        {
            if (string.Equals(styleName, "box", StringComparison.OrdinalIgnoreCase)) return box;
            if (string.Equals(styleName, "label", StringComparison.OrdinalIgnoreCase)) return m_label;
            foreach (GUIStyle s in customStyles) if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
            Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'");
            return new GUIStyle();
        }
    }

    public static class GUI
    {
        static GUISkin s_default;
        static GUISkin s_skin;
        public static GUISkin skin
        {
            get { if (s_skin != null) return s_skin; if (s_default == null) s_default = ScriptableObject.CreateInstance<GUISkin>(); return s_default; }
            set { s_skin = value; }
        }
        public static Color color { get; set; } = Color.white;
        public static int depth { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void Box(Rect position, GUIContent content, GUIStyle style) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void DrawTexture(Rect position, Texture image) { }
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect, GUIStyle style) { }
        public static void EndArea() { }
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
    }

    public sealed class GUILayoutOption { }

    public static class GUIUtility
    {
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            Vector3 p = new Vector3(pivotPoint.x, pivotPoint.y, 0f);
            GUI.matrix = Matrix4x4.TRS(p, Quaternion.Euler(0f, 0f, angle), Vector3.one) * Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one) * GUI.matrix;
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawIcon(Vector3 center, string name) { }
        public static void DrawMesh(Mesh mesh) { }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public static class DynamicGI
    {
        public static void SetEmissive(Renderer renderer, Color color) { }
    }

    public static class GeometryUtility
    {
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (Plane p in planes)
            {
                Vector3 n = p.normal, e = bounds.extents;
                float r = e.x * Math.Abs(n.x) + e.y * Math.Abs(n.y) + e.z * Math.Abs(n.z);
                if (p.GetDistanceToPoint(bounds.center) + r < 0f) return false;
            }
            return true;
        }
    }
}
