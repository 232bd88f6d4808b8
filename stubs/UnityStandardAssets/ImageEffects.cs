// Stand-in for Unity Standard Assets image effects (UnityStandardAssets.ImageEffects): components that keep their settings, drawing nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class Bloom : MonoBehaviour
	{
		public float bloomIntensity = 0.5f;
		public float bloomThreshold = 0.5f;
		public int bloomBlurIterations = 2;
		public float sepBlurSpread = 2.5f;
	}

	public class BloomAndFlares : MonoBehaviour
	{
		public float bloomIntensity = 1f;
		public float bloomThreshold = 0.5f;
		public int bloomBlurIterations = 2;
		public float sepBlurSpread = 1.5f;
		public bool lensflares;
		public float lensflareIntensity = 1f;
	}

	public class Blur : MonoBehaviour
	{
		public int iterations = 3;
		public float blurSpread = 0.6f;
	}

	public class ScreenOverlay : MonoBehaviour
	{
		public enum OverlayBlendMode
		{
			Additive,
			ScreenBlend,
			Multiply,
			Overlay,
			AlphaBlend,
		}

		public OverlayBlendMode blendMode = OverlayBlendMode.Overlay;
		public float intensity = 1f;
		public Texture texture;
		public Texture depthTexture;
		public Shader overlayShader;
	}

	public class ScreenSpaceAmbientOcclusion : MonoBehaviour
	{
		public float m_Radius = 0.4f;
		public float m_OcclusionIntensity = 1.5f;
		public int m_Blur = 2;
		public int m_Downsampling = 2;
		public float m_OcclusionAttenuation = 1f;
		public float m_MinZ = 0.01f;
	}

	public class VignetteAndChromaticAberration : MonoBehaviour
	{
		public float intensity = 0.036f;
		public float chromaticAberration = 0.2f;
		public float axialAberration = 0.5f;
		public float blur;
		public float blurSpread = 0.75f;
		public float luminanceDependency = 0.25f;
		public float blurDistance = 2.5f;
	}
}
