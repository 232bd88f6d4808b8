/// <summary>
/// An audio playback source contract with a validity check, an Update call, an active flag, and
/// clip assignment where SetClip reports success as a bool. It covers looping, position, 3D mode,
/// pause, play, and stop with optional fade. Volume is set from three values: volume, environment
/// scaler component and pip value. It also handles pitch, distance scalers per AudioDataType and
/// for low AI threat, and named parameters that can be cached, read and set.
/// </summary>
public interface ISource {
    bool IsValid ();
    void Update ();
    void SetActive (bool active);
    bool GetActive ();
    bool SetClip (IClip clip);
    void SetLooping (bool loop);
    void SetPosition (UnityEngine.Vector3 position);
    void Set3D (bool value);
    void Pause ();
    void UnPause ();
    bool IsStopped ();
    void SetVolume (float volume, float environmentScalerComponent, float pipValue);
    float GetVolume ();
    void SetPitch (float pitch);
    float GetPitch ();
    void Play ();
    void Stop (bool allowFade);
    float CalculateScalerAtDistance (float distance, AudioDataType type);
    float CalculateScalerAtDistanceAILowThreat (float distance);
    bool CacheParameter (string name);
    float GetParameter (string name);
    void SetParameter (string name, AudioParameterValue value);
}
