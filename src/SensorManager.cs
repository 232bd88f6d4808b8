/*
 * Runs up to two sensors, each stored in the slot given by its type and paired with a SensorData.
 * Update_THREAD polls each sensor and stores its results. FlipBuffers_MAIN then flips the sensor
 * buffers, stamps sensed times and rebuilds one merged list of sensed objects, which HasObject and
 * GetSensedObjects read. The two calls are linked by m_updated, so a flip happens only after an
 * update with a positive dt. A static, locked list of hearing sensors keeps one audio callback
 * registered with the AudioManager while the list is non-empty, and that callback forwards
 * qualifying sounds to every listed sensor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SensorManager : IDisposable
{
	public const int MaxNumSensors = 2;
	public const int SensedObjectsPerSensorCacheSize = 16;
	/// <summary>
	/// 16 slots per sensor times 2 sensors gives 32 slots for the merged list built in
	/// FlipBuffers_MAIN.
	/// </summary>
	public const int SensedObjectsCacheSize = SensedObjectsPerSensorCacheSize * MaxNumSensors;

	/// <summary>
	/// Set by Update_THREAD and read by FlipBuffers_MAIN; a dt of zero or less leaves the buffers
	/// unflipped and the merged list unchanged.
	/// </summary>
	private bool m_updated;
	/// <summary>
	/// The slot index equals (int)sensor.m_type; empty slots stay null and every loop skips them.
	/// </summary>
	public SensorAndData[] m_sensors = new SensorAndData[MaxNumSensors];

	private SensedObjects m_sensedObjectsContainer = new SensedObjects();

	public SensorManager()
	{
	}

	/// <summary>
	/// Static and shared by every manager; its count going from 0 to 1, or back to 0, registers or
	/// unregisters the audio delegate.
	/// </summary>
	private static List<HearingSensor> m_allHearingSensors = new List<HearingSensor>();

	public void AddSensor(Sensor sensor, float maxSensorValue, SensorThreshold[] thresholds, SensorData.TimeUntilSensedDelegate timeUntilSensedDelegate)
	{
		// Adding a second sensor of the same type replaces the first; an index of 2 or more throws
		// IndexOutOfRangeException on the assignment even if the assert only logs.
		int sensorIndex = (int)sensor.m_type;
		Debug.Assert(sensorIndex < MaxNumSensors);
		m_sensors[sensorIndex] = new SensorAndData { m_sensor = sensor, m_data = new SensorData(maxSensorValue, thresholds, timeUntilSensedDelegate) };
	}

	public void Update_THREAD(float dt, bool sensorsActive)
	{
		// With dt of zero, for example while paused, no sensor is polled and the next
		// FlipBuffers_MAIN does nothing.
		m_updated = dt > 0f;
		if (m_updated)
		{
			for (int s = 0; s < MaxNumSensors; ++s)
			{
				SensorAndData pair = m_sensors[s];
				if (pair != null)
				{
					Sensor sensor = pair.m_sensor;
					SensorData sensorData = pair.m_data;
					SensedObject[] updatedSensedObjects;
					float[] strengths;
					int numSensed;
					sensor.Update(out updatedSensedObjects, out strengths, out numSensed);
					// Polling runs whatever sensorsActive is; the flag only goes on to
					// StoreResults.
					sensorData.StoreResults(sensorsActive, updatedSensedObjects, strengths, numSensed);
				}
			}
		}
	}

	public void FlipBuffers_MAIN(UpdateTime eyesUpdateTime, UpdateTime earsUpdateTime)
	{
		if (m_updated)
		{
			for (int s = 0; s < MaxNumSensors; ++s)
			{
				SensorAndData pair = m_sensors[s];
				if (pair != null)
				{
					Sensor sensor = pair.m_sensor;
					SensorData sensorData = pair.m_data;
					sensor.FlipBuffers();
					// Every type other than Ears takes the eyes time; a null time skips SetSensed
					// for that sensor but its buffers are still flipped.
					UpdateTime updateTime = sensor.m_type == Sensor.SensorType.Ears ? earsUpdateTime : eyesUpdateTime;
					if (updateTime != null)
					{
						sensorData.SetSensed(updateTime);
					}
				}
			}

			// The merged list is rebuilt from zero on each flip: each sensor appends at the
			// current count and returns how many it added, so if the eyes add 3 objects, the ears
			// start writing at index 3.
			m_sensedObjectsContainer.m_numSensedObjects = 0;
			for (int s = 0; s < MaxNumSensors; ++s)
			{
				SensorAndData pair = m_sensors[s];
				if (pair != null)
				{
					SensorData sensorData = pair.m_data;
					m_sensedObjectsContainer.m_numSensedObjects += sensorData.CopySensedObjects(m_sensedObjectsContainer.m_sensedObjects, m_sensedObjectsContainer.m_numSensedObjects);
				}
			}
		}
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	public void DrawSensorState(bool set)
	{
		if (set)
		{
			PrimitiveDrawer primitiveDrawer = (PrimitiveDrawer)PersistentScripts.PrimitiveDrawer;
			if (primitiveDrawer != null)
			{
				DrawSensorState(primitiveDrawer);
			}
		}
	}

	/// <summary>
	/// Returns 0 and logs a warning when no sensor of that type was added.
	/// </summary>
	public int GetThresholdForSensor(Sensor.SensorType type)
	{
		Sensor sensor;
		SensorData sensorData;
		if (GetSensorDataForSensor(type, out sensor, out sensorData))
		{
			return sensorData.GetThreshold();
		}

		Debug.LogWarningFormat("Sensor does not exist: {0}", type.ToString());
		return 0;
	}

	/// <summary>
	/// When the sensor is missing, arr is null and the count is 0, so callers must check the count
	/// before indexing.
	/// </summary>
	public int GetSensedObjectsForSensor(Sensor.SensorType type, out SensedObject[] arr)
	{
		Sensor sensor;
		SensorData sensorData;
		if (GetSensorDataForSensor(type, out sensor, out sensorData))
		{
			return sensorData.GetSensedObjects(out arr);
		}

		Debug.LogWarningFormat("Sensor does not exist: {0}", type.ToString());
		arr = null;
		return 0;
	}

	/// <summary>
	/// A linear scan over the merged list from the last flip, so objects sensed since then are not
	/// seen until the next FlipBuffers_MAIN.
	/// </summary>
	public bool HasObject(GameObject go)
	{
		for (int i = 0; i < m_sensedObjectsContainer.m_numSensedObjects; ++i)
		{
			SensedObject sensedObject = m_sensedObjectsContainer.m_sensedObjects[i];
			if (sensedObject != null && sensedObject.GetGameObject() == go)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Hands out the internal array itself, not a copy; only the first returned-count entries are
	/// valid, and they are rewritten on the next flip.
	/// </summary>
	public int GetSensedObjects(out SensedObject[] arr)
	{
		arr = m_sensedObjectsContainer.m_sensedObjects;
		int numSensedObjects = m_sensedObjectsContainer.m_numSensedObjects;
		return numSensedObjects;
	}

	/// <summary>
	/// Walks the sensor's real-data dictionary, keyed by sensed object, and skips unnoticed entries
	/// unless includeUnnoticed is set; the delegate returning false stops the walk early, and a
	/// missing sensor means no calls at all.
	/// </summary>
	public void ForEachPotentiallySensedObjectForSensor(Sensor.SensorType type, bool includeUnnoticed, ForEachPotentiallySensedObjectDelegate d)
	{
		Sensor sensor;
		SensorData sensorData;
		if (GetSensorDataForSensor(type, out sensor, out sensorData))
		{
			foreach (var iter in sensorData.GetRealSensorData())
			{
				SensorData.RealSensorData realSensorData = iter.Value;
				if ((includeUnnoticed || realSensorData.noticed) && !d(sensor, iter.Key, realSensorData))
				{
					return;
				}
			}
		}
	}

	/// <summary>
	/// The finalizer path does not touch the sensors and only clears m_sensors.
	/// </summary>
	~SensorManager()
	{
		Dispose(false);
	}

	/// <summary>
	/// Only an explicit Dispose disposes each sensor; both paths set m_sensors to null, so no
	/// member that indexes the slots may be called afterwards.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			// Get rid of managed resources

			for (int s = 0; s < MaxNumSensors; ++s)
			{
				SensorAndData pair = m_sensors[s];
				if (pair != null)
				{
					Sensor sensor = pair.m_sensor;
					sensor.Dispose();
				}
			}
		}

		m_sensors = null;
	}

	public bool GetSensorDataForSensor(Sensor.SensorType type, out Sensor sensor, out SensorData data)
	{
		// The type is cast straight to a slot index with no range check.
		SensorAndData pair = m_sensors[(int)type];
		if (pair != null)
		{
			sensor = pair.m_sensor;
			data = pair.m_data;
			return true;
		}

		sensor = null;
		data = null;
		return false;
	}

	private void DrawSensorState(PrimitiveDrawer primitiveDrawer)
	{
		for (int s = 0; s < MaxNumSensors; ++s)
		{
			SensorAndData pair = m_sensors[s];
			if (pair != null)
			{
				Sensor sensor = pair.m_sensor;
				SensorData sensorData = pair.m_data;

				Vector3 sensorPosition = sensor.GetPosition();
				Quaternion sensorRotation = sensor.GetRotation();

				VisionSensor visionSensor = sensor as VisionSensor;
				// Vision sensors draw green lines to their targets and other sensors red, with a
				// half-transparent copy of the colour as the second line colour.
				Color lineColour = (visionSensor != null) ? Color.green : Color.red;
				Color translucentLineColour = new Color(lineColour.r, lineColour.g, lineColour.b, 0.5f);

				SensedObject[] sensedObjects;
				int numSensedObjects = sensorData.GetSensedObjects(out sensedObjects);
				for (int s2 = 0; s2 < numSensedObjects; ++s2)
				{
					SensedObject sensedObject = sensedObjects[s2];
					if (sensedObject != null)
					{
						primitiveDrawer.AddLine(sensorPosition, sensedObject.GetCachedPosition(), lineColour, translucentLineColour, 0.0f);
					}
				}

				// Draw vision sensor frusta
				if (visionSensor != null)
				{
					// The outer frustum, when present, is drawn in cyan under the main frustum,
					// which is drawn in white.
					if (visionSensor.HasOuterFrustum())
					{
						DrawFrustum(sensorPosition, sensorRotation, visionSensor.GetOuterFrustum(), primitiveDrawer, Color.cyan);
					}

					DrawFrustum(sensorPosition, sensorRotation, visionSensor.GetMainFrustum(), primitiveDrawer, Color.white);
				}
			}
		}
	}

	private static void DrawFrustum(Vector3 sensorPosition, Quaternion sensorRotation, VisionSensor.Frustum frustum, PrimitiveDrawer primitiveDrawer, Color forwColour)
	{
		Vector3 sensorForward = sensorRotation * Vector3.forward;
		Vector3 sensorRight = sensorRotation * Vector3.right;
		Vector3 sensorUp = sensorRotation * Vector3.up;

		// Forward and right are 90 degrees apart, so a Slerp fraction of halfFOV/90 turns forward
		// by exactly the half angle; for example, a 45 degree half-FOV gives t = 0.5, a direction
		// 45 degrees right of forward.
		Vector3 rightPlane = Vector3.Slerp(sensorForward, sensorRight, (frustum.m_halfHorizontalFOVDegrees / 90.0f));
		Vector3 leftPlane = Vector3.Slerp(sensorForward, -sensorRight, (frustum.m_halfHorizontalFOVDegrees / 90.0f));

		Vector3 topPlane = Vector3.Slerp(sensorForward, sensorUp, (frustum.m_halfVerticalFOVDegrees / 90.0f));
		Vector3 bottomPlane = Vector3.Slerp(sensorForward, -sensorUp, (frustum.m_halfVerticalFOVDegrees / 90.0f));

		Vector3 normalizedForward = sensorForward;
		Vector3 normalizedRightPlane = rightPlane;
		Vector3 normalizedLeftPlane = leftPlane;

		// Flattening in Y keeps the forward and side lines horizontal; the top and bottom
		// directions stay unflattened and are drawn at unit length, not maxDistance.
		CameraHelpers.FlattenNormaliseVectorInY(ref normalizedForward);
		CameraHelpers.FlattenNormaliseVectorInY(ref normalizedRightPlane);
		CameraHelpers.FlattenNormaliseVectorInY(ref normalizedLeftPlane);

		float maxDistance = frustum.m_maxDistance;
		primitiveDrawer.AddLine(sensorPosition, sensorPosition + (normalizedForward * maxDistance), forwColour, 0.0f);
		primitiveDrawer.AddLine(sensorPosition, sensorPosition + (normalizedRightPlane * maxDistance), Color.yellow, 0.0f);
		primitiveDrawer.AddLine(sensorPosition, sensorPosition + (normalizedLeftPlane * maxDistance), Color.yellow, 0.0f);

		// For debugging: keep these until we have a proper visualisation of the vision cone
		primitiveDrawer.AddLine(sensorPosition, sensorPosition + topPlane, Color.black, 0.0f);
		primitiveDrawer.AddLine(sensorPosition, sensorPosition + bottomPlane, Color.black, 0.0f);

		// Connect the planes
		const int numSegments = 15;
		// The 15 segments join the flattened right and left unit directions, tracing an arc of
		// radius 1 around the sensor rather than at maxDistance.
		for (int s = 1; s <= numSegments; ++s)
		{
			Vector3 a = Vector3.Slerp(normalizedRightPlane, normalizedLeftPlane, (float)(s - 1) / (float)numSegments);
			Vector3 b = Vector3.Slerp(normalizedRightPlane, normalizedLeftPlane, (float)s / (float)numSegments);
			primitiveDrawer.AddLine(sensorPosition + a, sensorPosition + b, Color.yellow, 0.0f);
		}
	}

	/// <summary>
	/// Null sensors are ignored; List.Add accepts the same sensor twice, and it would then receive
	/// each sound twice.
	/// </summary>
	internal static void AddHearingSensor(HearingSensor hearingSensor)
	{
		lock (m_allHearingSensors)
		{
			if (hearingSensor != null)
			{
				if (m_allHearingSensors.Count == 0)
				{
					AudioManager audioManager = (AudioManager)PersistentScripts.AudioManager;
					if (audioManager != null)
					{
						audioManager.AddActiveAudioSourceDelegate(AudioSourceDelegate);
					}
					else
					{
						Debug.LogError("SensorManager.AddHearingSensor - audioManager is null");
					}
				}
				m_allHearingSensors.Add(hearingSensor);
			}
		}
	}

	/// <summary>
	/// A missing AudioManager is reported only when the application is not quitting.
	/// </summary>
	internal static void RemoveHearingSensor(HearingSensor hearingSensor)
	{
		lock (m_allHearingSensors)
		{
			if (hearingSensor != null)
			{
				m_allHearingSensors.Remove(hearingSensor);

				if (m_allHearingSensors.Count == 0)
				{
					AudioManager audioManager = (AudioManager)PersistentScripts.AudioManager;
					if (audioManager != null)
					{
						audioManager.RemoveActiveAudioSourceDelegate(AudioSourceDelegate);
					}
					else if (!PersistentScripts.IsApplicationQuitting)
					{
						Debug.LogError("SensorManager.RemoveHearingSensor - audioManager is null");
					}
				}
			}
		}
	}

	/// <summary>
	/// A sound is forwarded only if it has both a clip and a source, a threat level of at least 0.5
	/// and a location that is in the world. One pooled AudioLocation at Vector3.zero is shared by
	/// all sensors and disposed after the loop, so sensors must not keep it.
	/// </summary>
	private static void AudioSourceDelegate(AudioManager.AudioSourceData audioSourceData)
	{
		lock (m_allHearingSensors)
		{
			int numRegisteredSensors = m_allHearingSensors.Count;
			if (numRegisteredSensors > 0)
			{
				IAudioSource source = audioSourceData.m_source as IAudioSource;
				IAudioClip clip = audioSourceData.m_clip as IAudioClip;
				if (clip != null && source != null)
				{
					float threatLevel = source.GetThreatLevel(null);
					if (threatLevel > 0f)
					{
						AudioLocation.LocationType audioLocationType = audioSourceData.m_location.GetLocationType(AudioDataType.AI);
						if (audioLocationType != AudioLocation.LocationType.NotInWorld && threatLevel >= 0.5f)
						{
							Vector3 pos = Vector3.zero;
							AudioLocation loc = PooledObject<AudioLocation>.GetInstance().Construct(
								null,
								audioSourceData.m_location.GetMinYDelta(AudioDataType.AI),
								audioSourceData.m_location.GetMaxYDelta(AudioDataType.AI),
								audioLocationType == AudioLocation.LocationType.InWorldOccluded,
								pos,
								false,
								false);

							for (int s = 0; s < numRegisteredSensors; ++s)
							{
								HearingSensor hearingSensor = m_allHearingSensors[s];
								if (hearingSensor != null)
								{
									hearingSensor.AudioSourceDelegate(audioSourceData, source, clip, loc);
								}
							}

							loc.Dispose();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Binds a sensor to the data that stores and serves its results.
	/// </summary>
	public class SensorAndData
	{
		public Sensor m_sensor;
		public SensorData m_data;
	}

	/// <summary>
	/// The count marks how many leading entries of the fixed 32-slot array are valid.
	/// </summary>
	private class SensedObjects
	{
		public int m_numSensedObjects;
		public SensedObject[] m_sensedObjects = new SensedObject[SensedObjectsCacheSize];
	}

	/// <summary>
	/// Return false to stop ForEachPotentiallySensedObjectForSensor early.
	/// </summary>
	public delegate bool ForEachPotentiallySensedObjectDelegate(Sensor sensor, SensedObject sensed, SensorData.RealSensorData realSensorData);
}
