/// <summary>
/// Pooled holder for a vision frustum type; Construct sets the type and returns the same instance.
/// </summary>
public class VisionSensorMetadata : PooledObject<VisionSensorMetadata>
{
	private VisionSensor.FrustumType m_frustumType;

	public VisionSensorMetadata Construct(VisionSensor.FrustumType frustumType)
	{
		m_frustumType = frustumType;
		return this;
	}

	public VisionSensor.FrustumType frustumType { get { return m_frustumType; } }
}
