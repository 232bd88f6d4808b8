/*
 * Fills one leaderboard row with rank, score and player name, where the row's Name holds a numeric
 * Steam ID that is turned into a display name through Steamworks. PopulateLeaderboardEntry
 * registers a persona-change callback and requests user info, then either names the row at once or
 * waits for the callback. FullyPopulated stays false until SetNameFromPersonaName runs, and
 * UI_Leaderboard polls it before fading rows in. Update keeps the verified tick beside the visible
 * name text every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using Steamworks;

public class UI_LeaderboardEntryPanel : MonoBehaviour {

    private bool m_localPlayer;
    private bool m_isVerified;

    public GameObject m_localPlayerEntry;
    public GameObject m_remotePlayerEntry;
    public Text[] m_nameTexts;
    public Text[] m_scoreTexts;
    public Text[] m_rank;
    public Image m_verifiedTick;
    /// <summary>
    /// Reference canvas width; Update multiplies canvas-unit offsets by camera pixel width divided
    /// by this, e.g. 0.5 on a 960-pixel-wide camera.
    /// </summary>
    private float m_canvasWidth = 1920.0f;

    Camera m_camera;
    public Image[] m_panelImages;

    #region SteamWorks Implementation

    private string m_displayName;
    /// <summary>
    /// Starts true so a panel that was never populated does not hold up the parent's AllNamesReady
    /// check; it is false only while a name lookup is pending.
    /// </summary>
    private bool m_isFullyPopulated = true;
    Callback<PersonaStateChange_t> m_personaStateChange;
    private CSteamID m_targetID;
    
    #endregion

    public bool FullyPopulated { get { return m_isFullyPopulated; } }

    public void PopulateLeaderboardEntry(NetGaeLeaderboardManager.LeaderboardRow leaderboardRow, bool isOfficiallyVerified)
    {
        m_isVerified = isOfficiallyVerified;

        m_verifiedTick.enabled = m_isVerified;

        string name = leaderboardRow.Name;

        #region SteamWorks Implementation

        // A new callback is created on every populate; PersonaStateChanged ignores events for any
        // user other than m_targetID.
        m_personaStateChange = Callback<PersonaStateChange_t>.Create(PersonaStateChanged);

        // Name must be decimal digits that fit a signed 64-bit value; long.Parse throws on
        // anything else, before the null check on the row below.
        ulong targetID = (ulong)long.Parse(name);
        m_targetID = new CSteamID(targetID);
        m_isFullyPopulated = false;

        // A false return means Steam already has the user's info, so the name is read immediately;
        // otherwise the name waits for PersonaStateChanged and FullyPopulated stays false.
        if (!SteamFriends.RequestUserInformation(m_targetID, true))
        {
            SetNameFromPersonaName(m_targetID);
        }

        #endregion
        
        if (leaderboardRow != null)
        {
            // If the lookup is still pending, this shows whatever m_displayName already held until
            // the callback writes the name again.
            UpdateEntryName();

            if (m_scoreTexts != null)
            {
                foreach (Text text in m_scoreTexts)
                {
                    text.text = leaderboardRow.Score.ToString();
                }
            }
            if (m_rank != null)
            {
                foreach (Text rank in m_rank)
                {
                    // A rank of -1 is shown as "?"; any other value is printed as a number.
                    if (leaderboardRow.Rank == -1)
                    {
                        rank.text = "?";
                    }
                    else
                    {
                        rank.text = leaderboardRow.Rank.ToString();
                    }
                }
            }

            // A row is local when its Name equals the login name. That choice decides which entry
            // object is active and which name text the tick follows in Update.
            m_localPlayer = leaderboardRow.Name == NetGaeLoginManager.Instance.GetLoginName;
            if (m_localPlayerEntry != null)
            {
                m_localPlayerEntry.SetActive(m_localPlayer);
                // Name text 0 is hidden only while the local entry object is shown; with no local
                // entry object assigned, it is always enabled.
                if (m_nameTexts != null && m_nameTexts[0] != null)
                {
                    m_nameTexts[0].enabled = !m_localPlayer;
                }
            }
            else
            {
                if (m_nameTexts != null && m_nameTexts[0] != null)
                {
                    m_nameTexts[0].enabled = true;
                }
            }
            if (m_remotePlayerEntry != null)
            {
                m_remotePlayerEntry.SetActive(!m_localPlayer);
            }

            // reference to our camera for the verified compensation
            m_camera = UserManager.Instance.GetLocalLeadPlayer().Camera;
        }
        else
        {
            Debug.Log("leaderboardRow is null", this.gameObject);
        }

    }

    void UpdateEntryName()
    {
        if (m_nameTexts != null)
        {
            foreach (Text text in m_nameTexts)
            {
                text.text = m_displayName;
            }
        }
    }

    void UpdateLeaderboardEntry()
    {
    }

    public void ClearLeaderboardEntry()
    {
        if (m_nameTexts != null)
        {
            foreach (Text text in m_nameTexts)
            {
                text.text = string.Empty;
            }
        }
        if (m_scoreTexts != null)
        {
            foreach (Text text in m_scoreTexts)
            {
                text.text = string.Empty;
            }
        }
        if (m_rank != null)
        {
            foreach (Text rank in m_rank)
            {
                rank.text = string.Empty;
            }
        }

        if (m_localPlayerEntry != null)
        {
            m_localPlayerEntry.SetActive(false);
            m_nameTexts[0].enabled = true;
        }
        if (m_remotePlayerEntry != null)
        {
            m_remotePlayerEntry.SetActive(true);
        }
    }

	// Update is called once per frame
	void Update ()
    {
        // update the positioning of the tick sprite if this player can be verified
        if (m_isVerified && m_verifiedTick != null && m_camera != null)
        {
            // For the local player the tick follows name text 1 rather than text 0, so that layout
            // needs at least two name texts.
            RectTransform nameRect = m_nameTexts[0].rectTransform;

            if (nameRect != null)
            {
                // if we are the local player we need to use a different transform
                if( m_localPlayer)
                {
                    nameRect = m_nameTexts[1].rectTransform;
                }

                // Only x changes. For example, with a name 300 wide and a tick 40 wide, the offset
                // is 150 + 20 + 10 = 180 canvas units, and on a 960-pixel camera that is a
                // 90-pixel shift.
                Vector3 newPos = nameRect.position;

                // get the width of the verified tick
                float tickWidth = m_verifiedTick.rectTransform.rect.width * m_verifiedTick.rectTransform.localScale.x;
                // move by half the name width + half the tick width + 25% more for a gap + camera offset
                newPos.x += (nameRect.rect.width / 2.0f + tickWidth / 2.0f + tickWidth * 0.25f) * (m_camera.pixelWidth / m_canvasWidth);
                m_verifiedTick.transform.position = newPos;
            }
        }
    }

    public void Show()
    {
        SetVisible(true);
    }

    public void Hide()
    {
        SetVisible(false);
    }

    void SetVisible(bool visible)
    {
        if (m_nameTexts != null)
        {
            foreach (Text text in m_nameTexts)
            {
                text.enabled = visible;
            }
        }
        if (m_scoreTexts != null)
        {
            foreach (Text text in m_scoreTexts)
            {
                text.enabled = visible;
            }
        }
        if (m_rank != null)
        {
            foreach (Text rank in m_rank)
            {
                rank.enabled = visible;
            }
        }

        if (m_verifiedTick != null)
        {
            m_verifiedTick.enabled = visible;
        }

        if (m_localPlayerEntry != null)
        {
            // Only the local entry object is toggled here; the remote entry object keeps its
            // current active state.
            m_localPlayerEntry.gameObject.SetActive(visible);
        }
    }

    public void SetOutlineAlpha( float alpha)
    {
        // Sets only alpha on each panel image and keeps its RGB; m_panelImages is iterated without
        // a null check, so it must be assigned.
        foreach (Image panelImage in m_panelImages)
        {
            panelImage.color = new Color(   panelImage.color.r,
                                            panelImage.color.g,
                                            panelImage.color.b,
                                            alpha
                                        );
        }
    }

    #region SteamWorks Implementation

    /// <summary>
    /// Persona changes can arrive for any user, so only an event matching this row's target ID
    /// renames it.
    /// </summary>
    private void PersonaStateChanged(PersonaStateChange_t pCallback)
    {
        if (pCallback.m_ulSteamID == m_targetID.m_SteamID)
        {
            CSteamID userID = new CSteamID(pCallback.m_ulSteamID);
            SetNameFromPersonaName(userID);
        }
    }

    private void SetNameFromPersonaName(CSteamID steamID)
    {
        // Marks the row complete before reading the name, which lets the parent's AllNamesReady
        // see this panel as ready.
        m_isFullyPopulated = true;
        m_displayName = SteamFriends.GetFriendPersonaName(steamID);
        UpdateEntryName();
    }

    #endregion
}
