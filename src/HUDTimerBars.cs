/*
 * Shows and hides a fixed set of timer bars, each made of a full image, an empty image and a
 * label, addressed by index into the serialized array.
 */
using System;
using UnityEngine;

public class HUDTimerBars : MonoBehaviour
{
	[Serializable]
	public class TimerBar
	{
		public UnityEngine.UI.Image		m_fullTimerBar;
		public UnityEngine.UI.Image		m_emptyTimerBar;
		public UnityEngine.UI.Text		m_timerText;
	}
	public TimerBar[]	m_timerBars;

	public int NumTimers { get { return m_timerBars.Length; } }

	public void Show( int timerIndex, float currentAmount, float maxAmount, string text)
	{
		if ( timerIndex >= m_timerBars.Length )
		{
			Debug.Log( "Too many timers, can't show them all.", this );
			return;
		}

		m_timerBars[timerIndex].m_fullTimerBar.enabled = true;
		m_timerBars[timerIndex].m_emptyTimerBar.enabled = true;
		m_timerBars[timerIndex].m_timerText.enabled = true;

		// For example, text "Time " with currentAmount 12.34 and maxAmount 20 gives the label
		// "Time 12.3" ("f1" keeps one decimal) and a fill of 0.617. The fill is meant to lie
		// between 0 and 1.
		m_timerBars[timerIndex].m_timerText.text = text + currentAmount.ToString( "f1" );
		m_timerBars[timerIndex].m_fullTimerBar.fillAmount = currentAmount / maxAmount;
	}

	public void Hide( int timerIndex )
	{
		if ( timerIndex >= m_timerBars.Length )
		{
			Debug.Log( "Asked to hide timer we don't have.", this );
			return;
		}

		m_timerBars[timerIndex].m_fullTimerBar.enabled = false;
		m_timerBars[timerIndex].m_emptyTimerBar.enabled = false;
		m_timerBars[timerIndex].m_timerText.enabled = false;
	}
}
