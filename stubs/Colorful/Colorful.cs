// Stand-in for Colorful FX (Colorful namespace) camera effects: components that keep their settings, drawing nothing.
using UnityEngine;

namespace Colorful
{
	public class AnalogTV : MonoBehaviour
	{
		public bool AutomaticPhase = true;
		public float Phase = 0.5f;
		public bool ConvertToGrayscale;
		public float NoiseIntensity = 0.5f;
		public float ScanlinesIntensity = 2f;
		public int ScanlinesCount = 768;
		public float Distortion = 0.2f;
		public float Scale = 0.8f;
	}

	public class ChromaticAberration : MonoBehaviour
	{
		public float RedRefraction = 1f;
		public float GreenRefraction = 1.005f;
		public float BlueRefraction = 1.01f;
		public bool PreserveAlpha;
	}

	public class ContrastVignette : MonoBehaviour
	{
		public Vector2 Center = new Vector2(0.5f, 0.5f);
		public float Sharpness = 32f;
		public float Darkness = 28f;
		public float Contrast = 20f;
		public float EdgeBlending;
	}

	public class DynamicLookup : MonoBehaviour
	{
		public Color White = new Color(1f, 1f, 1f);
		public Color Black = new Color(0f, 0f, 0f);
		public float Amount = 1f;
	}

	public class Glitch : MonoBehaviour
	{
		public bool RandomActivation;
		public Vector2 RandomEvery = new Vector2(1f, 2f);
		public Vector2 RandomDuration = new Vector2(1f, 2f);
	}

	public class Grayscale : MonoBehaviour
	{
		public float RedLuminance = 0.299f;
		public float GreenLuminance = 0.587f;
		public float BlueLuminance = 0.114f;
		public float Amount = 1f;
	}

	public class Levels : MonoBehaviour
	{
		public Vector3 InputL = new Vector3(0f, 255f, 1f);
		public Vector2 OutputL = new Vector2(0f, 255f);
	}

	public class LookupFilter : MonoBehaviour
	{
		public Texture LookupTexture;
		public float Amount = 1f;
	}

	public class LookupFilter3D : MonoBehaviour
	{
		public Texture2D LookupTexture;
		public float Amount = 1f;
		public bool ForceCompatibility;
	}

	public class RGBSplit : MonoBehaviour
	{
		public float Amount;
		public float Angle;
	}

	public class SCurveContrast : MonoBehaviour
	{
		public float RedSteepness = 1f;
		public float RedGamma = 1f;
		public float GreenSteepness = 1f;
		public float GreenGamma = 1f;
		public float BlueSteepness = 1f;
		public float BlueGamma = 1f;
	}
}
