/*
 * Decides which objective the HUD should call out, one at a time, by polling PlayerScoreTracking
 * on each Update and comparing the results with what it saw before. Newly completed objectives are
 * queued by id. Objectives whose progress count changed are queued as records that hold the
 * earlier count. Update then shows the head of the queues in a fixed priority order (completed
 * primary, completed secondary, progressed primary, progressed secondary), for four seconds each.
 * The HUD reads the current pick through GetCompletedObjectiveToShow and three flags that depend
 * on how long that pick has been shown. Nothing happens in Update until Init has supplied a
 * tracker.
 */
using System.Collections.Generic;

public class HUDCompletedAndProgressedObjectivesQueue
{
    /// <summary>
    /// Pairs an objective id with the count it had before its latest change, so the HUD can show
    /// the old value before the new one.
    /// </summary>
    private class ObjectiveProgressRecord
    {
        public int m_objectiveId;
        public int m_objectiveProgress;

        public ObjectiveProgressRecord(int id, int progress)
        {
            m_objectiveId = id;
            m_objectiveProgress = progress;
        }
    }

    const float m_timeToShowObjectiveFor = 4.0f;
    const float m_timeToShowObjectiveCompleteCheck = 1.5f;

    PlayerScoreTracking m_playerScoreTracking;
    /// <summary>
    /// NumObjectiveTypes together with id -1 means nothing is on show. ClearDisplayedObjective
    /// restores both values, and Update only picks a new callout while the type holds this marker.
    /// </summary>
    PlayerScoreTracking.ObjectiveType m_completedObjectiveToShowType = PlayerScoreTracking.ObjectiveType.NumObjectiveTypes;
    int m_completedObjectiveToShowId = -1;
    int m_completedObjectiveToShowProgress = 0;

    List<int> m_completedPrimaryObjectivesToShow = new List<int>();
    List<int> m_completedSecondaryObjectivesToShow = new List<int>();
    /// <summary>
    /// Ordered oldest first. Each holds at most one record per objective id, because a new record
    /// for an id first removes any older one.
    /// </summary>
    ObjectiveProgressRecord[] m_progressedPrimaryObjectivesToShow = new ObjectiveProgressRecord[0];
    ObjectiveProgressRecord[] m_progressedSecondaryObjectivesToShow = new ObjectiveProgressRecord[0];
    /// <summary>
    /// The sets remember completions that were already queued, so each completion is announced
    /// once. The dictionaries hold the last progress count seen for each id.
    /// </summary>
    HashSet<int> m_previouslyCompletedPrimaryObjectives = new HashSet<int>();
    HashSet<int> m_previouslyCompletedSecondaryObjectives = new HashSet<int>();
    Dictionary<int, int> m_previousPrimaryObjectiveProgress = new Dictionary<int, int>();
    Dictionary<int, int> m_previousSecondaryObjectiveProgress = new Dictionary<int, int>();

    bool m_showingInProgress = false;
    float m_timeObjectiveShownFor = 0.0f;

    public void GetCompletedObjectiveToShow(out PlayerScoreTracking.ObjectiveType type, out int missionId, out int progress, out Objective objective)
    {
        type = m_completedObjectiveToShowType;
        missionId = m_completedObjectiveToShowId;
        progress = m_completedObjectiveToShowProgress;

        objective = null;
        if(m_playerScoreTracking != null && type != PlayerScoreTracking.ObjectiveType.NumObjectiveTypes && missionId != -1)
        {
            objective = m_playerScoreTracking.GetObjective(m_completedObjectiveToShowType, m_completedObjectiveToShowId);
        }
    }

    public bool ShowingCompletedObjective
    {
        // m_showingInProgress changes only in ShowObjective. This flag therefore keeps the value
        // from the last callout even after the display is cleared, and it is true before any
        // callout.
        get { return !m_showingInProgress; }
    }

    public bool ShowCompleteCheck
    {
        // Applies only to completion callouts, from 1.5 s into their 4 s window.
        get { return !m_showingInProgress && m_timeObjectiveShownFor >= m_timeToShowObjectiveCompleteCheck; }
    }

    public bool ShowPreviousProgressCount
    {
        // True for the first 1.5 s inclusive, so at exactly 1.5 s this flag and ShowCompleteCheck
        // both hold. It is also true while nothing is shown, because the timer sits at zero.
        get { return (m_timeObjectiveShownFor <= m_timeToShowObjectiveCompleteCheck); }
    }

    public void Init(PlayerScoreTracking playerScoreTracking)
    {
        ClearDisplayedObjective();
        m_playerScoreTracking = playerScoreTracking;

        m_completedPrimaryObjectivesToShow.Clear();
        m_completedSecondaryObjectivesToShow.Clear();
        System.Array.Resize<ObjectiveProgressRecord>(ref m_progressedPrimaryObjectivesToShow, 0);
        System.Array.Resize<ObjectiveProgressRecord>(ref m_progressedSecondaryObjectivesToShow, 0);

        m_previouslyCompletedPrimaryObjectives.Clear();
        m_previouslyCompletedSecondaryObjectives.Clear();
        m_previousPrimaryObjectiveProgress.Clear();
        m_previousSecondaryObjectiveProgress.Clear();
    }
    
    public void Update()
    {
        if(m_playerScoreTracking != null)
        {
            UpdateCompletedObjectivesRecords(m_completedPrimaryObjectivesToShow, m_previouslyCompletedPrimaryObjectives, ref m_progressedPrimaryObjectivesToShow, m_previousPrimaryObjectiveProgress, PlayerScoreTracking.ObjectiveType.Primary);
            UpdateCompletedObjectivesRecords(m_completedSecondaryObjectivesToShow, m_previouslyCompletedSecondaryObjectives, ref m_progressedSecondaryObjectivesToShow, m_previousSecondaryObjectiveProgress, PlayerScoreTracking.ObjectiveType.Secondary);

            if (m_completedObjectiveToShowType != PlayerScoreTracking.ObjectiveType.NumObjectiveTypes)
            {
                // The timer runs only while something is shown. Once it reaches 4 s the display is
                // cleared, and the check below can start the next queued item in the same Update.
                m_timeObjectiveShownFor += UnityEngine.Time.deltaTime;
                if (m_timeObjectiveShownFor >= m_timeToShowObjectiveFor)
                {
                    ClearDisplayedObjective();
                }
            }

            if (m_completedObjectiveToShowType == PlayerScoreTracking.ObjectiveType.NumObjectiveTypes)
            {
                if (m_completedPrimaryObjectivesToShow.Count > 0)
                {
                    // A completion callout starts from the last count stored before completion,
                    // because the progress dictionary is not updated once an objective completes
                    // or reaches its goal. It falls back to 0 when no count was ever stored.
                    ShowObjective(PlayerScoreTracking.ObjectiveType.Primary, m_completedPrimaryObjectivesToShow[0],
                                  GetPreviousProgressValueIfAny(PlayerScoreTracking.ObjectiveType.Primary, m_completedPrimaryObjectivesToShow[0]), false);
                    m_completedPrimaryObjectivesToShow.RemoveAt(0);
                }
                else if(m_completedSecondaryObjectivesToShow.Count > 0)
                {
                    ShowObjective(PlayerScoreTracking.ObjectiveType.Secondary, m_completedSecondaryObjectivesToShow[0],
                                  GetPreviousProgressValueIfAny(PlayerScoreTracking.ObjectiveType.Secondary, m_completedSecondaryObjectivesToShow[0]), false);
                    m_completedSecondaryObjectivesToShow.RemoveAt(0);
                }
                else if (m_progressedPrimaryObjectivesToShow.Length > 0)
                {
                    ShowObjective(PlayerScoreTracking.ObjectiveType.Primary, m_progressedPrimaryObjectivesToShow[0].m_objectiveId,
                                  m_progressedPrimaryObjectivesToShow[0].m_objectiveProgress, true);
                    // Removing index 0 while keeping order makes the record array behave as a
                    // first-in, first-out queue.
                    Helpers.RemoveFromArrayMaintainOrder(ref m_progressedPrimaryObjectivesToShow, 0);
                }
                else if(m_progressedSecondaryObjectivesToShow.Length > 0)
                {
                    ShowObjective(PlayerScoreTracking.ObjectiveType.Secondary, m_progressedSecondaryObjectivesToShow[0].m_objectiveId,
                                  m_progressedSecondaryObjectivesToShow[0].m_objectiveProgress, true);
                    Helpers.RemoveFromArrayMaintainOrder(ref m_progressedSecondaryObjectivesToShow, 0);
                }
            }
        }
    }

    void UpdateCompletedObjectivesRecords(List<int> completedObjectivesToShow, HashSet<int> previouslyCompletedObjectives,
                                          ref ObjectiveProgressRecord[] objectiveProgressRecords, Dictionary<int, int> previousObjectiveProgress,
                                          PlayerScoreTracking.ObjectiveType objectiveType)
    {
        // Objective ids are the indexes 0..count-1 for the given type; this count is used for
        // secondary objectives as well.
        int numPrimaryObjectives = m_playerScoreTracking.GetNumberOfObjectives(objectiveType);
        for (int i = 0; i < numPrimaryObjectives; ++i)
        {
            bool objectiveComplete = m_playerScoreTracking.GetObjectiveComplete(objectiveType, i, false, true);
            if (objectiveComplete)
            {
                if (!previouslyCompletedObjectives.Contains(i))
                {
                    // If this objective is currently being called out, for example as a progress
                    // update, the callout is dropped so that the completion is shown in its place.
                    if (m_completedObjectiveToShowType == objectiveType && m_completedObjectiveToShowId == i)
                    {
                        ClearDisplayedObjective();
                    }

                    completedObjectivesToShow.Add(i);
                    previouslyCompletedObjectives.Add(i);

                    // Any pending progress records for this id are discarded, since the completion
                    // supersedes them.
                    int j = 0;
                    while (j < objectiveProgressRecords.Length)
                    {
                        if (objectiveProgressRecords[j].m_objectiveId == i)
                        {
                            Helpers.RemoveFromArrayMaintainOrder(ref objectiveProgressRecords, j);
                        }
                        else
                        {
                            ++j;
                        }
                    }
                }
            }
            else
            {
                if(previouslyCompletedObjectives.Contains(i))
                {
                    // If we go below the threshold, we need to remove it from the completed list so that
                    // it will call out again if it gets to 100% again.
                    previouslyCompletedObjectives.Remove(i);

                    // The id can appear in the list at most once, because it is only added while
                    // it is absent from the set, so removing the first match clears it.
                    completedObjectivesToShow.Remove(i);
                    if (m_completedObjectiveToShowType == objectiveType && m_completedObjectiveToShowId == i)
                    {
                        ClearDisplayedObjective();
                    }
                }

                Objective primaryObjective = m_playerScoreTracking.GetObjective(objectiveType, i);
                if (primaryObjective != null)
                {
                    int currentValue = 0;
                    int goal = 0;
                    primaryObjective.GetProgressCount(out currentValue, out goal);
                    // Only counted objectives with a goal above 1 that are not yet at their goal
                    // are tracked; a 0/1 objective never gets a progress callout.
                    if (goal > 1 && currentValue != goal)
                    {
                        int previousValue = 0;
                        // The first sighting stores a baseline without queuing anything, so the
                        // starting count is never announced. Later, stored 2 and current 3 queues
                        // the record (i, 2) and stores 3.
                        if (previousObjectiveProgress.TryGetValue(i, out previousValue))
                        {
                            if (previousValue != currentValue)
                            {
                                if (m_completedObjectiveToShowType == objectiveType && m_completedObjectiveToShowId == i)
                                {
                                    ClearDisplayedObjective();
                                }
                                int j = 0;
                                while (j < objectiveProgressRecords.Length)
                                {
                                    if (objectiveProgressRecords[j].m_objectiveId == i)
                                    {
                                        Helpers.RemoveFromArrayMaintainOrder(ref objectiveProgressRecords, j);
                                    }
                                    else
                                    {
                                        ++j;
                                    }
                                }
                                // The record goes to the back of the queue. If another change
                                // arrives first, say 3 to 4, the record (i, 3) replaces (i, 2), so
                                // the HUD then starts from 3.
                                Helpers.AddToArray(ref objectiveProgressRecords, new ObjectiveProgressRecord(i, previousValue));
                                previousObjectiveProgress[i] = currentValue;
                            }
                        }
                        else
                        {
                            previousObjectiveProgress.Add(i, currentValue);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns 0 when no count is stored, and for any objective type other than Primary or
    /// Secondary.
    /// </summary>
    int GetPreviousProgressValueIfAny(PlayerScoreTracking.ObjectiveType objectiveType, int objectiveId)
    {
        int previousProgress = 0;

        if (objectiveType == PlayerScoreTracking.ObjectiveType.Primary)
        {
            m_previousPrimaryObjectiveProgress.TryGetValue(objectiveId, out previousProgress);
        }
        else if (objectiveType == PlayerScoreTracking.ObjectiveType.Secondary)
        {
            m_previousSecondaryObjectiveProgress.TryGetValue(objectiveId, out previousProgress);
        }

        return previousProgress;
    }

    void ShowObjective(PlayerScoreTracking.ObjectiveType objectiveType, int objectiveId, int progress, bool inProgress)
    {
        m_completedObjectiveToShowType = objectiveType;
        m_completedObjectiveToShowId = objectiveId;
        m_completedObjectiveToShowProgress = progress;
        m_showingInProgress = inProgress;

        // The timer is reset so each callout gets its full window, even when it replaces another.
        m_timeObjectiveShownFor = 0.0f;
    }

    void ClearDisplayedObjective()
    {
        // m_showingInProgress is left untouched here, so ShowingCompletedObjective keeps reporting
        // the last callout's kind.
        m_completedObjectiveToShowType = PlayerScoreTracking.ObjectiveType.NumObjectiveTypes;
        m_completedObjectiveToShowId = -1;
        m_completedObjectiveToShowProgress = 0;

        m_timeObjectiveShownFor = 0.0f;
    }
}
