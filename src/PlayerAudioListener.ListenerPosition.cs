using UnityEngine;

/// <summary>
/// The listening point handed to the audio manager: the character's position raised by
/// m_DefaultAudioPointOffset, whatever the sound's position.
/// </summary>
public partial class PlayerAudioListener
{
    bool AudioListenerPosition(out Vector3 pos)
    {
        pos = transform.position + Vector3.up * m_DefaultAudioPointOffset;
        return true;
    }

    bool AudioListenerPositionTestPos(Vector3 testPos, out Vector3 pos)
    {
        return AudioListenerPosition(out pos);
    }
}
