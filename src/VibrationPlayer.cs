/*
 * Holds inspector-set vibration curves for the left and right motors. Vibrate queues a
 * VibrationEvent built from them on the given player controls. GetVibrationPlayer returns the
 * first child VibrationPlayer whose m_name equals the key, or null if none matches.
 */
using System;
using UnityEngine;

public class VibrationPlayer : MonoBehaviour
{

    public string m_name;

    [Serializable]
    public struct VibrationValues
    {
        [Range(0f, 1f)]
        public float m_initialVibrate;
        [Range(0f, 1f)]
        public float m_maxVibrate;

        public float m_timeToMaxVibrate;
        public float m_timeAtMaxVibrate;
        public float m_timeToFallOff;
        public bool m_accumulativeVibrate;

        public float m_vibrateTime { get; set; }
        public bool m_isVibrating { get; set; }
        public float m_convertedMaxVibrate { get; set; }
        public float m_convertedInitialVibrate { get; set; }
    }

    public VibrationValues m_vibrationValues_L;
    public VibrationValues m_vibrationValues_R;

    public static VibrationPlayer GetVibrationPlayer(GameObject gameObject, string key)
    {
        VibrationPlayer[] vibrateCubes = gameObject.GetComponentsInChildren<VibrationPlayer>();

        foreach(VibrationPlayer vibration in vibrateCubes)
        {
            if(vibration.m_name == key)
            {
                return vibration;
            }
        }

        return null;
    }

    public void Vibrate(PlayerControls player)
    {
        player.AddVibrationEvent(new VibrationEvent(player, m_vibrationValues_L, m_vibrationValues_R) );
    }


}
