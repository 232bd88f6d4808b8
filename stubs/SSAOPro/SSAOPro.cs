// Stand-in for the SSAO Pro camera effect (global namespace): a component that keeps its settings, drawing nothing.
using UnityEngine;

public class SSAOPro : MonoBehaviour
{
	public int Downsampling = 1;
	public float Intensity = 2f;
	public float Radius = 0.125f;
	public float Distance = 1f;
	public float Bias = 0.1f;
	public Color OcclusionColor = new Color(0f, 0f, 0f);
	public int BlurPasses = 1;
}
