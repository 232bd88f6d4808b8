using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Grid menu that shows a window of m_gridXSize by m_gridYSize options and scrolls vertically when
/// there are more options than cells.
/// </summary>
public class UI_GridActionMenu : UI_ActionMenu
{
    // Delegate and populated used to dynamically create the menu options.
    public delegate void PopulateDelegate(UI_GridActionMenu menu, UI_MenuOption[] menuOptions, int selectedIndex);

    // Grid size.
    public int m_gridXSize;
    public int m_gridYSize;

    // The menu will attempt to populate itself with this function as the user scrolls through the menu options. 
    private PopulateDelegate m_populateDelegate;

    private int m_optionCount;

    private int m_colHeight;

    private int m_yScrolling;

    private int[] m_indexToOptionMapping;

    public int OptionCount
    {
        set
        {
            m_optionCount = value;            
            // Setting the count rebuilds the cell-to-option mapping, which also resets the scroll
            // when every option fits.
            BuildOptionToIndexMapping();
        }

        get
        {
            return m_optionCount;
        }
    }

    public int[] OptionToIndexMapping
    {
        get
        {
            return m_indexToOptionMapping;
        }
    }

    protected override void InitSelectionButtons()
    {
        if (m_selectionButtons == null || m_selectionButtons.Length == 0)
        {
            m_selectionButtons = new SelectionButton[4];
            m_selectionButtons[0] = new SelectionButton("GUIDPadX", SelectionButtonType.Axis, PlayerControls.ActionType.Pressed, 0.0f);
            m_selectionButtons[1] = new SelectionButton("GUILeftStickX", SelectionButtonType.Axis, PlayerControls.ActionType.Held, 0.2f);
            m_selectionButtons[2] = new SelectionButton("GUIDPadY", SelectionButtonType.Axis, PlayerControls.ActionType.Pressed, 0.0f);
            m_selectionButtons[3] = new SelectionButton("GUILeftStickY", SelectionButtonType.Axis, PlayerControls.ActionType.Held, 0.2f);
        }
        else
        {
            foreach (SelectionButton sb in m_selectionButtons)
            {
                sb.SetActionFromButtonString();
            } 
        }
    }

    /// <summary>
    /// With a populate delegate the delegate refills the options for the current scroll; without
    /// one the mapping is rebuilt from the option array length.
    /// </summary>
    public void ForceRefresh()
    {
        if (m_populateDelegate != null)
        {
            m_populateDelegate(this, menuOptions, selectedIndex);
        }
        else
        {
            OptionCount = menuOptions.Length;
        }
    }

    // Simply call our base method but also refresh the menu on OnEnable. This ensures it is populated.
    protected override void OnEnable()
    {
        base.OnEnable();
        ForceRefresh();
    }

    // Select a new menu option depending on which input action button was passed in and whether we're asking to increase or decrease the index.
    protected override int GetNewSelectedIndex(bool increase, PlayerControls.ActionMapEntry selectionButton)
    {
        if (selectionButton == PlayerControls.ActionMapEntry.GUIDPadX || selectionButton == PlayerControls.ActionMapEntry.GUILeftStickX)
        {
            // Grid index is row-major, so the column is the remainder; with m_gridXSize 3, index 5
            // is column 2, row 1.
            int currentColumn = selectedIndex % m_gridXSize;

            if (increase)
            {
                // Check we're in the grid.
                if (currentColumn < m_gridXSize - 1)
                {
                    int gridSize = m_gridXSize * m_gridYSize;
                    int newIndex = selectedIndex + 1;

                    // Moving right stops at the last column and never wraps to the next row.
                    return newIndex < gridSize && IndexIsSelectable(newIndex) ? newIndex : selectedIndex;
                }
                else
                {
                    return selectedIndex;
                }
            }
            else
            {
                if (currentColumn > 0)
                {
                    int newIndex = selectedIndex - 1;

                    if (IndexIsSelectable(newIndex))
                    {
                        return newIndex;
                    }
                }
                
                return selectedIndex;
            }
        }
        else if (selectionButton == PlayerControls.ActionMapEntry.GUIDPadY || selectionButton == PlayerControls.ActionMapEntry.GUILeftStickY)
        {
            int currentRow = selectedIndex / m_gridXSize;

            if (increase)
            {
                // On the bottom visible row, moving down scrolls the window by one row instead of
                // moving the cursor, as long as more rows exist below.
                if (currentRow == m_gridYSize - 1)
                {
                    // With 10 options and 3 columns m_colHeight is 4, so a 2-row grid can scroll
                    // until m_yScrolling reaches 2.
                    if (m_yScrolling + m_gridYSize < m_colHeight && m_indexToOptionMapping[selectedIndex] + m_gridXSize < m_optionCount)
                    {
                        ++m_yScrolling;
                        ForceRefresh();
                    }
                    // The index stays the same because the content moved under it.
                    return selectedIndex;
                }
                else
                {
                    int gridSize = m_gridXSize * m_gridYSize;
                    int newIndex = selectedIndex + m_gridXSize;
                    if (newIndex < gridSize && IndexIsSelectable(newIndex))
                    {
                        return newIndex;
                    }
                    return selectedIndex;
                }
            }
            else
            {
                if (currentRow == 0)
                {
                    // Scrolling up is allowed only while the window is not already at the top.
                    if (m_yScrolling > 0)
                    {
                        --m_yScrolling;
                        ForceRefresh();
                    }
                    return selectedIndex;
                }

                int newIndex = selectedIndex - m_gridXSize;
                if (IndexIsSelectable(newIndex))
                {
                    return newIndex;
                }                

                return selectedIndex;
            }
        }

        Debug.LogError("Grid menu given selectionButton other than GUIDPadX, GUILeftStickX, GUIDPadY or GUILeftStickY. Don't know how to handle this.", this);
        return selectedIndex;
    }

    bool IndexIsSelectable(int index)
    {
        // Cells outside the grid are never selectable; in-grid cells take the disabled flag of
        // their own menu option, and a cell mapped past the last option is empty.
        if (index >= 0 && index < m_indexToOptionMapping.Length && index < menuOptions.Length)
        {
            return m_indexToOptionMapping[index] < m_optionCount && !menuOptions[index].m_disabled;
        }

        return false;
    }

    public void SetPopulateDelegate(PopulateDelegate d)
    {        
        if (m_populateDelegate != null)
        {           
            // Only one populate delegate is kept; a second call replaces the first.
            Debug.LogWarning("UI_GridActionMenu setting a populate delegate when we already have one. Previous delegate will be overwritten.");
        }

        m_populateDelegate = d;
    }



    // We aren't going to accommodate the entire set of menu options on the grid at once, especially if there's enough to require some kind of scrolling,
    // so we need to map menu option indices to items on the grid. Mapping will start at (0, 0) and fill in row by row until every grid index has a 1-1 mapping.
    // Any remaining menu options will be mapped by wrapping back around to (0, 0) and adding onto each grid index's current mapping. So (0, 0), which was initially
    // mapped to option 0, has options 0, n, and 2n mapped to it if m_gridXSize * m_gridYSize = n. As the user scrolls vertically the available mapping shifts so we
    // must ensure that we can be called or re-call BuildOptionToIndexMapping when this is required.
    // We assume the list will ALWAYS be consecutive. If we shift and there are nothing but null options in one of our columns we just stick with our previous y-scroll.
    void BuildOptionToIndexMapping()
    {
        int gridSize = m_gridXSize * m_gridYSize;

        // The mapping always has one entry per grid cell, even when there are fewer options.
        m_indexToOptionMapping = new int[gridSize];        

        if (m_optionCount <= gridSize)
        {
            // When everything fits the grid does not scroll, so any previous scroll offset is
            // dropped.
            m_colHeight = m_gridYSize;
            m_yScrolling = 0;
            for (int index = 0; index < gridSize; ++index)
            {
                m_indexToOptionMapping[index] = index;
            }
        }
        else
        {
            // Column height is the number of rows needed for all options; 10 options over 3
            // columns gives ceil(3.33) = 4.
            m_colHeight = (int)Math.Ceiling((float)m_optionCount / (float)m_gridXSize);

            int gridIndex = 0;
            for (int y = 0; y < m_gridYSize; ++y)
            {
                for (int x = 0; x < m_gridXSize; ++x)
                {
                    // Each cell maps to the option in its row shifted down by m_yScrolling rows;
                    // with 3 columns and a scroll of 1, cell 0 maps to option 3.
                    m_indexToOptionMapping[gridIndex] = x + (m_gridXSize * (y + m_yScrolling));
                    ++gridIndex;
                }
            }
        }
    }
}
