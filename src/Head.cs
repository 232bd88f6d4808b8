/*
 * Caches a head transform's position and rotation and builds an eye rotation from them. The eye
 * faces the head's horizontal look direction, pitched down by kEyeLookDownAngleDegrees plus the
 * slope of the ground given by a normal. Only UpdateHead_MAIN touches the transform, so
 * UpdateHead_THREAD works purely from the cached values.
 */
using UnityEngine;

public class Head : ScriptableObject
{
    public const float kEyeLookDownAngleDegrees = 30.0f;

    private Transform m_headTransform;

    private Vector3 m_headPosition;
    private Quaternion m_headRotation;
    private Quaternion m_eyeRotation;
    
    public void Init(Transform headTransform, Vector3 groundNormal)
    {
        m_headTransform = headTransform;

        // The cache must be filled first, because SetEyeRotation reads the head rotation from it.
        UpdateHead_MAIN();
        SetEyeRotation(groundNormal);
    }

    // Call from the main thread
    public void UpdateHead_MAIN()
    {
        if (m_headTransform != null)
        {
            m_headPosition = m_headTransform.position;
            m_headRotation = m_headTransform.rotation;
        }
    }

    // Calll from any thread
    public void UpdateHead_THREAD(Vector3 groundNormal)
    {
        SetEyeRotation(groundNormal);
    }

    public Vector3 GetHeadPosition()
    {
        return m_headPosition;
    }

    public Quaternion GetHeadRotation()
    {
        return m_headRotation;
    }
    
    public Vector3 GetEyePosition()
    {
        // The eye sits at the head position; only its rotation differs.
        return m_headPosition;
    }

    public Quaternion GetEyeRotation()
    {
        return m_eyeRotation;
    }

    private void SetEyeRotation(Vector3 groundNormal)
    {
        Vector3 xAxis = GetHeadRotation() * Vector3.right;
        // Flattening fails when an axis has no horizontal part, and in that case the world axis is
        // used instead.
        xAxis = CameraHelpers.FlattenNormaliseVectorInY(ref xAxis) ? xAxis : Vector3.right;

        Vector3 eyeLookDirection = GetHeadRotation() * Vector3.forward;
        eyeLookDirection = CameraHelpers.FlattenNormaliseVectorInY(ref eyeLookDirection) ? eyeLookDirection : Vector3.forward;

        Vector3 groundNormalXAxis = (groundNormal - Vector3.Dot(groundNormal, xAxis) * xAxis).normalized;
        // The ground normal is projected into the plane across xAxis to get its pitch. The sign is
        // positive when the normal leans toward the look direction, meaning the ground falls away
        // ahead. Example: flat ground gives 30 degrees, a 10 degree downhill ahead gives 40, and a
        // 10 degree uphill gives 20.
        float angleDegrees = kEyeLookDownAngleDegrees + Vector3.Angle(Vector3.up, groundNormalXAxis) * Mathf.Sign(Vector3.Dot(eyeLookDirection, groundNormalXAxis));

        Quaternion targetRotation = Quaternion.LookRotation(eyeLookDirection, Vector3.up);
        m_eyeRotation = targetRotation * Quaternion.AngleAxis(angleDegrees, Vector3.right);
    }
}
