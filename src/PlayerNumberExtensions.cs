using UnityEngine;

/// <summary>
/// Helpers for player slot numbers.
/// </summary>
public static class PlayerNumberExtensions {

	// True unless the number is the invalid marker
	public static bool IsValid(this UserManager.PlayerNumber playerNumber) {
		// Only the Invalid value fails. Every other enum value counts as valid.
		return playerNumber != UserManager.PlayerNumber.Invalid;
	}
}
