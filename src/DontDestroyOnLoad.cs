using UnityEngine;

public class DontDestroyOnLoad : MonoBehaviour {

	// Use this for initialization
	void Awake () {
		// Keeps this whole GameObject, children included, alive across scene loads.
		DontDestroyOnLoad(gameObject);
	}
}
