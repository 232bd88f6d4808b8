/*
 * A Unity backend clip whose volume and distance getters all return 0. Its distance scalers use
 * inverse falloff, min/distance capped at 1, and return 0 beyond the max distance. With these
 * getters, distance 0 gives 1 and any other distance gives 0. RMS and Peak only log an error and
 * return 0.
 */
using UnityEngine;

public class UnityAudioClip : AudioClipBase
{
    public override float GetVolume()
    {
        return 0f;
    }

    public override float GetMinDistance(AudioDataType type)
    {
        return 0f;
    }

    public override float GetMaxDistance(AudioDataType type)
    {
        return 0f;
    }

    public override float GetMaxDistanceLowThreat()
    {
        return 0f;
    }

    public float CalculateScalerAtDistance(float distance, AudioDataType type)
    {
        // The absolute value makes negative distances behave like positive ones.
        distance = Mathf.Abs(distance);
        if (distance == 0f)
        {
            return 1f;
        }
        // Example with min 2 and max 10: distance 4 gives 0.5, distance 1 gives 1, and distance 12
        // gives 0.
        float scaler = (distance <= GetMaxDistance(type)) ? Mathf.Min(1f, GetMinDistance(type) / distance) : 0f;
        return scaler;
    }

    public float CalculateScalerAtDistanceAILowThreat(float distance)
    {
        distance = Mathf.Abs(distance);
        if (distance == 0f)
        {
            return 1f;
        }
        // The AI minimum distance is combined with the low-threat maximum distance.
        float scaler = (distance <= GetMaxDistanceLowThreat()) ? Mathf.Min(1f, GetMinDistance(AudioDataType.AI) / distance) : 0f;
        return scaler;
    }

    public void CalculateClipData()
    {
    }

    public float RMS(int timeSamples)
    {
        Debug.LogError("Clip data not calculated for clip " + GetName() + ". Set m_calculateClipData in the audio clip collection and set the clip to decompress on load");
        return 0f;
    }

    public float Peak(int timeSamples)
    {
        Debug.LogError("Clip data not calculated for clip " + GetName() + ". Set m_calculateClipData in the audio clip collection and set the clip to decompress on load");
        return 0f;
    }
}
