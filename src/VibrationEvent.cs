using UnityEngine;

/// <summary>
/// Runs one rumble curve for each motor: ramp from the initial to the max strength, hold it, then
/// fade to 0.
/// </summary>
public class VibrationEvent
{
    //The player control that is to vibrate.
    private PlayerControls m_playerControls;

    //The vibration values for both the L and R vibration cubes.
    //This Event instance maintains its own copy of the vibration values
    //so that when VibrationPlayer.Vibrate() is called, the values can be passed 
    //in and modified independently without affecting other instances.
    private VibrationPlayer.VibrationValues m_vibrationValues_L;
    /// <summary>
    /// These are struct copies, so the runtime fields change only this event and never the
    /// VibrationPlayer's values.
    /// </summary>
    private VibrationPlayer.VibrationValues m_vibrationValues_R;

    public VibrationEvent(PlayerControls playerControls, VibrationPlayer.VibrationValues valsL, VibrationPlayer.VibrationValues valsR)
    {
        m_playerControls = playerControls;
        m_vibrationValues_L = valsL;
        m_vibrationValues_R = valsR;

        //Initialize the vibration values.
        Init(ref m_vibrationValues_L);
        Init(ref m_vibrationValues_R);
    }

    public bool Update()
    {
        if (m_playerControls != null)
        {
            float vibrateL = Update(ref m_vibrationValues_L);
            float vibrateR = Update(ref m_vibrationValues_R);
            // The motor strengths are rounded to whole numbers in 0 to 255.
            m_playerControls.ApplyControllerVibration(Mathf.RoundToInt(vibrateL), Mathf.RoundToInt(vibrateR), m_vibrationValues_L.m_accumulativeVibrate, m_vibrationValues_R.m_accumulativeVibrate);
            // The event stays alive while either motor is still running its curve.
            return m_vibrationValues_L.m_isVibrating || m_vibrationValues_R.m_isVibrating;
        }
        return false;
    }


    /// <summary>
    /// Turns 0 to 1 strengths into 0 to 255; a value out of range becomes 0 and logs an error, for
    /// example 0.5 gives 127.5.
    /// </summary>
    private void Init(ref VibrationPlayer.VibrationValues vals)
    {
        if (vals.m_maxVibrate >= 0f && vals.m_maxVibrate <= 1f)
        {
            vals.m_convertedMaxVibrate = 255 * vals.m_maxVibrate;
        }
        else
        {
            vals.m_convertedMaxVibrate = 0;
            Debug.LogError("Error: VibrationPlayer Vibrate must take a max Vibrate value betwen 0 and 1");
        }
        if (vals.m_initialVibrate >= 0f && vals.m_initialVibrate <= 1f)
        {
            vals.m_convertedInitialVibrate = 255 * vals.m_initialVibrate;
        }
        else
        {
            vals.m_convertedInitialVibrate = 0;
            Debug.LogError("Error: VibrationPlayer Vibrate must take a initial Vibrate value betwen 0 and 1");
        }
        vals.m_vibrateTime = 0;
        vals.m_isVibrating = true;
    }


    private float Update(ref VibrationPlayer.VibrationValues vals)
    {
        // Nothing plays while paused, and the curve time stops too.
        if (vals.m_isVibrating && Time.timeScale > 0)
        {
            float vibration = 0;

            // A zero m_timeToMaxVibrate skips the ramp, so the division below never happens.
            if (vals.m_vibrateTime < vals.m_timeToMaxVibrate)
            {
                //Lerp to the max value
                vibration = Mathf.Lerp(vals.m_convertedInitialVibrate, vals.m_convertedMaxVibrate, vals.m_vibrateTime / vals.m_timeToMaxVibrate);
            }
            else if (vals.m_vibrateTime < vals.m_timeToMaxVibrate + vals.m_timeAtMaxVibrate)
            {
                //We are at max value
                vibration = vals.m_convertedMaxVibrate;
            }
            else if (vals.m_vibrateTime < vals.m_timeToMaxVibrate + vals.m_timeAtMaxVibrate + vals.m_timeToFallOff)
            {
                //Lerp to the base vibration
                vibration = Mathf.Lerp(vals.m_convertedMaxVibrate, 0, (vals.m_vibrateTime - vals.m_timeToMaxVibrate - vals.m_timeAtMaxVibrate) / vals.m_timeToFallOff);
            }
            else
            {
                //We are complete, mark as done.
                vals.m_isVibrating = false;
            }

            // Time moves on after sampling, so the first frame plays the initial strength.
            vals.m_vibrateTime += Time.deltaTime;
            return vibration;
        }
        return 0;
    }
}
