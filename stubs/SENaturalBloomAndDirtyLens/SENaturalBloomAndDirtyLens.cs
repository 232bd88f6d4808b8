// Stand-in for the SE Natural Bloom & Dirty Lens camera effect (global namespace): a component that keeps its settings, drawing nothing.
using UnityEngine;

public class SENaturalBloomAndDirtyLens : MonoBehaviour
{
	public float bloomIntensity = 0.05f;
	public Texture2D lensDirtTexture;
	public float lensDirtIntensity = 0.05f;
	public bool lowQuality;
}
