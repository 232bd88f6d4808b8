using UnityEngine;

/// <summary>
/// Collection of static helper functions that aid the implementation of
/// physics-based effects, including numeric solvers of system of differential
/// equations.
/// </summary>
class PhysicsHelpers
{

    // Hooke's Law driving an oscillatory force. Spring constant has units of Newton/meters.
    // The sign is negative because we are calculating the restoring force.
    public static float OscillatoryForce(float displacement, float springConstant)
    {
        return -(springConstant * displacement);
    }

    // Resistive force due to a medium. Damping coefficient has units of Newton/meters/second (a.k.a kilograms/second).
    // The sign is negative as we are calculating the opposing force.
    public static float DampingForce(float displacementVeclocity, float dampingCoefficient)
    {
        return -(dampingCoefficient * displacementVeclocity);
    }

    // Resistive force due to a medium. Damping coefficient has units of Newton/meters/second (a.k.a kilograms/second).
    // The sign is negative as we are calculating the opposing force.
    public static float DampingForce(float displacement, float previousDisplacement, float dt, float dampingCoefficient)
    {
        // This is a backward finite difference. With displacement 0.5, previous 0.3 and dt 0.1,
        // the velocity is 2 and the force is -2 * dampingCoefficient. A dt of zero divides by zero
        // and gives infinity or NaN.
        return DampingForce((displacement - previousDisplacement) / dt, dampingCoefficient);
    }

    // Hooke's Law driving an oscillatory forced that's resisted by a medium. Spring constant has units of Newton/meters, while
    // the damping coefficient units are Newton/meters/second (a.k.a kilograms/second)
    public static float DampedOscillatoryForce(float displacement, float displacementVeclocity, float springConstant, float dampingCoefficient)
    {
        return OscillatoryForce(displacement, springConstant) + DampingForce(displacementVeclocity, dampingCoefficient);
    }

    // Hooke's Law driving an oscillatory forced that's resisted by a medium. Spring constant has units of Newton/meters, while
    // the damping coefficient units are Newton/meters/second (a.k.a kilograms/second)
    public static float DampedOscillatoryForce(float displacement, float previousDisplacement, float dt, float springConstant, float dampingCoefficient)
    {
        return OscillatoryForce(displacement, springConstant) + DampingForce(displacement, previousDisplacement, dt, dampingCoefficient);
    }

    // Newton's Second Law of motion which connects an object's acceleration to the total force acting upon it.
    // Velocity solver is then obtained by applying a finite difference scheme.
    public static float Acceleration(float force, float mass)
    {
        // A mass of zero yields infinity, or NaN when the force is also zero. Update clamps
        // infinity to maxAcceleration, but NaN carries on into the velocity.
        return force / mass;
    }

    public static float Velocity(float previousVelocity, float acceleration, float time)
    {
        // Explicit Euler step for the velocity. It stays stable only while dt is small compared
        // with the spring's period.
        return previousVelocity + acceleration * time;
    }

    public static float Distance(float velocity, float time)
    {
        return velocity * time;
    }

    /// <summary>
    /// Single dimensional spring that's solved using the numerical integration examples shown above.
    /// </summary>
    public class DampedSpring
    {

        /// <summary>
        /// Sets a new set of physical constants for the spring.
        /// </summary>
        /// <param name="springConstant">Spring constant.</param>
        /// <param name="dampingCoefficient">Damping coefficient.</param>
        /// <param name="mass">Physical mass associated with the spring. Units doesn't matter since it'll only be used to scale both the spring and damping constants.</param>
        /// <param name="maxAcceleration">Maximum acceleration that the spring will produce.</param>
        /// <param name="maxDisplacement">Maximum displacement that the spring will produce.</param>
        public void SetConstants(float springConstant, float dampingCoefficient, float mass, float maxAcceleration, float maxDisplacement)
        {
            m_springConstant = springConstant;
            m_dampingCoefficient = dampingCoefficient;
            m_mass = mass;
            m_maxAcceleration = maxAcceleration;
            m_maxDisplacement = maxDisplacement;
        }

        /// <summary>
        /// Creates and initializes a new spring with the given physical constants.
        /// </summary>
        /// <param name="springConstant">Spring constant.</param>
        /// <param name="dampingCoefficient">Damping coefficient.</param>
        /// <param name="mass">Physical mass associated with the spring. Units doesn't matter since it'll only be used to scale both the spring and damping constants.</param>
        /// <param name="maxAcceleration">Maximum acceleration that the spring will produce.</param>
        /// <param name="maxDisplacement">Maximum displamcent that the spring will produce.</param>
        public DampedSpring(float springConstant, float dampingCoefficient, float mass, float maxAcceleration, float maxDisplacement)
        {
            // The limits are used as symmetric bounds, -max to +max, so they are expected to be
            // non-negative.
            SetConstants(springConstant, dampingCoefficient, mass, maxAcceleration, maxDisplacement);
            m_displacement = 0;
            m_velocity = 0;
            m_externalImpulse = 0;
        }

        /// <summary>
        /// Updates the spring's physical constants by integrating over the given time delta. The approach used here can best
        /// be described as "custom first order integration with empirical constraint based position and velocity clamping".
        /// </summary>
        /// <param name="dt">Time delta. This is usually your frame time or fixed interval if you're doing overstepping.</param>
        /// <returns>The new displacement of the spring after the update.</returns>
        public float Update(float dt)
        {
            // A zero or negative dt leaves the spring as it was and keeps any pending impulse for
            // a later step. Without this check a negative dt would run the integration backwards.
            if (dt > 0)
            {
                // The impulse is added to this step's force and then cleared, so an impulse counts
                // once however many times AddImpulse was called before this step. It still passes
                // through the mass division and the acceleration clamp.
                float force = m_externalImpulse + DampedOscillatoryForce(m_displacement, m_velocity, m_springConstant, m_dampingCoefficient);
                m_externalImpulse = 0;

                // Clamping the acceleration, not the force, keeps the limit the same whatever the
                // mass is. With mass 2, maxAcceleration 10 and force 50, the raw 25 is cut to 10.
                float acceleration = Mathf.Clamp(Acceleration(force, m_mass), -m_maxAcceleration, m_maxAcceleration);
                m_velocity = Velocity(m_velocity, acceleration, dt);

                // The position step uses the velocity already updated above (semi-implicit Euler).
                // With velocity 0, acceleration 10 and dt 0.1, velocity becomes 1 and displacement
                // grows by 0.1.
                m_displacement += Distance(m_velocity, dt);
                // When the displacement is capped, the velocity is zeroed so the spring does not
                // keep pressing against the limit. After that, only the restoring force moves it
                // back.
                if (Mathf.Abs(m_displacement) > m_maxDisplacement)
                {
                    m_displacement = Mathf.Sign(m_displacement) * m_maxDisplacement;
                    m_velocity = 0;
                }
            }

            return m_displacement;
        }

        /// <summary>
        /// Adds an external impulse to the spring. That impulse will be applied the next time Update() is called
        /// and it'll add to the force acting on the spring.
        /// </summary>
        public void AddImpulse(float impulse)
        {
            m_externalImpulse += impulse;
        }

        /// <summary>
        /// Retrieves the current spring displacement value. This also allows you to set the displacement even while the
        /// spring is in motion.
        /// </summary>
        public float displacement { get { return m_displacement; } set { m_displacement = value; } }

        /// <summary>
        /// Retrieves the current spring velocity.
        /// </summary>
        public float velocity { get { return m_velocity; } }

        private float m_springConstant;
        private float m_dampingCoefficient;
        private float m_mass;
        private float m_maxAcceleration;
        private float m_maxDisplacement;

        private float m_displacement;
        private float m_velocity;
        private float m_externalImpulse;
    }

    /// <summary>
    /// Container of six independently-running DampedSpring instances to model both translation and rotation offsets that result
    /// on one object (the sprung object) becoming attached to another (the anchor object) using a dampened spring. From this class
    /// you get the position and rotation offsets of your sprung object so you can apply that to your transform.
    /// </summary>
    public class DampedSprungTransform
    {
        /// <summary>
        /// Initializes a new sprung transform with the given spring parameters for translation and rotation.
        /// </summary>
        /// <param name="translationSpringConstant">Translational spring constant.</param>
        /// <param name="translationDampingCoefficient">Translational damping coefficient.</param>
        /// <param name="rotationSpringConstant">Rotational spring constant.</param>
        /// <param name="rotationDampingCoefficient">Rotational damping coefficient.</param>
        /// <param name="mass">Shared physical mass for both.</param>
        /// <param name="maxTranslationAcceleration">Maximum translational acceleration that the spring will produce.</param>
        /// <param name="maxTranslationDisplacement">Maximum translational displacement that the spring will produce.</param>
        /// <param name="maxRotationAcceleration">Maximum rotational acceleration that the spring will produce.</param>
        /// <param name="maxRotationDisplacement">Maximum rotational displacement that the spring will produce.</param>
        public DampedSprungTransform(float translationSpringConstant, 
                                     float translationDampingCoefficient, 
                                     float rotationSpringConstant, 
                                     float rotationDampingCoefficient, 
                                     float mass,
                                     float maxTranslationAcceleration,
                                     float maxTranslationDisplacement,
                                     float maxRotationAcceleration,
                                     float maxRotationDisplacement)
        {
            // One spring for each linear and angular displacement axis
            m_translationSprings = new DampedSpring[3];
            m_rotationSprings = new DampedSpring[3];
            for (int i = 0; i < 3; ++i)
            {
                m_translationSprings[i] = new DampedSpring(translationSpringConstant, translationDampingCoefficient, mass, maxTranslationAcceleration, maxTranslationDisplacement);
                // Each axis has its own spring, so impulses on one axis never affect the others.
                // Translation and rotation share the same mass.
                m_rotationSprings[i] = new DampedSpring(rotationSpringConstant, rotationDampingCoefficient, mass, maxRotationAcceleration, maxRotationDisplacement);
            }

            m_position = Vector3.zero;
            m_rotation = Quaternion.identity;
        }

        /// <summary>
        /// Updates the state of all underlying spring instances and recomputes both position and rotation displacement offsets.
        /// </summary>
        /// <param name="dt">Time delta. This is usually your frame time or fixed interval if you're doing overstepping.</param>
        public void Update(float dt)
        {
            // Update all springs
            for (int i = 0; i < 3; ++i)
            {
                m_translationSprings[i].Update(dt);
            }

            for (int i = 0; i < 3; ++i)
            {
                m_rotationSprings[i].Update(dt);
            }

            // Recalculate the position and rotation offsets
            m_position = new Vector3(m_translationSprings[0].displacement, m_translationSprings[1].displacement, m_translationSprings[2].displacement);
            // The rotation springs are read as Euler angles in degrees, so maxRotationDisplacement
            // is a limit in degrees per axis. Unity applies these angles in Z, X, Y order.
            m_rotation = Quaternion.Euler(m_rotationSprings[0].displacement, m_rotationSprings[1].displacement, m_rotationSprings[2].displacement);
        }

        /// <summary>
        /// Adds a positional impulse to the spring. The impulse will only be applied in the next call to Update() and
        /// it will add directly to the translational force of the spring.
        /// </summary>
        /// <param name="delta">New impulse to add.</param>
        public void DisturbTranslational(Vector3 delta)
        {
            m_translationSprings[0].AddImpulse(delta.x);
            m_translationSprings[1].AddImpulse(delta.y);
            m_translationSprings[2].AddImpulse(delta.z);
        }
        
        /// <summary>
        /// Adds a rotational impulse to the spring. The impulse will only be applied in the next call to Update() and
        /// it will add directly to the rotational force of the spring.
        /// </summary>
        /// <param name="delta">New impulse to add.</param>
        public void DisturbRotational(Vector3 delta)
        {
            m_rotationSprings[0].AddImpulse(delta.x);
            m_rotationSprings[1].AddImpulse(delta.y);
            m_rotationSprings[2].AddImpulse(delta.z);
        }

        /// <summary>
        /// Positional offset of the sprung object from the anchor object.
        /// </summary>
        public Vector3 position { get { return m_position; } }

        /// <summary>
        /// Rotational offset of the sprung object from the anchor object.
        /// </summary>
        public Quaternion rotation { get { return m_rotation; } }

        private DampedSpring[] m_translationSprings;
        private DampedSpring[] m_rotationSprings;
        private Vector3 m_position;
        private Quaternion m_rotation;
    }
}
