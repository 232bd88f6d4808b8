/*
 * Waits frame by frame until AspectRatioHelpers reports that InitAspectRatio has run, then
 * configures a UI AspectRatioFitter and CanvasScaler once to match the boxing type. Letterbox lets
 * width drive height and matches scaling to width. Pillarbox lets height drive width and matches
 * scaling to height. No boxing disables the fitter.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AspectRatioUIController : MonoBehaviour {
	

	public AspectRatioFitter m_AspectRatioFitter;
	
	public CanvasScaler m_CanvasScaler;

	// Use this for initialization
	void Start () {
		StartCoroutine(WaitingForInitilization());
	}
	
	
	void SetUIAspectRatio()
	{
		switch(AspectRatioHelpers.GetBoxingType)
		{
			
			case AspectRatioHelpers.BoxingType.None:
			{
				m_AspectRatioFitter.enabled = false;
				m_CanvasScaler.matchWidthOrHeight = 0f;

			} break;
			
			case AspectRatioHelpers.BoxingType.Letterbox:
			{
				m_AspectRatioFitter.enabled = true;
				m_AspectRatioFitter.aspectRatio = AspectRatioHelpers.GetCurrentAspectRatioTarget();
				m_AspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.WidthControlsHeight;
				m_CanvasScaler.matchWidthOrHeight = 0f;

			} break;
			
			case AspectRatioHelpers.BoxingType.Pillarbox:
			{
				m_AspectRatioFitter.enabled = true;
				m_AspectRatioFitter.aspectRatio = AspectRatioHelpers.GetCurrentAspectRatioTarget();
				m_AspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;
				m_CanvasScaler.matchWidthOrHeight = 1f;
			} break;
		}
		
		
	}
	
	IEnumerator WaitingForInitilization()
	{
		// This runs once, so a change in boxing after initialization is not applied to the UI.
		while(!AspectRatioHelpers.m_AspectRatioInitilizedData)
		{
			yield return null;	
		}
		
		SetUIAspectRatio();
	}
}
