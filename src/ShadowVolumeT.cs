/// <summary>
/// Tag type: keeps TrackingVolume<ShadowVolumeT> (shadows) apart from the other tracking volumes.
/// </summary>
public class ShadowVolumeT
{
}
