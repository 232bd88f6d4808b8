/*
 * Base for game phases that records, for each PlayerControls, the handle returned when an action
 * map is pushed, so the phase later pops exactly what it pushed. EnterPhase pushes the subclass's
 * map through the abstract PushActionMap, and ExitPhase pops every recorded map. Each controls
 * object holds at most one entry, so a second push is ignored until the first is popped.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class GameLogicPhase
{
    protected GameLogic m_gameLogic;
    public abstract void Update();
    /// <summary>
    /// The value is the handle from PushActiveMap, handed back to PopActiveMap.
    /// </summary>
    protected Dictionary<PlayerControls, long> m_actionMaps = new Dictionary<PlayerControls, long>();

    protected UserManager userManager
    {
        get
        {
            return (m_gameLogic != null) ? (m_gameLogic.UserManager) : (null);
        }
    }

    public GameLogicPhase(GameLogic logic)
    {
        m_gameLogic = logic;
    }

    public virtual void EnterPhase()
    {
        PushActionMap();
    }

    public virtual void ExitPhase()
    {
        PopActionMap();
    }
    
    protected abstract void PushActionMap();

    protected void PushActionMap(PlayerControls.ActionMap actionMap, int priority)
    {
		// Only local players get a map here.
		foreach (UserManager.Player player in userManager.GetPlayerEnumerator(UserManager.PlayerKind.Local))
		{
			PlayerControls playerControls = player.PlayerControls;
			if ((playerControls != null) && (!m_actionMaps.ContainsKey(playerControls)))
			{
				m_actionMaps.Add(playerControls, playerControls.PushActiveMap(actionMap, priority));
			}
		}
    }

	protected void PushActionMap(UserManager.Player player, PlayerControls.ActionMap actionMap, int priority)
	{
		if (player != null)
		{
			PushActionMap(actionMap, priority, player.PlayerControls);
		}
	}

    void PushActionMap(PlayerControls.ActionMap actionMap, int priority, PlayerControls playerControls)
    {
        if ((playerControls != null) && (!m_actionMaps.ContainsKey(playerControls)))
        {
            m_actionMaps.Add(playerControls, playerControls.PushActiveMap(actionMap, priority));
        }
    }

    /// <summary>
    /// Pops every recorded handle and clears the dictionary, so a repeated call does nothing.
    /// </summary>
    protected void PopActionMap()
    {
        foreach (KeyValuePair<PlayerControls, long> pair in m_actionMaps)
        {
            pair.Key.PopActiveMap(pair.Value);
        }
        m_actionMaps.Clear();
    }

    /// <summary>
    /// Removes only this controls' entry, so other players keep their maps.
    /// </summary>
    void PopActionMap(PlayerControls playerControls)
    {
        long mapIndex;
        if ((playerControls != null) && (m_actionMaps.TryGetValue(playerControls, out mapIndex)))
        {
            playerControls.PopActiveMap(mapIndex);
            m_actionMaps.Remove(playerControls);
        }
    }

	public void PopActionMap(UserManager.Player player)
	{
		if (player != null)
		{
			PopActionMap(player.PlayerControls);
		}
	}
}
