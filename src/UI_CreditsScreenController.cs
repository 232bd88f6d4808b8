/*
 * Builds and runs the credits screen. The credits are parsed once from a JSON resource into a
 * static jagged array, then DisplayCredits instantiates block and row prefabs under m_creditsBox.
 * Scrolling is handled by UI_CreditsAnimatedSection objects: Update starts the first after a
 * delay, and each Advance starts the next until none remain and Finished fires the callbacks once.
 * Non-looping credits wait until the level is loaded or ready. Holding the D-pad axis doubles the
 * scroll speed, and a fresh key press skips to the end.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class UI_CreditsScreenController : MonoBehaviour, ILevelState
{
    /// <summary>
    /// One credits line: a null or empty Title makes a centred name row, and a non-empty Title
    /// makes a title row that opens a new block.
    /// </summary>
    public class CreditsRow
    {
        public CreditsRow(string title, string name)
        {
            Title = title;
            Name = name;
        }

        public string Title;
        public string Name;
    }

    public RectTransform m_displayBox;
    public RectTransform m_creditsBox;

    public GameObject m_creditsBlockPrefab;
    public GameObject m_creditsRowPrefab;
    public GameObject m_creditsRowCentredPrefab;
    public GameObject m_creditsTitleRowCentredPrefab;
    public GameObject m_creditsBlockTitlePrefab;
    public GameObject m_creditsNameBlockPrefab;

    public bool m_lastRowCentered = true;
    public bool m_loop = false;
    public bool m_canSkipToEnd = true;
    public float m_initialScrollDelayTime = 1.5f;
    /// <summary>
    /// Advance moves through these sections in array order.
    /// </summary>
    public UI_CreditsAnimatedSection[] m_creditsAnimators;

    /// <summary>
    /// Index into m_creditsAnimators; reaching Length means every section has played.
    /// </summary>
    private int m_currentCreditsAnimator;

    private float m_displayedTime = 0.0f;

    public delegate void CreditsScrollFinishedCallback();

    private CreditsScrollFinishedCallback m_creditsFinishedCallbacks;

    /// <summary>
    /// Set when a key is already down on enable, so that key cannot skip the credits until it has
    /// been released.
    /// </summary>
    private bool m_acceptButtonWasHeldOnEnable;

    private bool m_scrollStarted = false;
    private bool m_hasFinished = false;
    private bool m_creditsHaveStarted = false;

    /// <summary>
    /// Static, so the JSON is parsed once and reused by later instances; it stays null if loading
    /// failed.
    /// </summary>
    private static CreditsRow[][] m_creditsBlocks = null;
    private bool m_CanUseAnyKey;

    private void Start()
    {
        // Loads only when no earlier instance has already filled the static data.
        if (m_creditsBlocks == null)
        {
            LoadCreditsData();
        }


        // Looping credits show at once; end-game credits start here only if the level is already
        // loaded or ready, otherwise LevelLoadStateChanged starts them later.
        if (m_loop)
        {

            DisplayCredits();
        }
        else
        {
            if (LevelData.levelLoadState == LevelData.LevelLoadState.Loaded || LevelData.levelLoadState == LevelData.LevelLoadState.LevelReady)
            {
                // m_creditsHaveStarted keeps the rows from being built twice when both Start and
                // the level-state callback reach this point.
                if (!m_creditsHaveStarted)
                {
                    StartEndGameCredits();
                }
            }
        }
    }

    void OnEnable()
    {
		// m_CanUseAnyKey is set true here, so the checks below use Input.anyKey and the
		// Accept-button branches are never taken.
		m_CanUseAnyKey = true;
        Reset();
        if ((!m_CanUseAnyKey && PlayerControls.ButtonPressed(PlayerControls.Buttons.Accept) != PlayerControls.DeviceType.Unset ) || (m_CanUseAnyKey && Input.anyKey))
        {
            m_acceptButtonWasHeldOnEnable = true;
        }

        if (m_loop)
        {
            // In looping mode, reaching the end rewinds all sections so the credits play again.
            AddCreditsFinishedCallback(Reset);
        }
    }

    public void LevelLoadStateChanged(LevelData.LevelLoadState state)
    {
        if (!m_loop)
        {
            if (state == LevelData.LevelLoadState.Loaded || LevelData.levelLoadState == LevelData.LevelLoadState.LevelReady)
            {
                if (!m_creditsHaveStarted)
                {
                    StartEndGameCredits();
                }
            }
        }
    }

    private void StartEndGameCredits()
    {
        LevelData levelDt = (LevelData)PersistentScripts.LevelData;
        levelDt.StartLevelMusic();

        DisplayCredits();
    }

    /// <summary>
    /// Rewinds timing and every section. With a zero initial delay the first section starts at
    /// once; otherwise Update starts it after m_initialScrollDelayTime seconds.
    /// </summary>
    private void Reset()
    {
        m_hasFinished = false;

        m_displayedTime = 0f;

        m_currentCreditsAnimator = 0;
        foreach (UI_CreditsAnimatedSection animator in m_creditsAnimators)
        {
            animator.Reset();
        }
        if (m_initialScrollDelayTime == 0f)
        {
            m_creditsAnimators[0].StartAnimation();
            m_scrollStarted = true;
        }
        else
        {
            m_scrollStarted = false;
        }
    }

    /// <summary>
    /// Each JSON block gets a block prefab under m_creditsBox. A titled row nests a title block in
    /// the current block and becomes the new parent; a name row right after a title nests a name
    /// block the same way. Example: rows "Art"/A, ""/B, ""/C give block &gt; title block (Art) &gt;
    /// name block (B, C).
    /// </summary>
    private void DisplayCredits()
    {
        m_creditsHaveStarted = true;
		// True right after a titled row; it is not reset between JSON blocks, so a block that
		// opens with a name row after a title still gets a name block.
		bool prevNameRow = false;
		for (int i = 0; i < m_creditsBlocks.Length; ++i)
        {
            GameObject block = Instantiate(m_creditsBlockPrefab);
            block.transform.SetParent(m_creditsBox.transform, false);
            CreditsRow[] rows = m_creditsBlocks[i];
			
			for (int j = 0; j < rows.Length; ++j)
			{
				GameObject row = null;

				if (string.IsNullOrEmpty(rows[j].Title))
				{
					row = Instantiate(m_creditsRowCentredPrefab);
					
					// Special case if the previous row was a title to have an unclipped background
					if(prevNameRow)
					{
						GameObject newBlock = Instantiate(m_creditsNameBlockPrefab);
						newBlock.transform.SetParent(block.transform, false);
						block = newBlock;
					}
					prevNameRow = false;
					
				}
				else
				{
					row = Instantiate(m_creditsTitleRowCentredPrefab);
					
					// Force this to be a new block
					GameObject newBlock = Instantiate(m_creditsBlockTitlePrefab);
					newBlock.transform.SetParent(block.transform, false);
					block = newBlock;
					prevNameRow = true;
				}

				row.transform.SetParent(block.transform, false);
				UI_CreditsRow rowObj = row.GetComponent<UI_CreditsRow>();
				rowObj.ShowCreditsRow(rows[j]);
			}
		}
    }

    /// <summary>
    /// Adds the display box height, the outer padding, the spacing between blocks and each block's
    /// inner spacing; row heights are not added. With 3 blocks and spacing 10, the outer spacing
    /// adds 20.
    /// </summary>
    private float CalculateRequiredHeight()
    {
        float height = m_displayBox.rect.height;
        VerticalLayoutGroup groupOfGroups = m_creditsBox.GetComponent<VerticalLayoutGroup>();
        height += groupOfGroups.padding.top;
        height += groupOfGroups.padding.bottom;
        height += groupOfGroups.spacing * (m_creditsBlocks.Length - 1);

        for (int i = 0; i < m_creditsBlocks.Length; ++i)
        {
            // Assumes the first children of m_creditsBox are the blocks, in JSON order.
            Transform block = m_creditsBox.transform.GetChild(i);
            VerticalLayoutGroup group = block.GetComponent<VerticalLayoutGroup>();
            height += group.spacing * (m_creditsBlocks[i].Length - 1);
        }

        return height;
    }

    private void Update()
    {
        if (!m_creditsHaveStarted)
        {
            return;
        }

        // Unscaled time keeps the delay running even when Time.timeScale is 0.
        m_displayedTime += Time.unscaledDeltaTime;
        if (!m_scrollStarted)
        {
            if (m_displayedTime > m_initialScrollDelayTime)
            {
                m_creditsAnimators[m_currentCreditsAnimator].StartAnimation();
                m_scrollStarted = true;
            }
        }
        else
        {
            // After the last Advance the index equals Length, so no section is touched.
            if (m_currentCreditsAnimator < m_creditsAnimators.Length)
            {
                // A D-pad Y value below -0.5 on any pad doubles the current section's speed; any
                // other value sets it back to 1.
                if (UI_Controls_Helper.GetMinAxisValueAnyPad(PlayerControls.ActionMapEntry.GUIDPadY, PlayerControls.ActionType.Held) < -0.5f)
                {
                    m_creditsAnimators[m_currentCreditsAnimator].SetSpeed(2.0f);
                }
                else
                {
                    m_creditsAnimators[m_currentCreditsAnimator].SetSpeed(1.0f);
                }
            }
        }

        if (m_canSkipToEnd)
        {
            // A key held since enable must be released first; after that, the next key-down calls
            // Finished.
            if (m_acceptButtonWasHeldOnEnable)
            {
                if ((!m_CanUseAnyKey && PlayerControls.ButtonPressed(PlayerControls.Buttons.Accept) == PlayerControls.DeviceType.Unset ) || (m_CanUseAnyKey && !Input.anyKey) )
                {
                    m_acceptButtonWasHeldOnEnable = false;
                }
            }
            else
            {
                if ((!m_CanUseAnyKey && PlayerControls.ButtonPressed(PlayerControls.Buttons.Accept) != PlayerControls.DeviceType.Unset ) || (m_CanUseAnyKey && Input.anyKeyDown))
                {
                    Finished();
                }
            }

        }
    }

    /// <summary>
    /// Starts the next section, or calls Finished when none remain. With 3 sections, the third
    /// Advance raises the index to 3 and finishes.
    /// </summary>
    public void Advance()
    {
        ++m_currentCreditsAnimator;
        if (m_currentCreditsAnimator < m_creditsAnimators.Length)
        {
            m_creditsAnimators[m_currentCreditsAnimator].StartAnimation();
        }
        else
        {
            Finished();
        }
    }

    private void Finished()
    {
        // m_hasFinished makes the callbacks fire once per run; Reset clears it.
        if (!m_hasFinished)
        {
            m_hasFinished = true;
            if (m_creditsFinishedCallbacks != null)
            {
                m_creditsFinishedCallbacks();
            }
        }
    }

    /// <summary>
    /// Delegates combine, so adding the same method twice makes it run twice.
    /// </summary>
    public void AddCreditsFinishedCallback(CreditsScrollFinishedCallback callback)
    {
        m_creditsFinishedCallbacks += callback;
    }

    public void RemoveCreditsFinishedCallback(CreditsScrollFinishedCallback callback)
    {
        m_creditsFinishedCallbacks -= callback;
    }

    private static string CreditsResourcesPath()
    {
        return "Credits";
    }

    private static string CreditsFilenameWithPath(string path, string name, bool addExtension)
    {
        if (addExtension)
        {
            return string.Format("{0}/{1}.json", path, name);
        }
        else
        {
            return string.Format("{0}/{1}", path, name);
        }
    }

    private static bool LoadCreditsData()
    {
        bool loadedOK = true;

        try
        {
            // Resources.Load takes the path without an extension, hence "Credits/Credits_PC". A
            // missing asset yields null, so reading its text throws and the catch handles it.
            TextAsset jsonFile = Resources.Load(CreditsFilenameWithPath(CreditsResourcesPath(), "Credits_PC", false)) as TextAsset;
            using (StringReader sr = new StringReader(jsonFile.text))
            {
                JsonSerializer serializer = new JsonSerializer();
                // Expects a JSON array of arrays of objects with Title and Name fields.
                m_creditsBlocks = serializer.Deserialize(sr, typeof (CreditsRow[][])) as CreditsRow[][];
            }
        }
        catch (Exception e)
        {
            Debug.LogError(String.Format("Failed to load credits\n{0}", e.ToString()));
            loadedOK = false;
        }

        return loadedOK;
    }
}
