/*
 * Computes the 0-to-1 gain of a sound at a distance for the supported FMOD rolloff curves, so game
 * code can estimate audibility itself.
 */
using FMOD;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class FMODHelpers
{
    private static float Linear(float distance, float minDistance, float maxDistance)
    {
        return 1.0f - (distance - minDistance) / (maxDistance - minDistance);
    }

    private static float Inverse(float distance, float minDistance)
    {
        return Mathf.Min(1.0f, minDistance / distance);
    }

    public static float CalculateFalloffScaler(DSP_PAN_3D_ROLLOFF_TYPE type, float distance, float minDistance, float maxDistance)
    {
        // The distance is made absolute, then anything inside the minimum is full gain and
        // anything at or past the maximum is silent, before any curve runs; this also means the
        // curves never divide by zero when min equals max.
        distance = Mathf.Abs(distance);
        if (distance <= minDistance)
        {
            return 1.0f;
        }
        if (distance >= maxDistance)
        {
            return 0.0f;
        }
        switch (type)
        {
            case DSP_PAN_3D_ROLLOFF_TYPE.LINEARSQUARED:
            {
                float val = Linear(distance, minDistance, maxDistance);
                return val * val;
            }
            case DSP_PAN_3D_ROLLOFF_TYPE.LINEAR:
            {
                return Linear(distance, minDistance, maxDistance);
            }
            case DSP_PAN_3D_ROLLOFF_TYPE.INVERSE:
            {
                return Inverse(distance, minDistance);
            }
            case DSP_PAN_3D_ROLLOFF_TYPE.INVERSETAPERED:
            {
                float val = Linear(distance, minDistance, maxDistance);
                // Inverse tapered takes the smaller of the two: with min 2, max 10 and distance 4,
                // linear squared is 0.5625 and inverse is 0.5, giving 0.5.
                return Mathf.Min(val * val, Inverse(distance, minDistance));
            }
            default:
            {
                Debug.LogError("Unsupported rolloff type " + type.ToString());
                return 0.0f;
            }
        }
    }
}
