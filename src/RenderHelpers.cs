/*
 * Copies Standard shader setup between materials by reading blend mode, blend factors, depth
 * write, render queue, global illumination flags, the RenderType tag and a set of shader keyword
 * states into a StandardShaderProperties value, then writing each one onto a destination material.
 * CopyStandardShaderProperties chains the two steps, and SetKeyword turns a boolean into an
 * explicit enable or disable call.
 */
using UnityEngine;


/// <summary>
/// helpers for working with rendering systems and objects
/// </summary>
public class RenderHelpers
{
    // helpers for standard shader materials as presets use Unity defined keywords
    // which are per-material enabled so copying or shared/instanced materials
    // don't transfer properly
    public struct StandardShaderProperties
    {
        /// <summary>
        /// Fields mirror the shader property and keyword names they hold; the bools record whether
        /// each keyword is enabled on the source.
        /// </summary>
        public float _Mode;
        public string RenderType;
        public int _SrcBlend;
        public int _DstBlend;
        public int _ZWrite;
        public bool _ALPHATEST_ON;
        public bool _ALPHABLEND_ON;
        public bool _ALPHAPREMULTIPLY_ON;
        public int renderQueue;
        public MaterialGlobalIlluminationFlags globalIlluminationFlags;
        public bool _NORMALMAP;
        public bool _SPECGLOSSMAP;
        public bool _METALLICGLOSSMAP;
        public bool _PARALLAXMAP;
        public bool _DETAIL_MULX2;
        public bool _EMISSION;
        public bool _SMOOTHNESS_TEXTURE_ALBEDO_CHANNEL_A;
    }

    /// <summary>
    /// Overwrites every field of properties from source, so the struct passed in need not be
    /// initialised first.
    /// </summary>
    public static void GetStandardShaderProperties(Material source, ref StandardShaderProperties properties)
    {
        properties._Mode = source.GetFloat("_Mode");
        // With false, only the current subshader is searched for the tag, not fallbacks.
        properties.RenderType = source.GetTag("RenderType", false);

        properties._SrcBlend = source.GetInt("_SrcBlend");
        properties._DstBlend = source.GetInt("_DstBlend");
        properties._ZWrite = source.GetInt("_ZWrite");
        properties._ALPHATEST_ON = source.IsKeywordEnabled("_ALPHATEST_ON");
        properties._ALPHABLEND_ON = source.IsKeywordEnabled("_ALPHABLEND_ON");
        properties._ALPHAPREMULTIPLY_ON = source.IsKeywordEnabled("_ALPHAPREMULTIPLY_ON");

        properties.renderQueue = source.renderQueue;
        properties.globalIlluminationFlags = source.globalIlluminationFlags;

        properties._NORMALMAP = source.IsKeywordEnabled("_NORMALMAP");
        properties._SPECGLOSSMAP = source.IsKeywordEnabled("_SPECGLOSSMAP");
        properties._METALLICGLOSSMAP = source.IsKeywordEnabled("_METALLICGLOSSMAP");
        properties._PARALLAXMAP = source.IsKeywordEnabled("_PARALLAXMAP");
        properties._DETAIL_MULX2 = source.IsKeywordEnabled("_DETAIL_MULX2");
        properties._EMISSION = source.IsKeywordEnabled("_EMISSION");
        properties._SMOOTHNESS_TEXTURE_ALBEDO_CHANNEL_A = source.IsKeywordEnabled("_SMOOTHNESS_TEXTURE_ALBEDO_CHANNEL_A");
    }

    /// <summary>
    /// Writes properties first and keywords after; each keyword is set explicitly, so one enabled
    /// on the destination but off in the source ends up disabled. Material is a reference type, so
    /// the changes land on the caller's material object.
    /// </summary>
    public static void SetStandardShaderProperties(ref Material destination, StandardShaderProperties properties)
    {
        destination.SetFloat("_Mode", properties._Mode);
        destination.SetOverrideTag("RenderType", properties.RenderType);

        destination.SetInt("_SrcBlend", properties._SrcBlend);
        destination.SetInt("_DstBlend", properties._DstBlend);
        destination.SetInt("_ZWrite", properties._ZWrite);

        SetKeyword(destination, "_ALPHATEST_ON", properties._ALPHATEST_ON);
        SetKeyword(destination, "_ALPHABLEND_ON", properties._ALPHABLEND_ON);
        SetKeyword(destination, "_ALPHAPREMULTIPLY_ON", properties._ALPHAPREMULTIPLY_ON);

        // Render queue is copied as a plain value rather than derived from the mode.
        destination.renderQueue = properties.renderQueue;
        destination.globalIlluminationFlags = properties.globalIlluminationFlags;

        SetKeyword(destination, "_NORMALMAP", properties._NORMALMAP);
        SetKeyword(destination, "_SPECGLOSSMAP", properties._SPECGLOSSMAP);
        SetKeyword(destination, "_METALLICGLOSSMAP", properties._METALLICGLOSSMAP);
        SetKeyword(destination, "_PARALLAXMAP", properties._PARALLAXMAP);
        SetKeyword(destination, "_DETAIL_MULX2", properties._DETAIL_MULX2);
        SetKeyword(destination, "_EMISSION", properties._EMISSION);
        SetKeyword(destination, "_SMOOTHNESS_TEXTURE_ALBEDO_CHANNEL_A", properties._SMOOTHNESS_TEXTURE_ALBEDO_CHANNEL_A);
    }

    public static void CopyStandardShaderProperties(Material source, ref Material destination)
    {
        // A fresh default struct is enough because GetStandardShaderProperties assigns every
        // field.
        StandardShaderProperties properties = new StandardShaderProperties();
        GetStandardShaderProperties(source, ref properties);
        SetStandardShaderProperties(ref destination, properties);
    }

    /// <summary>
    /// Both branches are needed so a keyword already on the material is cleared when state is
    /// false.
    /// </summary>
    public static void SetKeyword(Material m, string keyword, bool state)
    {
        if (state)
            m.EnableKeyword(keyword);
        else
            m.DisableKeyword(keyword);
    }
}
