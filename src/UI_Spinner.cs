/*
 * Spins its object about Z by m_rotateSpeed times scaled frame time, resetting rotation when
 * enabled.
 */
using UnityEngine;

public class UI_Spinner : MonoBehaviour
{
	public float m_rotateSpeed;

	private void OnEnable()
	{
		base.transform.rotation = Quaternion.identity;
	}

	private void Update()
	{
		float deltaTime = Time.deltaTime;
		base.transform.Rotate(0f, 0f, (0f - this.m_rotateSpeed) * deltaTime);
	}
}
