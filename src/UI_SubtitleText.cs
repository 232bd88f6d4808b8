/*
 * Loads subtitle entries from a JSON TextAsset at Resources/Subtitles/<m_subtitlesFile>. The
 * entries are sorted by start time, then by duration, and shown one at a time on the Text
 * component. Timing counts unscaled time from StartSubtitles, which runs on each enable. An entry
 * appears once the elapsed time reaches its Time and hides after its DisplayDuration. The next
 * entry is considered only when none is showing, so overlapping entries are delayed rather than
 * shown together.
 */
using System;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class UI_SubtitleText : MonoBehaviour
{
    public class SubtitlesEntry
    {
        public float Time;

        public float DisplayDuration;

        public LocalisationID StringID;

        public SubtitlesEntry(float time, float duration, LocalisationID stringID)
        {
            Time = time;
            DisplayDuration = duration;
            StringID = stringID;
        }
    }

    /// <summary>
    /// Earlier Time sorts first and equal times put the shorter duration first; Array.Sort is
    /// unstable, so entries equal in both fields may come in any order.
    /// </summary>
    public class SubtitlesEntryListComparer : IComparer<SubtitlesEntry>
    {
        public int Compare(SubtitlesEntry x, SubtitlesEntry y)
        {
            if (x.Time > y.Time)
            {
                return 1;
            }
            else if (x.Time < y.Time)
            {
                return -1;
            }
            else if (x.DisplayDuration > y.DisplayDuration)
            {
                return 1;
            }
            else if (x.DisplayDuration < y.DisplayDuration)
            {
                return -1;
            }
            return 0;
        }
    }

    private Text m_textItem;

    public string m_subtitlesFile;

    private SubtitlesEntry[] m_subtitles;

    private bool m_started;

    /// <summary>
    /// -1 means no subtitle is on screen.
    /// </summary>
    private int m_currentDisplayedSubtitleIndex = -1;

    private int m_nextSubtitleIndex;

    private float m_currentSubtitleTimeOnScreen;

    private float m_subtitlesDisplayTime;

    private void Awake()
    {
        m_textItem = GetComponent<Text>();

        LoadSubtitles();
        SortSubtitles();
    }

    private void OnEnable()
    {
        // Every enable restarts from the first entry at time zero.
        StartSubtitles();
    }

    private void OnDisable()
    {
        m_textItem.enabled = false;
    }

    private void SortSubtitles()
    {
        Array.Sort(m_subtitles, new SubtitlesEntryListComparer());
    }

    public void StartSubtitles()
    {
        m_started = true;
        m_currentDisplayedSubtitleIndex = -1;
        m_nextSubtitleIndex = 0;
        m_currentSubtitleTimeOnScreen = 0;
        m_subtitlesDisplayTime = 0;
    }

    private void Update()
    {
        if (m_started)
        {
            // Unscaled time keeps subtitles in step while the game is paused.
            m_subtitlesDisplayTime += Time.unscaledDeltaTime;

            if (m_currentDisplayedSubtitleIndex != -1)
            {
                m_currentSubtitleTimeOnScreen += Time.unscaledDeltaTime;
                if (m_currentSubtitleTimeOnScreen >= m_subtitles[m_currentDisplayedSubtitleIndex].DisplayDuration)
                {
                    HideCurrentSubtitle();
                }
            }

            // When one entry hides, the next due entry can appear in the same frame: A at 1 s for
            // 3 s and B at 2 s puts B on screen at about 4 s.
            if (m_currentDisplayedSubtitleIndex == -1 &&
                m_nextSubtitleIndex < m_subtitles.Length)
            {
                if (m_subtitlesDisplayTime >= m_subtitles[m_nextSubtitleIndex].Time)
                {
                    ShowNextSubtitle();
                }
            }
        }
    }

    private void ShowNextSubtitle()
    {
        m_currentDisplayedSubtitleIndex = m_nextSubtitleIndex;
        LocalisationSystem.SetUIText(m_textItem, m_subtitles[m_currentDisplayedSubtitleIndex].StringID);
        m_textItem.enabled = true;
        m_currentSubtitleTimeOnScreen = 0;
    }

    private void HideCurrentSubtitle()
    {
        m_textItem.enabled = false;
        m_currentSubtitleTimeOnScreen = 0;
        // Moves past the entry just hidden, so each entry is shown at most once per start.
        m_nextSubtitleIndex = m_currentDisplayedSubtitleIndex + 1;
        m_currentDisplayedSubtitleIndex = -1;
    }

    private static string SubtitlesResourcesPath()
    {
        return "Subtitles";
    }

    /// <summary>
    /// Resources.Load takes paths without an extension, which is why the loader passes false.
    /// </summary>
    private static string SubtitlesFilenameWithPath(string path, string name, bool addExtension)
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

    private bool LoadSubtitles()
    {
        bool success = true;
        try
        {
            // Resource file 
            TextAsset resource = Resources.Load(SubtitlesFilenameWithPath(SubtitlesResourcesPath(), m_subtitlesFile, false)) as TextAsset;

            // If the asset is missing or is not a TextAsset, resource is null and reading its text
            // throws, which the catch below logs.
            using (StringReader reader = new StringReader(resource.text))
            {
                JsonSerializer serializer = new JsonSerializer();
                // The whole file is read as one JSON array of entries.
                m_subtitles = (SubtitlesEntry[])serializer.Deserialize(reader, typeof(SubtitlesEntry[]));
            }
        }
        catch (Exception exception)
        {
            Debug.LogError(string.Format("Failed to load subtitles\n{0}", exception.ToString()));
            success = false;
        }
        return success;
    }
}
