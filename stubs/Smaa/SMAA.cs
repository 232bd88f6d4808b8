// Stand-in for the SMAA anti-aliasing asset (Smaa namespace): a component that keeps its settings and presets, drawing nothing.
using UnityEngine;

namespace Smaa
{
	public class Preset
	{
		public bool DiagDetection = true;
		public bool CornerDetection = true;
		public float Threshold = 0.1f;
		public float DepthThreshold = 0.01f;
		public int MaxSearchSteps = 16;
		public int MaxSearchStepsDiag = 8;
		public int CornerRounding = 25;
		public float LocalContrastAdaptationFactor = 2f;
	}

	public class PredicationPreset
	{
		public float Threshold = 0.01f;
		public float Scale = 2f;
		public float Strength = 0.4f;
	}

	public class SMAA : MonoBehaviour
	{
		public bool UsePredication;
		public Preset CustomPreset = new Preset();
		public PredicationPreset CustomPredicationPreset = new PredicationPreset();
	}
}
