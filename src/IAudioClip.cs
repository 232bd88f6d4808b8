/// <summary>
/// Adds hearing data to a clip: a threat level, two investigation flags and a maximum number of
/// investigators.
/// </summary>
public interface IAudioClip : IClip {
    float GetThreatLevel();
    bool GetShouldInvestigateSource();
    bool GetShouldHearFirstFrameOnly();
    int GetMaxInvestigators();
}
