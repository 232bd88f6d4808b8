/*
 * Places one player's HUD marker for the current objective or, when the marker data holds no
 * objective, for the nearest exit. SetObjectiveMarker copies the caller's data into m_markerData,
 * picks the target location and colours, and hands off to SetObjectiveDisplay. That method chooses
 * a floor-relative sprite, distance text, screen position and fade. A target on the player's floor
 * that is very close makes the marker snap to the target's screen point and sets
 * m_indicatorOnScreen. DoSomeGUI, registered with OnGUIOverlord while the component is enabled,
 * draws OffScreenIndicator icons only in that snapped state. Otherwise the marker sits at a point
 * a fixed distance from the player toward the target, averaged over the last five updates.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_ObjectiveHUDMarker : MonoBehaviour, IOnGUIUnderling
{
	/// <summary>
	/// Holds one sprite per case: the snapped icon when the target is close, or a lower, same or
	/// higher floor icon chosen by comparing GameObject layers.
	/// </summary>
	[System.Serializable]
	public class ObjectiveSpriteSet
	{
		public Sprite m_snappedIcon;
		public Sprite m_iconSameFloor;
		public Sprite m_iconHigherFloor;
		public Sprite m_iconLowerFloor;
		public Color m_textColour;
	}

	public ObjectiveSpriteSet m_primaryObjectiveSpriteSet;
	public ObjectiveSpriteSet m_secondaryObjectiveSpriteSet;
	public ObjectiveSpriteSet m_exitSpriteSet;
	/// <summary>
	/// Loaded from Resources in Awake; each stays null if its sprite is not found.
	/// </summary>
	private Texture m_objectiveOnScreenIndicatorTexture = null;
	private Texture m_exitOnScreenIndicatorTexture = null;
	public RectTransform m_markerTransform;
	public Image m_boxImage;
	public Text m_textInBox;
	public Text m_textAboveBox;
	public Text m_textBelowBox;
	public Image m_objectiveImageIcon;
	private UserManager m_userManager;
	private WaypointManager m_waypointManager;
	private PlayerScoreTracking m_playerScoreTracking;
	private HUDGlobal m_hudGlobal;
	/// <summary>
	/// Passed as the size argument to every OffScreenIndicator draw below.
	/// </summary>
	private int m_onScreenIndicatorOverrideSize = OffScreenIndicator.m_onScreenSize;

	private const float m_maxScale = 1.0f;
	/// <summary>
	/// Uniform scale applied to the marker whenever it is not snapped; a snapped marker uses 1.
	/// </summary>
	private const float m_minScale = 0.6f;
	private const float m_maxScaleDist = 5.0f;
	private const float m_minScaleDist = 25.0f;
	/// <summary>
	/// World distance from the player toward the target where the unsnapped marker is placed, plus
	/// 1.5 per radius offset unit. For example, a radius offset of 2 gives 4.5 + 3 = 7.5.
	/// </summary>
	private const float m_offsetToObjectiveMarker = 4.5f;
	/// <summary>
	/// Length of the position ring buffer, and also the count of missing-location updates tolerated
	/// before an error is logged.
	/// </summary>
	private const int m_numOfPositionsToAverageOver = 5;
	/// <summary>
	/// Reference canvas size used to turn camera pixels into anchoredPosition. For example, x = 640
	/// on a 1280-pixel-wide camera maps to 960.
	/// </summary>
	public float m_canvasWidth = 1920;
	public float m_canvasHeight = 1080;
	/// <summary>
	/// Counts consecutive updates where the objective had no location. It is reset to 0 when a
	/// location is found, and errors are logged once it reaches 5.
	/// </summary>
	private int m_noObjectiveFrameCount = 0;

	/// <summary>
	/// These defaults apply when level data holds no value; a field is set only when its key is
	/// present.
	/// </summary>
	private float m_escapeDistanceObjectiveShow = 20.0f;
	private float m_MVTDistanceObjectiveShow = 20.0f;
	private float m_HVTDistanceObjectiveShow = 20.0f;
	/// <summary>
	/// Rewritten by each SetObjectiveDisplay. It gates all drawing in DoSomeGUI and forces the
	/// marker's own alpha to 0.
	/// </summary>
	private bool m_indicatorOnScreen = false;
	/// <summary>
	/// Replaced only when new marker data carries a custom icon, so the last custom icon stays in
	/// use otherwise.
	/// </summary>
	private Sprite m_objectiveMarkerSprite = null;
	private int m_radiusOffset = 0;
	private int m_positionIndex = 0;
	/// <summary>
	/// Ring buffer of recent unsnapped screen points; m_positionIndex is the next slot to
	/// overwrite.
	/// </summary>
	private Vector3[] m_previousPositions = new Vector3[m_numOfPositionsToAverageOver];
	/// <summary>
	/// When set, the next unsnapped update fills the whole buffer with the current point, so the
	/// average does not drift from old positions.
	/// </summary>
	private bool m_resetPastPos = false;

	/// <summary>
	/// Marker data compared by value: == checks every field, Equals defers to ==, and GetHashCode
	/// XORs the same fields, so equal instances hash alike.
	/// </summary>
	public class ObjectiveMarkerData
	{
		public bool m_valid;
		public Objective m_objective;
		public int m_objectiveID;
		public PlayerScoreTracking.ObjectiveType m_objectiveType;
		public UserManager.Player m_player;
		public bool m_playerSelectedObjective;
		public Sprite m_customObjectiveIcon;
		public int m_radiusOffset;
		public GameObject m_closesObjectiveLocation;

		public void Set(Objective objective, int objectiveID, PlayerScoreTracking.ObjectiveType objectiveType, UserManager.Player player, bool playerSelectedObjective, Sprite customObjectiveIcon, int radiusOffset, GameObject closesObjectiveLocation)
		{
			m_valid = true;
			m_objective = objective;
			m_objectiveID = objectiveID;
			m_objectiveType = objectiveType;
			m_player = player;
			m_playerSelectedObjective = playerSelectedObjective;
			m_customObjectiveIcon = customObjectiveIcon;
			m_radiusOffset = radiusOffset;
			m_closesObjectiveLocation = closesObjectiveLocation;
		}

		/// <summary>
		/// Only the flag is cleared; the other fields keep their last values.
		/// </summary>
		public void SetInvalid()
		{
			m_valid = false;
		}

		/// <summary>
		/// Copies field values, so m_markerData never becomes the caller's instance and the caller
		/// can reuse or change its own object.
		/// </summary>
		public void CopyFrom(ObjectiveMarkerData rhs)
		{
			m_valid = rhs.m_valid;
			m_objective = rhs.m_objective;
			m_objectiveID = rhs.m_objectiveID;
			m_objectiveType = rhs.m_objectiveType;
			m_player = rhs.m_player;
			m_playerSelectedObjective = rhs.m_playerSelectedObjective;
			m_customObjectiveIcon = rhs.m_customObjectiveIcon;
			m_radiusOffset = rhs.m_radiusOffset;
			m_closesObjectiveLocation = rhs.m_closesObjectiveLocation;
		}

		public override bool Equals(System.Object o)
		{
			// The static type of the left side is ObjectiveMarkerData, so this uses the overloaded
			// == below. A different type becomes null and compares false.
			return o as ObjectiveMarkerData == this;
		}
		
		public override int GetHashCode()
		{
			return m_valid.GetHashCode() ^
				((m_objective != null) ? m_objective.GetHashCode() : 0) ^
				m_objectiveID.GetHashCode() ^
				m_objectiveType.GetHashCode() ^
				((m_player != null) ? m_player.GetHashCode() : 0) ^
				m_playerSelectedObjective.GetHashCode() ^
				((m_customObjectiveIcon != null) ? m_customObjectiveIcon.GetHashCode() : 0) ^
				m_radiusOffset.GetHashCode() ^
				((m_closesObjectiveLocation != null) ? m_closesObjectiveLocation.GetHashCode() : 0);
		}

		public static bool operator ==(ObjectiveMarkerData a, ObjectiveMarkerData b)
		{
			// Covers both arguments being null and both being the same instance.
			if (object.ReferenceEquals (a, b))
			{ return true; }

			// The casts to object stop this null test from recursing into this operator.
			if (((object) a == null) ||
			    ((object) b == null) )
			{ return false; }

			return	(a.m_valid == b.m_valid) &&
				(a.m_objective == b.m_objective) &&
				(a.m_objectiveID == b.m_objectiveID) &&
				(a.m_objectiveType == b.m_objectiveType) &&
				(a.m_player == b.m_player) &&
				(a.m_playerSelectedObjective == b.m_playerSelectedObjective) &&
				(a.m_customObjectiveIcon == b.m_customObjectiveIcon) &&
				(a.m_radiusOffset == b.m_radiusOffset) &&
				(a.m_closesObjectiveLocation == b.m_closesObjectiveLocation);
		}

		public static bool operator !=(ObjectiveMarkerData a, ObjectiveMarkerData b)
		{
			return !(a == b);
		}
	}
	/// <summary>
	/// Owned by this marker and overwritten in place by each SetObjectiveMarker.
	/// </summary>
	private ObjectiveMarkerData m_markerData = new ObjectiveMarkerData();

	/// <summary>
	/// Caches the managers, loads the indicator textures and applies any level-data overrides for
	/// the show distances.
	/// </summary>
	private void Awake()
	{
		m_userManager = UserManager.Instance;
		m_waypointManager = (WaypointManager)GameLogic.WaypointManager;
		m_playerScoreTracking = (PlayerScoreTracking)PersistentScripts.PlayerScoreTracking;
		m_hudGlobal = m_userManager.HUDGlobal;

		Sprite objectiveOnScreenIndicatorSprite = Resources.Load<Sprite>("OffscreenIndicator/Icon_MVT");
		if (objectiveOnScreenIndicatorSprite != null)
		{
			m_objectiveOnScreenIndicatorTexture = objectiveOnScreenIndicatorSprite.texture;
		}

		Sprite exitOnScreenIndicatorSprite = Resources.Load<Sprite>("OffscreenIndicator/Icon_Exit");
		if (exitOnScreenIndicatorSprite != null)
		{
			m_exitOnScreenIndicatorTexture = exitOnScreenIndicatorSprite.texture;
		}

		LevelData levelData = (LevelData)PersistentScripts.LevelData;
		float distance;
		if (levelData.TryGetValue<float>("ObjectiveHUDMarkersDistances/EscapeDistance", out distance)) m_escapeDistanceObjectiveShow = distance;
		if (levelData.TryGetValue<float>("ObjectiveHUDMarkersDistances/MVTDistance", out distance)) m_MVTDistanceObjectiveShow = distance;
		if (levelData.TryGetValue<float>("ObjectiveHUDMarkersDistances/HVTDistance", out distance)) m_HVTDistanceObjectiveShow = distance;
	}

	/// <summary>
	/// Registration is held only while the component is enabled; disabling it in SetObjectiveMarker
	/// also unregisters it through OnDisable.
	/// </summary>
	void OnEnable()
	{
		OnGUIOverlord.RegisterOnGUIUnderling(this);
	}

	void OnDisable()
	{
		OnGUIOverlord.UnRegisterOnGUIUnderling(this);
	}

	/// <summary>
	/// Expected each update. A null objective means the marker targets the nearest exit. Objective
	/// types other than Primary and Secondary get no display update when a location is found.
	/// </summary>
	public void SetObjectiveMarker(ObjectiveMarkerData markerData)
	{
		m_markerData.CopyFrom (markerData);
		m_radiusOffset = markerData.m_radiusOffset;

		if (markerData.m_objective != null)
		{
			GameObject objectiveLocation = markerData.m_objective.GetClosestLocation( markerData.m_player.PlayerGO );
			if (objectiveLocation != null)
			{
				if (markerData.m_objectiveType == PlayerScoreTracking.ObjectiveType.Primary)
				{
					m_objectiveImageIcon.color = m_hudGlobal.m_HVTBoxColor;
					m_boxImage.color = m_hudGlobal.m_HVTBoxColor;
					// This overwrites the serialized text colour of the primary sprite set itself,
					// not a copy.
					m_primaryObjectiveSpriteSet.m_textColour = m_hudGlobal.m_HVTBoxColor;
					SetObjectiveDisplay(markerData.m_player, objectiveLocation, m_primaryObjectiveSpriteSet, markerData.m_objective, markerData.m_objectiveType);
				}
				else if (markerData.m_objectiveType == PlayerScoreTracking.ObjectiveType.Secondary)
				{
					m_objectiveImageIcon.color = m_hudGlobal.m_MVTBoxColor;
					m_boxImage.color = m_hudGlobal.m_MVTBoxColor;
					SetObjectiveDisplay(markerData.m_player, objectiveLocation, m_secondaryObjectiveSpriteSet, markerData.m_objective, markerData.m_objectiveType);
				}
				m_noObjectiveFrameCount = 0;
			}
			else
			{
				// Logs on every further update once five consecutive updates have had no location,
				// and keeps the counter from growing further.
				if (m_noObjectiveFrameCount >= m_numOfPositionsToAverageOver)
				{
					Debug.LogError("Current Objective has no location. Objective is " + markerData.m_objective.m_objectiveType + "," + markerData.m_objective.m_objectiveIndex);
				}
				else
				{
					m_noObjectiveFrameCount++;
				}				
			}

			if (markerData.m_customObjectiveIcon != null)
			{
				m_objectiveMarkerSprite = markerData.m_customObjectiveIcon;
			}
		}
		
		if (markerData.m_objective == null)
		{
			// With no exit anywhere, the component turns itself off, and it stays off until
			// something re-enables it.
			GameObject exitPointLocation = m_waypointManager.GetClosestExitPoint(markerData.m_player.PlayerGO);
			if (exitPointLocation != null)
			{
				m_objectiveImageIcon.color = m_hudGlobal.m_EscapeBoxColor;
				m_boxImage.color = m_hudGlobal.m_EscapeBoxColor;
				SetObjectiveDisplay(markerData.m_player, exitPointLocation, m_exitSpriteSet, markerData.m_objective, markerData.m_objectiveType);
			}
			else
			{
				Debug.LogError("No exit locations in level. Unable to update objective HUD.", this);
				this.enabled = false;
			}
		}
	}
	
	/// <summary>
	/// Draws only while the marker is snapped, and only for targets on the player's layer. The base
	/// indicator texture is drawn first, and any custom icon is drawn over it in the same colour.
	/// </summary>
	public void DoSomeGUI()
	{
		if (m_indicatorOnScreen == true)
		{

			if (m_userManager == null || m_waypointManager == null || m_playerScoreTracking == null || m_markerData.m_player.PlayerNumber == UserManager.PlayerNumber.Invalid)
			{
				return;
			}
			
			UserManager.Player thisPlayer = m_markerData.m_player;
			// The player's GameObject can be missing even when the player entry exists, so this
			// returns early in that case.
			if (thisPlayer == null || thisPlayer.PlayerGO == null)
			{
				return;
			}

			Objective currentObjective = m_markerData.m_objective;
			if (currentObjective != null &&
			    currentObjective.m_objectiveType == PlayerScoreTracking.ObjectiveType.Primary)
			{
				GameObject objectiveLocation = currentObjective.GetClosestLocation( thisPlayer.PlayerGO );
				if (objectiveLocation != null &&
				    objectiveLocation.layer == thisPlayer.PlayerGO.layer)
				{
					OffScreenIndicator.DrawOffScreenIndicator(thisPlayer.Camera, objectiveLocation.transform.position, Vector3.zero, 
					                                          m_objectiveOnScreenIndicatorTexture, m_hudGlobal.m_HVTBoxColor, null, 
					                                          true, false, m_onScreenIndicatorOverrideSize);
					if (m_objectiveMarkerSprite != null &&
					    m_objectiveMarkerSprite.texture != null )
					{
						OffScreenIndicator.DrawOffScreenIndicator(thisPlayer.Camera, objectiveLocation.transform.position, Vector3.zero, 
						                                          m_objectiveMarkerSprite.texture, m_hudGlobal.m_HVTBoxColor, null, 
						                                          true, false, m_onScreenIndicatorOverrideSize);
					}
				}
			}

			if (currentObjective != null &&
			    currentObjective.m_objectiveType == PlayerScoreTracking.ObjectiveType.Secondary)
			{
				GameObject objectiveLocation = currentObjective.GetClosestLocation( thisPlayer.PlayerGO );
				if (objectiveLocation != null &&
				    objectiveLocation.layer == thisPlayer.PlayerGO.layer)
				{
					OffScreenIndicator.DrawOffScreenIndicator(thisPlayer.Camera, objectiveLocation.transform.position, Vector3.zero, 
					                                          m_objectiveOnScreenIndicatorTexture, m_hudGlobal.m_MVTBoxColor, null,
					                                          true, false, m_onScreenIndicatorOverrideSize);
					if (m_objectiveMarkerSprite != null &&
					    m_objectiveMarkerSprite.texture != null )
					{
						OffScreenIndicator.DrawOffScreenIndicator(thisPlayer.Camera, objectiveLocation.transform.position, Vector3.zero, 
						                                          m_objectiveMarkerSprite.texture, m_hudGlobal.m_MVTBoxColor, null,
						                                          true, false, m_onScreenIndicatorOverrideSize);
					}
				}
			}

			if (currentObjective == null)
			{
				GameObject objectiveLocation = m_waypointManager.GetClosestExitPoint(thisPlayer.PlayerGO);
				if (objectiveLocation != null &&
				    objectiveLocation.layer == thisPlayer.PlayerGO.layer)
				{
					// The exit icon fades in from alpha 0 at 2 s of level time to 1 at 4 s. For
					// example, at 3 s the alpha is (3 - 2) / 2 = 0.5, and the fade flag stays true
					// until 4 s.
					float timer = ((GameTime)GameLogic.GameTime).LevelTimeInSeconds;
					float objectiveExitFadeStart = 2;
					float objectiveExitFadeLength = 2;
					float alpha = Mathf.Clamp01((timer-objectiveExitFadeStart)/objectiveExitFadeLength);
					Color colour = new Color(1.0f, 1.0f, 1.0f, alpha);
					bool fade = timer < objectiveExitFadeStart + objectiveExitFadeLength;
					OffScreenIndicator.DrawOffScreenIndicator(thisPlayer.Camera, objectiveLocation.transform.position, Vector3.zero,
					                                          m_exitOnScreenIndicatorTexture, colour, null,
					                                          true, fade, m_onScreenIndicatorOverrideSize);
				}
			}			
		}
	}

	/// <summary>
	/// Shared across all markers and built on first use, holding "0M" to "99M", so each update
	/// indexes an array and does not format a new string.
	/// </summary>
	static string[] m_distBuff = null;
    
    private static void SetDistance(Text t, float distance)
    {
        if (m_distBuff == null)
        {
            m_distBuff = new string[100];
            for (int i=0; i<100; i++)
            {
                m_distBuff[i] = string.Format("{0:N0}M", (float)i);
            }
        }

        // The distance is truncated and clamped: 12.7 shows "12M", 150 shows "99M" and a negative
        // value shows "0M".
        t.text = m_distBuff[Mathf.Clamp((int)distance,0,99)];
    }

	private void SetObjectiveDisplay(UserManager.Player player, GameObject location, ObjectiveSpriteSet spriteSet, Objective currentObjective, PlayerScoreTracking.ObjectiveType objectiveType)
	{
		// GameObject layers stand for floors here, so a lower layer number selects the lower-floor
		// sprite.
		int playerFloorLayer = player.PlayerGO.layer;
		int locationFloorLayer = location.layer;
		float distance = (player.PlayerGO.transform.position - location.transform.position).magnitude;
		bool showIcon = false;

		// Must run before the sprite choice and PositionIndicatorCheckShow, because both read
		// m_indicatorOnScreen.
		m_indicatorOnScreen = PositionIndicatorCheckOnScreen(player, location, distance);

		m_textAboveBox.gameObject.SetActive(false);
		m_textInBox.gameObject.SetActive(false);
		m_textBelowBox.gameObject.SetActive(true);

		if (locationFloorLayer < playerFloorLayer)
		{
			m_boxImage.sprite = spriteSet.m_iconLowerFloor;
		}
		else if (locationFloorLayer == playerFloorLayer)
		{
			showIcon = true;
			m_boxImage.sprite = (m_indicatorOnScreen ? spriteSet.m_snappedIcon : spriteSet.m_iconSameFloor);
		}
		else
		{
			m_boxImage.sprite = spriteSet.m_iconHigherFloor;
		}

		SetDistance (m_textBelowBox, distance);
		m_textBelowBox.color = Color.white;

		// The custom icon appears only when the target is on the player's floor.
		if (m_objectiveMarkerSprite != null &&
		    showIcon == true)
		{
			m_objectiveImageIcon.sprite = m_objectiveMarkerSprite;
			m_objectiveImageIcon.gameObject.SetActive(true);
		}
		else
		{
			m_objectiveImageIcon.gameObject.SetActive(false);
		}

		PositionIndicatorCheckShow (m_textBelowBox, m_boxImage, distance, currentObjective, objectiveType);
	}

	/// <summary>
	/// A player-selected objective keeps alpha 1. Any other objective stays invisible until it is
	/// inside its show distance, then fades in over the last 3 units. With a distance of 20: at
	/// 18.5 the lerp factor is (18.5 - 17) / 3 = 0.5, so alpha is 0.5; at 10 the factor is negative
	/// and Mathf.Lerp clamps it, so alpha is 1; at 20 or beyond alpha stays 0.
	/// </summary>
	private void PositionIndicatorCheckShow(Text text, Image image, float distance, Objective currentObjective, PlayerScoreTracking.ObjectiveType objectiveType)
	{
		float alpha = 1.0f;

		if (m_markerData.m_playerSelectedObjective == false)
		{
			alpha = 0.0f;
			float activeDistance = m_MVTDistanceObjectiveShow;
			if (currentObjective == null)
			{
				activeDistance = m_escapeDistanceObjectiveShow;
			}
			else if (objectiveType == PlayerScoreTracking.ObjectiveType.Primary)
			{
				activeDistance = m_HVTDistanceObjectiveShow;
			}

			if (distance < activeDistance)
			{
				float maxDistance = activeDistance;
				float minDistance = maxDistance - 3.0f;
				float lerpPercentage = (distance - minDistance) / (maxDistance - minDistance);
				alpha = Mathf.Lerp(1.0f, 0.0f, lerpPercentage);
			}
		}		
		
		// While snapped, the marker image and text are hidden, and DoSomeGUI draws the indicators
		// instead.
		if (m_indicatorOnScreen == true)
		{
			alpha = 0.0f;
		}

		text.color = new Color(text.color.r, text.color.g, text.color.b, alpha);
		image.color = new Color(image.color.r, image.color.g, image.color.b, alpha);
		m_objectiveImageIcon.color = new Color(m_objectiveImageIcon.color.r, m_objectiveImageIcon.color.g, m_objectiveImageIcon.color.b, alpha);
	}

	/// <summary>
	/// "On screen" here means within a squared distance of 40 (about 6.32 units) and on the same
	/// layer, not that the camera can see the target.
	/// </summary>
	private bool PositionIndicatorCheckOnScreen(UserManager.Player player, GameObject location, float distance)
	{
		Camera playerCamera = player.Camera;
		Vector3 objectScreenPos = playerCamera.WorldToScreenPoint(location.transform.position);

		if (objectScreenPos.z < 0)
		{
			objectScreenPos *= -1.0f;
		}

		bool onScreen = (player.PlayerGO.transform.position - location.transform.position).sqrMagnitude < 40.0f && player.PlayerGO.layer == location.layer;

		if (onScreen == true)
		{
			m_markerTransform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			// Snapped placement uses the target's own screen point, and it flags the buffer for a
			// refill so the next unsnapped update does not average in old positions.
			m_markerTransform.anchoredPosition = new Vector2(objectScreenPos.x/playerCamera.pixelWidth*m_canvasWidth, objectScreenPos.y/playerCamera.pixelHeight*m_canvasHeight);
			m_resetPastPos = true;
		}
		else
		{
			float minScale = m_minScale;
			m_markerTransform.localScale = new Vector3(minScale, minScale, minScale);

			Vector3 dirToObject = location.transform.position - player.PlayerGO.transform.position;
			CameraHelpers.FlattenNormaliseVectorInY(ref dirToObject);

			// A point behind the camera (negative z) has its whole screen vector negated,
			// including x and y.
			Vector3 offScreenPoint = playerCamera.WorldToScreenPoint(player.PlayerGO.transform.position + dirToObject * (m_offsetToObjectiveMarker + (m_radiusOffset * 1.5f)));

			if (offScreenPoint.z < 0)
			{
				offScreenPoint *= -1.0f;
			}

			if (m_resetPastPos)
			{
				for (int i = 0; i < m_numOfPositionsToAverageOver; ++i)
				{
					m_previousPositions[i] = offScreenPoint;
				}
				m_resetPastPos = false;
			}

			m_previousPositions[m_positionIndex] = offScreenPoint;

			// Wraps the index back to 0 after slot 4, so the buffer always holds the five most
			// recent points.
			if (++m_positionIndex == m_numOfPositionsToAverageOver)
			{
				m_positionIndex = 0;
			}

			Vector3 avgValue = Vector3.zero;
			for (int i = 0; i < m_numOfPositionsToAverageOver; ++i)
			{
				avgValue += m_previousPositions[i];
			}
			// Averaging the five most recent points smooths out the marker's jitter from one
			// update to the next.
			Vector3 lerpedValue = avgValue / m_numOfPositionsToAverageOver;

			m_markerTransform.anchoredPosition = new Vector2(lerpedValue.x/playerCamera.pixelWidth*m_canvasWidth, lerpedValue.y/playerCamera.pixelHeight*m_canvasHeight);
		}

		return onScreen;
	}

	/// <summary>
	/// Makes the next unsnapped update refill the whole buffer with its current point.
	/// </summary>
	public void ResetPastPositions()
	{
		m_resetPastPos = true;
	}
}
