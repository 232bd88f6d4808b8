/*
 * Simulates a damped spring that pulls Value toward TargetValue. The constructor and the three
 * tuning setters turn oscillation frequency, reduction fraction and reduction duration into an
 * angular frequency (omega) and a damping ratio (zeta) through ComputeOmegaAndZeta. Callers then
 * set TargetValue, and optionally Value or Velocity, and call Update once per step; Update
 * advances the spring and reports whether it is still moving.
 */
using UnityEngine;


public class Boing
{
	private float   m_oscillationFrequency;
	private float   m_reductionFraction;
	private float   m_reductionDuration;
	private float   m_epsilon;

	private float   m_value;
	private float   m_targetValue;
	private float   m_velocity;
	private float   m_omega;
	private float   m_zeta;
		
	public Boing(float oscillationFrequency, float reductionFraction, float reductionDuration, float epsilon = 0.001f)
	{
		m_oscillationFrequency = oscillationFrequency;
		m_reductionFraction = reductionFraction;
        m_reductionDuration = reductionDuration;		
		m_epsilon = epsilon;

        ComputeOmegaAndZeta(m_oscillationFrequency, m_reductionFraction, m_reductionDuration, out m_omega, out m_zeta);

        m_value = 0;
        m_targetValue = 0;
        m_velocity = 0;
	}

    /// <summary>
    /// Defaults: 4 oscillations per time unit, 99.7% of the swing gone after 1 time unit, and a
    /// settle threshold of 0.001.
    /// </summary>
    public Boing() : this (4, 0.997f, 1.0f, 0.001f)
    { }

    public float OscillationFrequency
    {
        get
        {
            return m_oscillationFrequency;
        }
        set
        {
            // The tuning setters recompute omega and zeta only when the value actually changes.
            // The Value, TargetValue and Velocity setters leave omega and zeta alone.
            if (m_oscillationFrequency != value)
            {
                m_oscillationFrequency = value;
                ComputeOmegaAndZeta(m_oscillationFrequency, m_reductionFraction, m_reductionDuration, out m_omega, out m_zeta);
            }
        }
    }

    public float ReductionFraction
    {
        get
        {
            return m_reductionFraction;
        }
        set
        {
            if (m_reductionFraction != value)
            {
                m_reductionFraction = value;
                ComputeOmegaAndZeta(m_oscillationFrequency, m_reductionFraction, m_reductionDuration, out m_omega, out m_zeta);
            }
        }
    }

    public float ReductionDuration
    {
        get
        {
            return m_reductionDuration;
        }
        set
        {
            if (m_reductionDuration != value)
            {
                m_reductionDuration = value;
                ComputeOmegaAndZeta(m_oscillationFrequency, m_reductionFraction, m_reductionDuration, out m_omega, out m_zeta);
            }
        }
    }

    /// <summary>
    /// Zeta is chosen so that exp(-zeta*omega*duration) = 1 - fraction, meaning the oscillation
    /// envelope has shrunk by the fraction after the duration. With the defaults, omega = 8π ≈
    /// 25.13 and ln(0.003) ≈ -5.81, so zeta ≈ 0.231 and the motion is underdamped. The fraction
    /// must be below 1, and frequency and duration must be nonzero, for zeta to be finite; a
    /// fraction of 0 gives zeta 0, which means no damping.
    /// </summary>
    private void ComputeOmegaAndZeta(float oscillationFrequency, float fractionOfOscillationMagnitudeReduced, float specificDuration, out float omega, out float zeta)
    {
        omega = 2.0f * Mathf.PI * oscillationFrequency;
        float modifier = 1.0f - fractionOfOscillationMagnitudeReduced;
        float num = Mathf.Log(modifier);
        zeta = num / (-1.0f * omega * specificDuration);
    }   

    public float Value
    {
        get
        {
            return m_value;
        }
        set
        {
            m_value = value;
        }
    }

    public float TargetValue
    {
        get
        {
            return m_targetValue;
        }
        set
        {
            m_targetValue = value;
        }
    }

    public float Velocity
    {
        get
        {
            return m_velocity;
        }
        set
        {
            m_velocity = value;
        }
    }

    public float Epsilon
    {
        get
        {
            return m_epsilon;
        }
        set
        {
            m_epsilon = value;
        }
    }

    /// <summary>
    /// Returns true while the speed exceeds epsilon, so a caller can stop stepping once it returns
    /// false.
    /// </summary>
    public bool Update(float timestep)
    {
        Compute(ref m_value, ref m_velocity, m_targetValue, m_zeta, m_omega, timestep);
        return Mathf.Abs(m_velocity) > m_epsilon;
    }

    /// <summary>
    /// Performs one backward-Euler step of x'' = -2·zeta·omega·x' - omega²·(x - target). The new
    /// value and velocity are solved together and divided by 1 + 2h·zeta·omega + h²·omega², which
    /// keeps large timesteps from blowing up.
    /// </summary>
    private void Compute(ref float value, ref float velocity, float targetValue, float zeta, float omega, float timeStep)
	{
		float preCalcsA = 1.0f + 2.0f * timeStep * zeta * omega;
		float preCalcsB = omega * omega;
		float preCalcsC = timeStep * preCalcsB;
		float preCalcsD = timeStep * preCalcsC;
		float preCalcsE = 1.0f / (preCalcsA + preCalcsD);
		float predictedValue = (preCalcsA * value) + (timeStep * velocity) + (preCalcsD * targetValue);
		float predictedVelocity = velocity + (preCalcsC * (targetValue - value));
		value = predictedValue * preCalcsE;
		velocity = predictedVelocity * preCalcsE;
	}
}
