/*
 * Animates a float from m_blendFrom to m_blendTo over m_blendTime seconds: Update advances a 0–1
 * progress, Calculate shapes it (a cosine ease via LanranixMath.CosBlend when chosen) and maps it
 * into the range, and the blendVal setter passes each value to m_setBlendVal. Reset runs on Awake
 * and on each enable, and restarts the value at m_blendFrom.
 */
using UnityEngine;

/// <summary>
/// Blends a float value in the specified time.
/// </summary>
public class Blender: MonoBehaviour {
	
	#region Public methods

	public enum BlendType {
		Linear,
		Cosine
	};

	public delegate void BlendEnd();
	public delegate void ExternalSetBlendVal(float val);

	/// <summary>
	/// Reset this instance.
	/// </summary>
	public void Reset() {
		m_lerpVal = 0f;
		blendVal = Calculate(m_lerpVal);
	}
	
	#endregion Public methods
	
	public float m_blendFrom;
	public float m_blendTo = 1f;
	public float m_blendTime = 1f;
	public BlendType m_blendType;
	public BlendEnd m_blendEnd;
	public ExternalSetBlendVal m_setBlendVal;

	private float m_blendVal;
	private float m_lerpVal;
	
	public float blendVal {
		get {
			return m_blendVal;
		}
		private set {
			m_blendVal = value;
			if (m_setBlendVal != null) m_setBlendVal(m_blendVal);
		}
	}

	// Initiate
	void Awake() {
		Reset ();
	}

	// Enable
	void OnEnable() {
		Reset ();
	}

	// Update
	void Update() {
		if (m_blendTime > 0f) {
			m_lerpVal += Time.deltaTime / m_blendTime;
		}

		// Progress past 1 is clamped to 1, and m_blendEnd runs on that frame and again on each
		// later Update while the component stays enabled.
		bool end = m_lerpVal > 1f;
		if (end) m_lerpVal = 1f;

		blendVal = Calculate (m_lerpVal);

		if (end && m_blendEnd != null) m_blendEnd();
	}

	float Calculate(float t) {
		// Modify by blend type
		switch(m_blendType) {
		case BlendType.Cosine: 
			t = LanranixMath.CosBlend(t);
			break;
		default: break;
		}

		// Apply blend
		float length = m_blendTo - m_blendFrom;
		return length != 0f? t * length + m_blendFrom: m_blendFrom;
	}
}
