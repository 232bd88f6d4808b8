/*
 * Sets the SFX game phase volume to 0 while this component is enabled and back to 1 when it is
 * disabled. The AudioManager is looked up once, on the first enable.
 */
using UnityEngine;

public class MuteSFX : MonoBehaviour {
	private AudioManager audioManager;
	
	void OnEnable () {
	
		if (audioManager == null) {
			audioManager = (AudioManager)PersistentScripts.AudioManager;
		}
		if (audioManager != null) {
			audioManager.SetGamePhaseVolume(AudioManager.Category.SFX, 0f);
		}

	}
	
	void OnDisable() {
		if (audioManager != null) {
			audioManager.SetGamePhaseVolume(AudioManager.Category.SFX, 1f);
		}
	}
}
