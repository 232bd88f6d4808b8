/// <summary>
/// Describes a clip by name and volume, gives min and max distances per AudioDataType, and computes
/// a scaler for an AudioLocation.
/// </summary>
public interface IClip {
    string GetName();
    float GetVolume();
    float GetMinDistance(AudioDataType type);
    float GetMaxDistance(AudioDataType type);
    float GetMaxDistanceLowThreat();
    float CalculateScalerForEnvironment(AudioLocation location, AudioDataType type, bool debugDraw);
}
