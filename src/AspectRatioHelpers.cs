/*
 * Decides whether the screen's width-to-height ratio differs from one of three fixed target
 * ratios, draws black bars with immediate-mode GUI when it does, and exposes normalized sizes and
 * offsets for the unboxed area. InitAspectRatio must run first. It stores the target and current
 * ratios in static fields, switches boxing on when they differ, and sets the flag that other
 * components poll. GetBoxingType picks the bar direction from those two ratios. BoxHeight and
 * BoxWidth turn GetHeight and GetWidth into pixel sizes, which DrawBoxing reads on every OnGUI
 * call.
 */
using UnityEngine;

public class AspectRatioHelpers : MonoBehaviour {
	
	
	public enum BoxingType
	{
		None = 0,
		Letterbox,
		Pillarbox,
	}
	
	public enum SupportedAspectRatioTypes
	{
		Type1 = 0,
		Type2, 
		Type3 
	}
	
	const float Type1 = 1.777778f; // 16:9
	const float Type2 = 1.6f; // 16:10
	const float Type3 = 1.333333f; // 4:3
	
	public static bool m_AspectRatioInitilizedData
	{
		get;
		private set;
	}
	
	static float m_TargetAspectRatio;
	static float m_CurrentAspectRatio;
	static bool m_LetterBoxingActive;
	static Texture2D m_BlackTexture;
	static GUIStyle m_BlackTextureStyle;
	
	public static void InitAspectRatio(SupportedAspectRatioTypes aspectRatioType)
	{
		m_TargetAspectRatio = GetTargetAspectRatioValue (aspectRatioType);
        m_CurrentAspectRatio = (float)Screen.width / (float)Screen.height;
		
		// Boxing is only ever switched on here; a later call whose ratios match leaves it on.
		if(!m_LetterBoxingActive)
		{
			// Account floating poing Issues 
			if((int)(m_CurrentAspectRatio * 100f)/100f != (int)(m_TargetAspectRatio * 100f) / 100f)
			{
				// Both ratios are truncated to two decimals before comparing. For 1920x1080,
				// 1.7777 becomes 1.77 and Type1 also becomes 1.77, so there is no boxing. For
				// 1920x1200, 1.60 differs from 1.77, so boxing turns on.
				m_LetterBoxingActive = true;	
			}
		}
		
		if(!m_AspectRatioInitilizedData)
		{
			m_AspectRatioInitilizedData = true;
		}
		
	}
	
	/// <summary>
	/// Must be called from OnGUI; the 1x1 texture and style are created once and reused.
	/// </summary>
	public static void DrawBoxing()
	{
		if(m_LetterBoxingActive)
	    {
	        GUI.color = Color.black;
	        // The texture and style are rebuilt whenever either reference reads as null.
	        if(m_BlackTexture == null || m_BlackTextureStyle == null)
	        {
	            m_BlackTexture = new Texture2D( 1, 1 );
	            m_BlackTextureStyle = new GUIStyle();
	          
	            m_BlackTexture.SetPixel(0, 0, Color.black );
	            m_BlackTexture.Apply();
	           
	            m_BlackTextureStyle.normal.background = m_BlackTexture; 
	        }
	        GUIStyle blackTextureStyle = m_BlackTextureStyle;
	      
			BoxingType type = GetBoxingType;
			if(type == BoxingType.Letterbox)
			{	
				// Top Portion
		        GUI.Box(new Rect(0f, 0f, Screen.width, BoxHeight), GUIContent.none, blackTextureStyle ); 
		        //Bottom Portion
		        GUI.Box(new Rect(0f, Screen.height - BoxHeight, Screen.width, BoxHeight), GUIContent.none, blackTextureStyle ); 
			}
			
			else if(type == BoxingType.Pillarbox)
			{	
				// Left Portion
		        GUI.Box(new Rect(0f, 0f, BoxWidth, Screen.height), GUIContent.none, blackTextureStyle ); 
		        //Right Portion
		        GUI.Box(new Rect(Screen.width - BoxWidth, 0f, BoxWidth, Screen.height ), GUIContent.none, blackTextureStyle ); 
			}
    	}
	}
	
	
	
	/// <summary>
	/// Only Type1 and Type2 are compared, so Type3 is never returned, and a tie goes to Type1. For
	/// 1024x768 (1.333) the offsets are about 0.444 and 0.267, so the result is Type2.
	/// </summary>
	public static SupportedAspectRatioTypes FindClosesAspectRatio()
	{
		SupportedAspectRatioTypes aspectRatio = SupportedAspectRatioTypes.Type1;
		
		float deviceAspectRatio = (float)Screen.width/(float)Screen.height;
		
		float type1Offset = Mathf.Abs(Type1 - deviceAspectRatio);
		float type2Offset = Mathf.Abs(Type2 - deviceAspectRatio);
		
		
		aspectRatio = type1Offset <= type2Offset ? SupportedAspectRatioTypes.Type1 : SupportedAspectRatioTypes.Type2;
		
		return aspectRatio;
	}
		
	
	public static BoxingType GetBoxingType
	{
		get
		{
			if(m_LetterBoxingActive)
			{
				// A screen wider than the target gets side bars. Anything else gets top and bottom
				// bars, including equal ratios while the latched flag is on.
				if(m_CurrentAspectRatio > m_TargetAspectRatio)
				{
					return BoxingType.Pillarbox;	
				}
				else
				{
					return BoxingType.Letterbox;
				}
			}
			else
			{
				return BoxingType.None;
			}
		}
	}
 
	public static float GetTargetAspectRatioValue(SupportedAspectRatioTypes type)
	{
		switch(type)
		{
			
			case SupportedAspectRatioTypes.Type1:
				return Type1;
			
			
			case SupportedAspectRatioTypes.Type2:
				return Type2;
			
			
			case SupportedAspectRatioTypes.Type3:
				return Type3;
			
			
			default:
				// An out-of-range enum value yields 0.
				return 0f;
		}
	}
	
	public static float GetCurrentAspectRatioTarget() {
		return m_TargetAspectRatio;
	}
		
	
	public static float GetWidth
	{
		get
		{
			// The result reduces to target divided by current. For target 1.7778 on a 2160x1080
			// screen (2.0) it is 0.8889, and GetXPosition gives 0.0556.
			float length = 1f - ((float) (m_TargetAspectRatio) / (float)m_CurrentAspectRatio);
			float width = 1f - length;
			
			return (width);
		}
	}
	
	public static float GetHeight
	{
		get
		{
			// The result reduces to current divided by target. For a 1.6 screen and target 1.7778
			// it is 0.9, and GetYPosition gives 0.05. It exceeds 1 on wider screens, but
			// DrawBoxing reads it only for letterbox.
			float length = 1f - ((float) (m_CurrentAspectRatio) / (float)m_TargetAspectRatio);
			float height = 1f - length;
			
			return (height);
		}
	}

	public static float GetXPosition
	{
		get
		{
			float length = 1f - ((float) (m_TargetAspectRatio) / (float)m_CurrentAspectRatio);
			float xpos = length / 2f;
			
			return (xpos);
		}
	}

	public static float GetYPosition
	{
		get
		{	
			float length = 1f - ((float) (m_CurrentAspectRatio) / (float)m_TargetAspectRatio);
			float ypos =  length / 2f;
			
			return (ypos);
		}
	}
	
	public static int BoxHeight
	{
		get
		{
			// At 1920x1200 with GetHeight 0.9, this gives (1200 - 1080) / 2, so each bar is 60
			// pixels.
			int length = Screen.height - (int)(Screen.height * GetHeight);
			int height = length/2;
			
			return (height);
		}
	}

	public static int BoxWidth
	{
		get
		{
			// At 2160x1080 with GetWidth 0.8889, this gives (2160 - 1920) / 2, so each bar is 120
			// pixels.
			int length = Screen.width - (int)(Screen.width * GetWidth);
			int width = length/2;
			return (width);
		}
	}
	
}
