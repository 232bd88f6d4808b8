/*
 * Links a keypad to one door. Init stores the door, and activation plays a sound, unlocks that
 * door and tells the door to deactivate all its keypads.
 */
using UnityEngine;

/// @ingroup Managers
public class DoorKeypad : MonoBehaviour
{
	Door m_connectedDoor;
    // Toggles over draw outline shader. Only in editor. Not used in build.
	public bool m_enableOverDrawOutline = false;
	private AudioManager m_audioManager;
    public GameObject m_Trigger;

	void Start ()
	{
        m_audioManager = (AudioManager)PersistentScripts.AudioManager;
	}

	public void Init(Door door)
	{
		m_connectedDoor = door;
	}

	public void KeypadActivated()
	{
		// The audio manager is fetched here as well, in case activation comes before Start has
		// run.
		if (m_audioManager == null)
		{
			m_audioManager = (AudioManager)PersistentScripts.AudioManager;
		}
		m_audioManager.Play("Act_SecurityPanel", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(gameObject, -1, 2, false, gameObject.transform.position));
		// Init must have been called first, because the door reference is only set there.
		m_connectedDoor.DoorUnlockedFromKeypad();
		m_connectedDoor.DeactivateAllKeypads();

	}

    public void DeactivateKeypad()
    {
        m_Trigger.SetActive(false);
    }
}
