/*
 * Shows the menu options as a rotating strip of five slots, where slot i displays the text of
 * option m_slotEntryIndices[i]. Start caches the slot components and the text of each option, then
 * writes the text into the slots once. IncreaseSelection and DecreaseSelection shift every slot's
 * index by one with wraparound, start the slot animations and set a waiting flag. Presses that
 * arrive while waiting are queued. Once all slots report that they have finished, Update rewrites
 * the text, clears the flag and replays the oldest queued press.
 */
using UnityEngine;
using System.Collections.Generic;

public class UI_CarouselActionMenu : UI_ActionMenu
{
    /// <summary>
    /// Serialized, so the inspector can change the length, but Start reads exactly NumSlots entries
    /// from it.
    /// </summary>
    [SerializeField]
    GameObject[] m_slotsObjs= new GameObject[(int)Slot.NumSlots];

	private string[] m_menuOptionsText;

    /// <summary>
    /// Parallel to m_slotEntryIndices and both indexed by Slot: m_slots holds each slot's component
    /// and m_slotEntryIndices the option index it shows.
    /// </summary>
    private UI_CarouselSlot[] m_slots = new UI_CarouselSlot[(int)Slot.NumSlots]; 
    private int[] m_slotEntryIndices = new int[(int)Slot.NumSlots];

    /// <summary>
    /// True from a selection step until every slot has finished animating. While it is set,
    /// selection steps are queued instead of applied.
    /// </summary>
    private bool m_waitingForAnimationFinish = false;
    
    /// <summary>
    /// Presses held back during an animation, replayed oldest first.
    /// </summary>
    private List<DelayedSelection> m_selectionChangeQueue = new List<DelayedSelection>();

    /// <summary>
    /// NumSlots is the count of slots (5), not a slot, and sizes every per-slot array.
    /// </summary>
    enum Slot
    {
        Leftmost,
        LeftOfCentre,
        Centre,
        RightOfCentre,
        Rightmost,
        NumSlots
    }



	protected override void Start()
	{
        base.Start();

        for(int i = 0; i < (int)Slot.NumSlots; ++i)
        {
            // Wraps so that a menu with fewer options than slots repeats entries; with 3 options
            // the slots start on 0,1,2,0,1.
            m_slotEntryIndices[i] = i % menuOptions.Length;
            
            // Seemed unsafe to do stuff with the GameObjects before we're certain Awake has been called.
            m_slots[i] = m_slotsObjs[i].GetComponent<UI_CarouselSlot>();
        }

		// An entry stays null when its option has no Text component, and that null is what would
		// reach SetText.
		m_menuOptionsText = new string[menuOptions.Length];

		for (int idx = 0; idx < menuOptions.Length; ++idx)
		{
			UnityEngine.UI.Text optionText = menuOptions[idx].gameObject.GetComponent<UnityEngine.UI.Text>();
			if (optionText != null)
			{
				m_menuOptionsText[idx] = optionText.text;
			}
			else
			{
				Debug.LogError("CarouselActionMenu had a menu option on a gameobject without a text component. We don't handle non-text options yet.");
			}
		}

        // Initial text write. After this, text is written only when animations settle, in Update.
        FixupEntryText();
    }

	protected override void InitSelectionButtons()
	{
		// Without configured buttons, two axis bindings are supplied: the D-pad X axis on press
		// and the left stick X axis while held. Configured buttons instead resolve their actions
		// from their button strings.
		if (m_selectionButtons == null || m_selectionButtons.Length == 0)
		{
            m_selectionButtons = new UI_SelectionGroup.SelectionButton[2];
			m_selectionButtons[0] = new UI_SelectionGroup.SelectionButton("GUIDPadX", UI_SelectionGroup.SelectionButtonType.Axis, PlayerControls.ActionType.Pressed);
			m_selectionButtons[1] = new UI_SelectionGroup.SelectionButton("GUILeftStickX", UI_SelectionGroup.SelectionButtonType.Axis, PlayerControls.ActionType.Held, 0.3f);
		}
		else
		{
			foreach (UI_SelectionGroup.SelectionButton selectionButton in m_selectionButtons)
			{
				selectionButton.SetActionFromButtonString();
			}
		}
	}

	void Update()
	{
        if (m_waitingForAnimationFinish)
        {
            // ANDs over every slot, so any slot still moving keeps the menu waiting.
            bool animationFinished = true;
            foreach (UI_CarouselSlot slot in m_slots)
            {
                animationFinished &= slot.HasFinishedAnimating();
            }
            
            if (animationFinished)
            {
                // Technically we could just always fixup text, but it avoids a dubious check inside the behaviour.
                FixupEntryText();

                m_waitingForAnimationFinish = false;

                // Replays only one queued press. That call sets the waiting flag again, so the
                // rest wait for the next animation to finish.
                if(m_selectionChangeQueue.Count != 0)
                {
                    DelayedSelection nextSelection = m_selectionChangeQueue[0];
                    if(nextSelection.m_increase)
                    {
                        IncreaseSelection(nextSelection.m_selectionButton);
                    }
                    else
                    {
                        DecreaseSelection(nextSelection.m_selectionButton);
                    }

                    // Removed only after replaying. The flag was cleared first, so the replayed
                    // call is applied rather than queued again.
                    m_selectionChangeQueue.RemoveAt(0);
                }
            }
        }
	}

	public override void IncreaseSelection(PlayerControls.ActionMapEntry selectionButton)
	{
        // The step is deferred with its direction and replayed by Update once the current
        // animation ends.
        if (m_waitingForAnimationFinish)
        {
            m_selectionChangeQueue.Add(new DelayedSelection(selectionButton, true));

            return;
        }

		base.IncreaseSelection(selectionButton);
        // Every slot advances by one and wraps to 0 at the option count; with 3 options, indices
        // 0,1,2,0,1 become 1,2,0,1,2.
        for (int i = 0; i < (int)Slot.NumSlots; ++i)
        {
            m_slotEntryIndices[i]++;
            if (m_slotEntryIndices[i] == this.menuOptions.Length)
            {
                m_slotEntryIndices[i] = 0;
            }
        }
        
        // Text is not updated here; FixupEntryText runs only after the animation completes.
        foreach (UI_CarouselSlot slot in m_slots)
        {
            slot.IncreaseSelection();
        }

        m_waitingForAnimationFinish = true;
	}

	public override void DecreaseSelection(PlayerControls.ActionMapEntry selectionButton)
	{
        if (m_waitingForAnimationFinish)
        {
            m_selectionChangeQueue.Add(new DelayedSelection(selectionButton, false));

            return;
        }

		base.DecreaseSelection(selectionButton);
        for (int i = 0; i < (int)Slot.NumSlots; ++i)
        {
            m_slotEntryIndices[i]--;
            // Wraps below zero to the last option; with 3 options, indices 0,1,2,0,1 become
            // 2,0,1,2,0.
            if (m_slotEntryIndices[i] < 0)
            {
                m_slotEntryIndices[i] = this.menuOptions.Length - 1;
            }
        }

        foreach (UI_CarouselSlot slot in m_slots)
        {
            slot.DecreaseSelection();
        }

        m_waitingForAnimationFinish = true;
	}

    /// <summary>
    /// One deferred press: the button that caused it and whether it moves the selection up or down.
    /// </summary>
    private class DelayedSelection
    {
        public PlayerControls.ActionMapEntry m_selectionButton;
        public bool m_increase;

        public DelayedSelection(PlayerControls.ActionMapEntry button, bool increase)
        {
            m_selectionButton = button;
            m_increase = increase;
        }
    }

    /// <summary>
    /// Writes each slot's cached option text, looked up through its entry index. It runs at Start
    /// and once each animation finishes.
    /// </summary>
    private void FixupEntryText()
    {
        for (int i = 0; i < (int)Slot.NumSlots; ++i)
        {
            m_slots[i].SetText(m_menuOptionsText[m_slotEntryIndices[i]]);
        }
    }
}
