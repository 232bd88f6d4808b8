/// <summary>
/// Tag type: keeps TrackingVolume<SuspiciousVolumeT> (suspicious areas) apart from the other tracking volumes.
/// </summary>
public class SuspiciousVolumeT
{
}
