using UnityEngine;

/// <summary>
/// Whether the safehouse tutorial is running; a tutorial trigger turns it on and off, and the
/// safehouse logic holds back its own prompts meanwhile.
/// </summary>
public class TutorialController : MonoBehaviour
{
	public bool TutorialActive { get; set; }
}
