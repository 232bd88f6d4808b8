using UnityEngine;

public class SlowRotate : MonoBehaviour {

	public float rotateSpeed = 0f;
	
	// Update is called once per frame
	void Update () 
	{

		// rotateSpeed is degrees per second about Z; zero leaves it still.
		transform.Rotate (0f,0f, Time.deltaTime * rotateSpeed);
	}
}
