/*
 * Static UI helpers: a counted flag for an exclusive overlay that hides other on-screen UI, a
 * minutes:seconds formatter, a leaderboard access check and an alpha pulse for fading.
 */
using System;
using UnityEngine;

/// <summary>
/// Helper class. Returns commonly needed info.
/// </summary>
internal static class UI_Helpers
{
	public delegate void CanViewLeaderboardsCB( CanViewLeaderboardsResult canViewResult );
	
	public enum CanViewLeaderboardsResult
	{
		Disconnected,
		NPUnavailable,
		NotSignedIntoPSN,
		NotPlusMember,
		CanView,
		Unknown,
	}
	
	static int m_exclusiveOverlayEnabledCount = 0;
	/// <summary>
	/// Each true adds one and each false removes one; a count that would go below zero is logged
	/// and not stored. Only a change between zero and nonzero toggles the indicators and pause
	/// menu, using the old state: going from 0 to 1 disables them and going from 1 to 0 enables
	/// them, so nested overlays act only at the outer edges.
	/// </summary>
	public static bool ExclusiveOverlayEnabled
	{
		get
		{
			return m_exclusiveOverlayEnabledCount != 0;
		}
		
		set
		{
			int newCount = value ? ( m_exclusiveOverlayEnabledCount + 1 ) : ( m_exclusiveOverlayEnabledCount - 1 );
			if( newCount < 0 )
			{
				Debug.LogError( "Mismatched calls to UI_Helpers.ExclusiveOverlayEnabled" );
			}
			else
			{
				bool wasEnabled = ExclusiveOverlayEnabled;
				if( ( newCount == 0 && wasEnabled ) || ( newCount != 0 && !wasEnabled ) )
				{
					OffScreenIndicator.ScreenIndicatorDrawEnabled = wasEnabled;
					UI_Decorator.ShowOnScreenIndicator( wasEnabled );
					UI_PauseMenuController.PauseMenuEnabled = wasEnabled; 
				}
				
				m_exclusiveOverlayEnabledCount = newCount;
			}
		}
	}
	
	/// <summary>
	/// For 125.7 seconds, minutes is 2 and seconds is 5, giving "2:05".
	/// </summary>
	public static string TimerFormatString(float timeInSeconds)
	{
		int minutes = Mathf.FloorToInt(timeInSeconds/60.0f);
		int seconds = Mathf.FloorToInt(timeInSeconds-60*minutes);
		return String.Format("{0:0}:{1:00}",minutes,seconds);
	}
	
	/// <summary>
	/// Calls the callback immediately with CanView for any player.
	/// </summary>
	public static void CanViewLeaderboards( UserManager.Player player, CanViewLeaderboardsCB canViewLeaderboardsCB )
	{	
		canViewLeaderboardsCB( CanViewLeaderboardsResult.CanView );
	}

	/// <summary>
	/// Moves alpha by direction times rate times frame time and bounces at 0 and 1: rate 2,
	/// direction 1, 0.1 seconds and alpha 0.9 give 1.1, clamped to 1 with the direction flipped.
	/// With forceFadeOut, a rising direction is flipped each call, so alpha falls and then stays at
	/// 0. Returns white with that alpha.
	/// </summary>
	public static Color UpdatePulseAlpha( bool forceFadeOut, float pulseRate, ref float pulseDir, ref float pulseAlpha )
	{
		if ( forceFadeOut && pulseDir > 0.0f )
		{
			pulseDir = -pulseDir;
		}

		pulseAlpha += pulseDir * pulseRate * Time.deltaTime;
		
		if( pulseAlpha > 1.0f )
		{
			pulseAlpha = 1.0f;
			pulseDir = -pulseDir;
		}
		else if( pulseAlpha < 0.0f )
		{
			pulseAlpha = 0.0f;
			pulseDir = -pulseDir;
		}
		
		return new Color( 1.0f, 1.0f, 1.0f, pulseAlpha );
	}
}
