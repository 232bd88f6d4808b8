public partial interface IAudioSource : ISource {
    /// <summary>
    /// Threat is read and written per relativeTo GameObject, unlike the clip's parameterless
    /// GetThreatLevel.
    /// </summary>
    float GetThreatLevel(UnityEngine.GameObject relativeTo);
    void SetThreatLevel(UnityEngine.GameObject relativeTo, float threat);
    bool GetShouldInvestigateSource();
    bool GetShouldHearFirstFrameOnly();
    int GetMaxInvestigators();
}
