/*
 * Drives a reverb snapshot whose Intensity parameter rises from 0 at m_dropoffDistance outside a
 * set of collider volumes to 100 inside them, and reports a blended gun tail for a collider.
 * GetAudioSourceLocation classifies a position as On, Blending or Kill and stores the resulting
 * intensity in m_intensity. GetParameters and GetReverbTailForMovingEntity read that value, so
 * they must follow a location call for the same position. Negative reverb volumes carve holes: a
 * point inside one is blended out by its distance to that volume's surface. Each started instance
 * stays in the static m_all list until it is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class ReverbVolume : AudioZoneBase
{
	public delegate float ReverbTailCB();

	public static List<ReverbVolume> m_all = new List<ReverbVolume>();

	/// <summary>
	/// One array is shared by every instance, so each GetParameters call overwrites the previous
	/// caller's entry.
	/// </summary>
	private static KeyValuePair<string, AudioParameterValue>[] m_audioParams = new KeyValuePair<string, AudioParameterValue>[1];

	public float m_dropoffDistance = 1f;

	[Range(0f, 1f)]
	public float m_gunTail;

	public Collider[] m_additiveVolumes;

	public ReverbVolume[] m_negativeReverbVolumes;

	private Bounds m_additiveVolumeBounds;

	private float m_intensity;

	protected override void Start()
	{
		base.Start();
		m_all.Add(this);
		// The bounds start from the first additive collider and grow to enclose the rest. Awake
		// guarantees there is at least one entry.
		m_additiveVolumeBounds = new Bounds(m_additiveVolumes[0].bounds.center, m_additiveVolumes[0].bounds.size);
		for (int i = 1; i < m_additiveVolumes.Length; i++)
		{
			m_additiveVolumeBounds.Encapsulate(m_additiveVolumes[i].bounds);
		}
		// Expand adds to the total size, so each face moves out by m_dropoffDistance. For example,
		// a union 4 wide with a dropoff of 1 becomes 6 wide.
		m_additiveVolumeBounds.Expand(m_dropoffDistance * 2f);
	}

	protected override void OnDestroy()
	{
		m_all.Remove(this);
		base.OnDestroy();
	}

	protected override void Awake()
	{
		base.Awake();
		m_type = Type.ReverbVolume;
		if (m_additiveVolumes.Length == 0)
		{
			// Falls back to this object's own collider when no additive volumes were assigned.
			// Start relies on this when it reads index 0.
			m_additiveVolumes = new Collider[1] { GetComponent<Collider>() };
		}
	}

	public override bool Loop()
	{
		return false;
	}

	public override bool PlayWhenPaused()
	{
		return false;
	}

	public override float VolumeMultiplier()
	{
		return 1f;
	}

	public override float PitchMultiplier()
	{
		return 1f;
	}

	public override bool[] GetOccluded()
	{
		return new bool[2];
	}

	public override float[] GetMaxHeardDistanceUp()
	{
		return new float[2] { float.MaxValue, float.MaxValue };
	}

	public override float[] GetMaxHeardDistanceDown()
	{
		return new float[2] { float.MinValue, float.MinValue };
	}

	public override AudioManager.Category AudioCategory()
	{
		return AudioManager.Category.Snapshot;
	}

	protected override ShouldPlayRet GetDefaultShouldPlay()
	{
		return ShouldPlayRet.No;
	}

	public override AudioSourceState GetAudioSourceLocation(Vector3 goPosition, out Vector3 position)
	{
		bool flag = false;
		float num = float.MaxValue;
		Vector3 vector = goPosition;
		// Quick rejection: a point outside the expanded bounds cannot be within dropoff range of
		// any additive collider.
		if (m_additiveVolumeBounds.Contains(goPosition))
		{
			Collider[] additiveVolumes = m_additiveVolumes;
			foreach (Collider collider in additiveVolumes)
			{
				if (collider == null || collider.gameObject == null)
				{
					Debug.LogError("Missing additive volume [click me]", this);
					continue;
				}
				if (!collider.gameObject.activeInHierarchy)
				{
					continue;
				}
				Vector3 point;
				LanranixMath.ClosestPointReturn closestPointSafeReturn = LanranixMath.ClosestPointOnCollider(collider, goPosition, out point, true);
				// Being inside any active collider ends the search. Otherwise the nearest surface
				// point across all the colliders is kept.
				if (closestPointSafeReturn == LanranixMath.ClosestPointReturn.Inside)
				{
					flag = true;
					break;
				}
				float sqrMagnitude = (point - goPosition).sqrMagnitude;
				if (sqrMagnitude < num)
				{
					vector = point;
					num = sqrMagnitude;
				}
			}
			if (flag)
			{
				ReverbVolume[] negativeReverbVolumes = m_negativeReverbVolumes;
				foreach (ReverbVolume reverbVolume in negativeReverbVolumes)
				{
					if (reverbVolume.m_additiveVolumeBounds.Contains(goPosition))
					{
						Vector3 vector2 = reverbVolume.m_additiveVolumeBounds.min - goPosition;
						Vector3 vector3 = reverbVolume.m_additiveVolumeBounds.max - goPosition;
						Vector3 vector4 = LanranixMath.AbsPerElem(vector2);
						Vector3 vector5 = LanranixMath.AbsPerElem(vector3);
						Vector3 vector6 = LanranixMath.SelectMinPerElem(vector4, vector5);
						// Picks x or z, whichever axis has the nearer face of the negative
						// volume's bounds. The y axis is never chosen.
						int num2 = ((vector6.x < vector6.z) ? 0 : 2);
						Vector3 origin = goPosition;
						// Moves the ray origin onto that nearer face. The ray is then cast back
						// toward goPosition to find where it enters the negative volume's
						// colliders.
						origin[num2] = ((!(vector4[num2] < vector5[num2])) ? reverbVolume.m_additiveVolumeBounds.max[num2] : reverbVolume.m_additiveVolumeBounds.min[num2]);
						Vector3 vector7 = goPosition - origin;
						float magnitude = vector7.magnitude;
						Vector3 vector8 = goPosition;
						float num3 = float.MaxValue;
						Collider[] additiveVolumes2 = reverbVolume.m_additiveVolumes;
						foreach (Collider collider2 in additiveVolumes2)
						{
							if (!(collider2 == null) && collider2.gameObject.activeInHierarchy)
							{
								RaycastHit hitInfo;
								if (collider2.Raycast(new Ray(origin, vector7 / magnitude), out hitInfo, magnitude) && hitInfo.distance < num3)
								{
									vector8 = hitInfo.point;
									num3 = hitInfo.distance;
								}
							}
						}
						// With no hit, num3 stays at MaxValue, so this negative volume is skipped
						// and the next one is tried.
						if (!(num3 < 0f) && num3 != float.MaxValue)
						{
							position = vector8;
							float sqrMagnitude2 = (position - goPosition).sqrMagnitude;
							if (sqrMagnitude2 <= m_dropoffDistance * m_dropoffDistance)
							{
								// Example: a dropoff of 2 and a surface 1 unit away give 100 - 1 *
								// 100 / 2 = 50.
								m_intensity = Mathf.Clamp(100f - Mathf.Sqrt(sqrMagnitude2) * 100f / m_dropoffDistance, 0f, 100f);
								return AudioSourceState.Blending;
							}
							return AudioSourceState.Kill;
						}
					}
				}
				position = goPosition;
				// A point inside a positive volume and outside every negative one gets full
				// strength.
				m_intensity = 100f;
				return AudioSourceState.On;
			}
			position = vector;
			if (num <= m_dropoffDistance * m_dropoffDistance)
			{
				m_intensity = Mathf.Clamp(100f - Mathf.Sqrt(num) * 100f / m_dropoffDistance, 0f, 100f);
				return AudioSourceState.Blending;
			}
			return AudioSourceState.Kill;
		}
		position = goPosition;
		return AudioSourceState.Kill;
	}

	protected override KeyValuePair<string, AudioParameterValue>[] GetParameters(bool initialPlay)
	{
		m_audioParams[0] = new KeyValuePair<string, AudioParameterValue>("Intensity", new AudioParameterValue().SetFloat(m_intensity));
		return m_audioParams;
	}

	protected override void OnDrawGizmos()
	{
		Gizmos.DrawIcon(base.transform.position, "notevolume2icon.png");
	}

	public static float GetReverbTailForMovingEntity(Collider collider, ReverbTailCB failureValue)
	{
		int count = m_all.Count;
		float[] array = new float[count];
		float[] array2 = new float[count];
		int num = 0;
		float num2 = 0f;
		int num3 = 0;
		foreach (ReverbVolume item in m_all)
		{
			Vector3 position;
			AudioSourceState audioSourceLocation = item.GetAudioSourceLocation(collider.bounds.center, out position);
			if (audioSourceLocation == AudioSourceState.On)
			{
				num3++;
				num2 += item.m_gunTail;
			}
			else if (audioSourceLocation == AudioSourceState.Blending)
			{
				array[num] = item.m_gunTail;
				array2[num] = (float)item.m_intensity / 100f;
				num++;
			}
		}
		// The tails of On volumes are averaged. If no volume is On, the caller's failureValue
		// supplies the starting value.
		float num4 = ((num3 <= 0) ? failureValue() : (num2 / (float)num3));
		for (int i = 0; i < num; i++)
		{
			float b = (num2 + array[i]) / (float)(num3 + 1);
			// Each blending volume pulls the result toward the average that would include it,
			// weighted by its intensity. Example: one On volume with a tail of 0.4 and a blending
			// tail of 0.8 at intensity 50 give b = 0.6 and a result of 0.5.
			num4 = Mathf.Lerp(num4, b, array2[i]);
		}
		return num4;
	}
}
