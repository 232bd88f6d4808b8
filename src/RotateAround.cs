using UnityEngine;

public class RotateAround : MonoBehaviour
{
    public Transform Target;
    protected Vector3 m_TargetPosition;
    public float Speed = 1;

    private void Start()
    {
        // The pivot is captured once, so later Target movement won't shift the orbit.
        m_TargetPosition = Target.position;
    }

    private void Update()
    {
        transform.RotateAround(m_TargetPosition, Vector3.up, Time.deltaTime * Speed);
    }
}
