// Stand-in for the Unity engine: UnityEngine.UI graphics (Graphic, Text, Image, RawImage, mesh effects) keep their values; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Color32 color;
        public Vector2 uv0;
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public bool overrideSorting { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public virtual Material material { get; set; }
        public virtual Texture mainTexture { get { return null; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }

        // As in Unity, the fade tints what is drawn (kept here; nothing is drawn) and leaves color as it is.
        Color m_tint = Color.white;
        /// <summary>
        /// The tint jumps to the target at once; Unity fades it over duration.
        /// </summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            m_tint = useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, m_tint.a);
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public override Texture mainTexture { get { return font != null && font.material != null ? font.material.mainTexture : null; } }
    }

    public class Image : MaskableGraphic
    {
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        float m_fillAmount = 1f;
        public Sprite sprite { get; set; }
        public float fillAmount { get { return m_fillAmount; } set { m_fillAmount = Mathf.Clamp01(value); } }
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public int fillOrigin { get; set; }
        public override Texture mainTexture { get { return sprite != null ? sprite.texture : null; } }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public override Texture mainTexture { get { return texture; } }
    }

    public class Mask : UIBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }

    public class VertexHelper
    {
        readonly List<UIVertex> m_verts = new List<UIVertex>();
        readonly List<int> m_indices = new List<int>();

        public int currentVertCount { get { return m_verts.Count; } }
        public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = m_verts[i]; }
        public void SetUIVertex(UIVertex vertex, int i) { m_verts[i] = vertex; }
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (int i in m_indices) stream.Add(m_verts[i]);
        }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        public abstract void ModifyMesh(VertexHelper vh);
    }
}
