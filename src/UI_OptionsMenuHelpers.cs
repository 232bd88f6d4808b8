/*
 * Applies option toggles from the options menu. Each public handler first writes the new value to
 * the player's profile under the given key, then pushes it to the live system it affects: the
 * crouch toggle, vibration, or audio volume. Audio handlers go through SetVolume, which maps
 * on/off to full or zero volume on the shared AudioManager and mirrors the resulting volume into
 * fixed profile keys.
 */
using UnityEngine;

public class UI_OptionsMenuHelpers : MonoBehaviour 
{
    /// <summary>
    /// Writes nothing when the player, its stats or its profile is null, so callers can pass an
    /// unresolved player without checking it first. The value is boxed as object, so bools and ints
    /// share this path.
    /// </summary>
    public static void UpdateProfileValue(UserManager.Player player, string profileKey, object newStatus)
    {
        if(player != null && player.PlayerStats != null)
        {
            PlayerProfile playerProfile = player.PlayerStats.Profile;
            if(playerProfile != null)
            {
                playerProfile.GameOptions.SetProfileValue(profileKey, newStatus, false);
            }
        }
    }

    private static void SetVolume( UserManager.Player player, AudioManager.Category audioCategory, bool status )
    {

        if(player != null && player.PlayerStats != null)
        {
            // On maps to 1.0 and off to 0.0; no value in between is ever set here.
            float value = 0;

            if(status)
                value = 1.0f;

            AudioManager audioManager = (AudioManager)PersistentScripts.AudioManager;
            audioManager.SetUserVolume( audioCategory, value );


            // SFX writes the SFX volume into both the SFX and VO keys and Music writes one key.
            // Any other category, VO included, leaves this null, so no profile key is written for
            // it.
            string[] profileValues = null;

            switch(audioCategory)
            {
                case AudioManager.Category.SFX:  profileValues = new string[2]{ "Audio/SFXVolume", "Audio/VOVolume"}; break;
                case AudioManager.Category.Music: profileValues = new string[1]{ "Audio/MusicVolume"}; break;

            }

            if(profileValues != null && profileValues.Length > 0 && player.PlayerStats != null)
            {
                PlayerProfile playerProfile = player.PlayerStats.Profile;
                if(playerProfile != null)
                {
                    for(int i = 0; i < profileValues.Length; ++i)
                    {
                        // The stored value is read back from the AudioManager rather than taken
                        // from the local value.
                        playerProfile.GameOptions.SetProfileValue( profileValues[i], audioManager.GetUserVolume(audioCategory), false);
                    }
                }
            }
        }
    }



    /// <summary>
    /// CROUCH TOGGLE METHOD CONTROL
    /// </summary>
    public static void CrouchOptionToggled( UserManager.Player player, string profileKey, bool newStatus)
    {
        UpdateProfileValue( player, profileKey, newStatus);

        if(player != null) 
        {
            player.PlayerControl.ToggleCrouchEnabled = newStatus;
        }
    }

    // sfx
    public static void SFXOptionToggled( UserManager.Player player, string profileKey, bool newStatus)
    {
        // Of the two SetVolume calls, the SFX call also stores the VO profile key, while the VO
        // call only changes the live VO volume.
        UpdateProfileValue( player, profileKey, newStatus);
        SetVolume( player, AudioManager.Category.SFX, newStatus );
        SetVolume( player, AudioManager.Category.VO, newStatus );
    }

    // music
    public static void MusicOptionToggled( UserManager.Player player, string profileKey, bool newStatus)
    {
        UpdateProfileValue( player, profileKey, newStatus);
        SetVolume( player, AudioManager.Category.Music, newStatus );
    }

    /// <summary>
    /// Vibrate.
    /// </summary>
    /// <param name="player">Player.</param>
    /// <param name="profileKey">Profile key.</param>
    /// <param name="newStatus">If set to <c>true</c> new status.</param>
    public static void VibrateOptionToggled (UserManager.Player player, string profileKey, bool newStatus) {
        UpdateProfileValue (player, profileKey, newStatus);

        if (player != null) {
            player.PlayerControls.m_vibrationEnabled = newStatus;
        }
    }

}
