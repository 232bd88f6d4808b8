/*
 * A Selectable menu entry that carries a string value, a context object, its indicators and a
 * disabled flag. It registers with SelectableUIElementManager while enabled and reports its
 * screen-space centre and size through ISelectableUIElement. At Start it picks the widest
 * indicator RectTransform, or its own, as its area and finds a UI_CustomEventSystem on its context
 * object, either directly or through a redirector. For keyboard-and-mouse players, pointer enter
 * and exit select this option in the UI_ActionMenu given by MapActionMenuData and tell that menu
 * whether presses are allowed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_MenuOption : Selectable, ISelectableUIElement
{
    /// <summary>
    /// Index passed to the action menu's DirectlySelectOption when the pointer enters.
    /// </summary>
    public int m_ActionMenuMappingIndex { get; private set; }
    public string m_value;
    public GameObject m_contextGameObject;

    public UI_SelectionIndicator[] m_selectionIndicators;
    public bool m_disabled;

    public bool m_BypassAllowSelectionExecute;
    /// <summary>
    /// When true, the pointer leaving an enabled option also clears its highlight in the menu.
    /// </summary>
    public bool m_DeselectOnExit;
    private UI_ActionMenu m_ActionMenu;
    private RectTransform m_rectTransform;
   

    protected override void Start()
    {
        base.Start();

        if (m_selectionIndicators != null && m_selectionIndicators.Length > 0)
        {
            for (int i = 0; i < m_selectionIndicators.Length; ++i)
            {
                if (m_selectionIndicators[i] != null)
                {
                    var rt = m_selectionIndicators[i].GetComponent<RectTransform>();
                    if (rt != null)
                    {
                        // The widest indicator wins. With indicators 120 and 200 wide, the
                        // 200-wide one becomes the area used for position and extents.
                        if (m_rectTransform == null || rt.rect.size.x > m_rectTransform.rect.size.x)
                        {
                            m_rectTransform = rt;
                        }
                    }
                }
            }       
        }
        else
        {
            m_rectTransform = GetComponent<RectTransform>();
        }       

        if (m_contextGameObject != null)
        {
            // The context object either holds the event system itself or holds a redirector whose
            // m_ContextValue does.
            m_UICustomEventSystem = m_contextGameObject.GetComponent<UI_CustomEventSystem>();
        }
        if (m_UICustomEventSystem == null && m_contextGameObject != null)
        {
            UI_MenuOptionCustomEventRedirector redirector = m_contextGameObject.GetComponent<UI_MenuOptionCustomEventRedirector>();
            if (redirector != null)
            {
                m_UICustomEventSystem = redirector.m_ContextValue.GetComponent<UI_CustomEventSystem>();
            }
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        if (SelectableUIElementManager.Instance)
        {
            SelectableUIElementManager.Instance.Add(this);
        }
        else
        {
            Debug.LogError("Missing SelectableUIElementManager");
        }
    }

    protected override void OnDisable()
    {
        if (SelectableUIElementManager.Instance)
        {
            // Unregisters before base.OnDisable runs, in the reverse order of OnEnable.
            SelectableUIElementManager.Instance.Remove(this);
        }
        base.OnDisable();       
    }

    public bool m_selectableUIElementEnabled = true;
    public UI_CustomEventSystem m_UICustomEventSystem { get; private set; }
    bool ISelectableUIElement.SelectableUIElementEnabled()
    {
        // An option counts as selectable only while active, enabled, flagged as selectable and not
        // marked disabled.
        return enabled
            && gameObject != null
            && gameObject.activeInHierarchy
            && m_selectableUIElementEnabled
            && !m_disabled;
    }

    bool ISelectableUIElement.SelectableUIElementMouseActive()
    {
        // Mouse-active only when the player bound to the event system uses keyboard and mouse.
        if (m_UICustomEventSystem != null)
        {
            var pControl = UI_Controls_Helper.GetControlsForPlayer(m_UICustomEventSystem.m_playerNum, true);
            if (pControl != null && pControl.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse)
            {
                return true;
            }
        }

        return false;
    }

    Vector2 ISelectableUIElement.SelectableUIElementCenterPosition()
    {
        // The local rect centre is moved to world space, then to the screen with a null camera, as
        // used by screen-space overlay canvases.
        Vector2 localPosition = m_rectTransform.rect.center;
        // convert to screen space
        return RectTransformUtility.WorldToScreenPoint(null, m_rectTransform.TransformPoint(new Vector3(localPosition.x, localPosition.y, 0)));
    }

    Vector2 ISelectableUIElement.SelectableUIElementExtents()
    {
        // Gives the full width and height scaled by lossyScale, not half-sizes.
        return new Vector2(m_rectTransform.rect.size.x*m_rectTransform.lossyScale.x, m_rectTransform.rect.size.y* m_rectTransform.lossyScale.y);
    }   

    public void MapActionMenuData(UI_ActionMenu actionMenu, int actionMenuIndex)
    {        
        // Must be called before any pointer event, since both pointer handlers use m_ActionMenu.
        m_ActionMenu = actionMenu;
        m_ActionMenuMappingIndex = actionMenuIndex;
    }
   
    public void OnSelectableUIElementPointerEnter()
    {
        if (((m_UICustomEventSystem != null && m_UICustomEventSystem.AllowSelectionExecute(this) && m_UICustomEventSystem.m_playerNum != UserManager.PlayerNumber.Invalid) || m_BypassAllowSelectionExecute))
        {
            var pControl = UI_Controls_Helper.GetControlsForPlayer(m_UICustomEventSystem.m_playerNum, false);
            if (pControl != null)
            {
                if (pControl.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse)
                {
                    // The option is selected even when disabled, but presses are enabled only for
                    // an enabled option.
                    m_ActionMenu.DirectlySelectOption(m_ActionMenuMappingIndex);
                    if (!m_disabled)
                    {
                        m_ActionMenu.MouseStateChange(true);
                    }
                }
            }
        }
    }
    public void OnSelectableUIElementPointerExit()
    {
        if (((m_UICustomEventSystem != null && m_UICustomEventSystem.AllowSelectionExecute(this) && m_UICustomEventSystem.m_playerNum != UserManager.PlayerNumber.Invalid) || m_BypassAllowSelectionExecute))
        {
            var pControl = UI_Controls_Helper.GetControlsForPlayer(m_UICustomEventSystem.m_playerNum, false);
            if (pControl != null)
            {
                // Leaving a disabled option changes nothing, since entering it never enabled
                // presses.
                if (pControl.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse && !m_disabled)
                {
                    m_ActionMenu.MouseStateChange(false);
                    if (m_DeselectOnExit)
                    {
                        m_ActionMenu.OnOptionDeselected(this);
                    }
                }
            }
        }
    }
}
