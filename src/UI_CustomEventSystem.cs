/*
 * Gives one player their own UI selection: it gathers every Selectable under this object, keeps a
 * single current item, and turns that player's controller input into select, deselect, submit and
 * cancel events sent through ExecuteEvents. Start builds the D-pad and left-stick axis entries
 * and, if a player number is already known, sets the initial input delay; SetPlayerNumber does
 * this when the number arrives later. On a joystick, each Update first gives input to a selected
 * UI_SelectionGroup and to any persistent groups, which may claim either axis; plain directional
 * navigation runs only when no group is selected. SetSelection sends deselect to the old item and
 * select to the new one, and records whether the new item is a selection group. Accept and back
 * then reach the current item as submit or cancel.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_CustomEventSystem : MonoBehaviour, UI_IPlayerNumberDependent
{
	/// <summary>
	/// Update does nothing while this is not a valid player number.
	/// </summary>
	public UserManager.PlayerNumber m_playerNum = UserManager.PlayerNumber.Invalid;
	/// <summary>
	/// Includes inactive children; filled once by InitialiseStuff and used as the candidate set for
	/// directional search.
	/// </summary>
	private Selectable[] m_selectables;
	/// <summary>
	/// When left empty in the Inspector, InitialiseStuff fills it with the first enabled child
	/// selectable.
	/// </summary>
	[SerializeField] private Selectable m_firstSelectedItem;
	private Selectable m_currentSelectedItem;
	private Selectable m_lastSelectedItem;
	/// <summary>
	/// Non-null only while the current item is a UI_SelectionGroup; joystick input then goes to
	/// that group instead of plain navigation.
	/// </summary>
	private UI_SelectionGroup m_selectionGroup;
	
	/// <summary>
	/// Caches each selectable's RectTransform so a directional search needs no GetComponent calls.
	/// </summary>
	private Dictionary<Selectable, RectTransform> m_rectTransforms = new Dictionary<Selectable, RectTransform>();
	
	/// <summary>
	/// Two entries per axis, built in Start: the D-pad acts on Pressed with no repeat delay, and
	/// the left stick acts on Held with a 0.2 second repeat.
	/// </summary>
	private UI_SelectionGroup.SelectionButton[] m_xAxisButtons;
	private UI_SelectionGroup.SelectionButton[] m_yAxisButtons;
	
	private bool m_processButtons = true;
	/// <summary>
	/// Update needs this and the current state both false, so input stays ignored for one more
	/// frame after a notification closes.
	/// </summary>
	private bool m_notificationShowingLastUpdate;
	
	/// <summary>
	/// A set, so adding the same group twice has no extra effect.
	/// </summary>
	private HashSet<UI_SelectionGroup> m_persistentInputSelectionGroups = new HashSet<UI_SelectionGroup>();
	
	/// <summary>
	/// Unscaled time before which Axis entries of selection groups are ignored.
	/// </summary>
	private float m_axisCanInputTime;
	private bool m_hasSetupInputDelay;
	
	/// <summary>
	/// Called before Start, SetupInputDelay does nothing because the axis arrays are still null,
	/// and the flag stays false; Start then sets up the delay once the number is valid.
	/// </summary>
	void UI_IPlayerNumberDependent.SetPlayerNumber( UserManager.PlayerNumber playerNumber )
	{
		m_playerNum = playerNumber;
		if ( !m_hasSetupInputDelay )
		{
			SetupInputDelay();
		}
	}
	
	/// <summary>
	/// Set by OnApplicationQuit so that OnDisable skips the deselect pass during shutdown.
	/// </summary>
	public bool isApplicationQuitting { get; set; }
	
	
	
	/// <summary>
	/// OnEnable has already run Enable before Start, so the deselect and first-selection pass runs
	/// a second time here.
	/// </summary>
	private void Start()
	{
		InitialiseStuff();
		Enable();
		
		m_xAxisButtons = new UI_SelectionGroup.SelectionButton[2];
		m_yAxisButtons = new UI_SelectionGroup.SelectionButton[2];
		
		m_xAxisButtons[0] = new UI_SelectionGroup.SelectionButton("GUIDPadX", UI_SelectionGroup.SelectionButtonType.Axis, PlayerControls.ActionType.Pressed, 0.0f);
		m_xAxisButtons[1] = new UI_SelectionGroup.SelectionButton("GUILeftStickX", UI_SelectionGroup.SelectionButtonType.Axis, PlayerControls.ActionType.Held, 0.2f);
		m_yAxisButtons[0] = new UI_SelectionGroup.SelectionButton("GUIDPadY", UI_SelectionGroup.SelectionButtonType.Axis, PlayerControls.ActionType.Pressed, 0.0f);
		m_yAxisButtons[1] = new UI_SelectionGroup.SelectionButton("GUILeftStickY", UI_SelectionGroup.SelectionButtonType.Axis, PlayerControls.ActionType.Held, 0.2f);
		
		if ( m_playerNum != UserManager.PlayerNumber.Invalid )
		{
			SetupInputDelay();
		}
	}
	
	/// <summary>
	/// When a direction is already pushed past 0.5 as the player is assigned, the delay is set half
	/// a second ahead: at unscaledTime 10 with the stick at 0.8, groups accept axis input only
	/// after 10.5. The delay gates ProcessInputForSelectionGroup only, not plain navigation.
	/// </summary>
	private void SetupInputDelay()
	{
		if ( m_xAxisButtons != null && m_yAxisButtons != null )
		{
			m_axisCanInputTime = Time.unscaledTime;
			
			if ( CheckAxisPress( m_xAxisButtons ) || CheckAxisPress( m_yAxisButtons ) )
			{
				m_axisCanInputTime = Time.unscaledTime + 0.5f;
			}
			
			m_hasSetupInputDelay = true;
		}
	}
	
	/// <summary>
	/// Returns true at the first Axis entry reading outside ±0.5, and false when the player has no
	/// controls.
	/// </summary>
	private bool CheckAxisPress( UI_SelectionGroup.SelectionButton[] axis )
	{
		PlayerControls controls = UI_Controls_Helper.GetControlsForPlayer( m_playerNum, true );
		if ( controls != null )
		{
			for ( int i = 0; i < axis.Length; i++ )
			{
				float value = controls.GetValue( axis[i].Action, axis[i].m_actionType, PlayerControls.CallingContext.Detect );
				switch( axis[i].m_selectionButtonType )
				{
					case UI_SelectionGroup.SelectionButtonType.Axis:
					{
						if ( value < -0.5f || value > 0.5f )
						{
							return true;
						}
						break;
					}
				}
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// The scan and rect cache are built on the first call only; later calls only retry finding a
	/// first item while none is set.
	/// </summary>
	private void InitialiseStuff()
	{
		if( m_selectables == null )
		{
		    m_selectables = GetComponentsInChildren<Selectable>( true );
			
			m_rectTransforms.Clear();
			
			for( int i = 0; i < m_selectables.Length; i++ )
			{
				m_rectTransforms.Add( m_selectables[i], m_selectables[i].GetComponent<RectTransform>() );
			}
		}
		if( m_firstSelectedItem == null )
		{
			m_firstSelectedItem = FindFirstActiveItem();
		}
	}
	
	void OnEnable()
	{
		Enable();
    }
	
	/// <summary>
	/// Every enabled child gets a deselect before the first item is selected, so no child is left
	/// marked selected from earlier.
	/// </summary>
	private void Enable()
	{
		InitialiseStuff();
		
		for( int i = 0; i < m_selectables.Length; i++ )
		{
		    if( SelectableIsEnabled( m_selectables[i] ) )
		    {
		        ExecuteEvents.Execute( m_selectables[i].gameObject, new BaseEventData( EventSystem.current ), ExecuteEvents.deselectHandler );
		    }
		}
		
		SetSelection( m_firstSelectedItem );
	}

	/// <summary>
	/// The current item is left as it is; the next Enable selects the first item again.
	/// </summary>
	void OnDisable()
	{
		if( isApplicationQuitting )
		{
			return;
		}
		
		InitialiseStuff();

		for( int i = 0; i < m_selectables.Length; i++ )
		{
		    if( SelectableIsEnabled( m_selectables[i] ) )
		    {
		        ExecuteEvents.Execute( m_selectables[i].gameObject, new BaseEventData( EventSystem.current ), ExecuteEvents.deselectHandler );
		    }
		}
	}
	
	public void OnApplicationQuit()
	{
		isApplicationQuitting = true;
	}
	
	/// <summary>
	/// True only when the component is enabled and active, its GameObject is itself active, and it
	/// is interactable.
	/// </summary>
	private bool SelectableIsEnabled( Selectable s )
	{
		if( !s.enabled || !s.IsActive() || !s.gameObject.activeSelf || !s.IsInteractable() )
		{
			return false;
		}
		
		return true;
	}
	
	void Update()
	{
		if( !m_playerNum.IsValid() )
		{
			return;
		}
		
		bool notificationShowing = UI_NotificationSystem.IsNotificationShowing();
		bool notificationShowingLastUpdate = m_notificationShowingLastUpdate;
		m_notificationShowingLastUpdate = notificationShowing;
		// Notification state is read every frame even when input is skipped, so the previous-frame
		// value stays current.
		if ( m_processButtons && !notificationShowing && !notificationShowingLastUpdate )
		{
			// Nothing can react without a current item or a persistent group.
			if ( m_currentSelectedItem != null || m_persistentInputSelectionGroups.Count > 0 )
			{
				PlayerControls controls = UI_Controls_Helper.GetControlsForPlayer( m_playerNum, true );
				if ( controls != null )
				{
					bool defaultInput = false;
					
					switch ( controls.deviceCategory )
					{
						case PlayerControls.DeviceCategory.Joystick:
						{
							bool overideXAxisInput = false;
							bool overideYAxisInput = false;
	
							float currentTime = Time.unscaledTime;
							// Groups OR into the override flags, so any one group claiming an axis
							// blocks plain navigation on that axis for this frame.
							if ( m_selectionGroup != null )
							{
								ProcessInputForSelectionGroup( m_selectionGroup, controls, currentTime, ref overideXAxisInput, ref overideYAxisInput );
							}
							
							foreach ( UI_SelectionGroup persistentInputSelectionGroup in m_persistentInputSelectionGroups )
							{
								ProcessInputForSelectionGroup( persistentInputSelectionGroup, controls, currentTime, ref overideXAxisInput, ref overideYAxisInput );
							}
							
							bool moved = false;
							
							// Plain navigation checks x first and y only when x did not move, so a
							// diagonal push moves horizontally.
							if ( m_selectionGroup == null )
							{
								if ( !overideXAxisInput )
								{
									for ( int i = 0; i < m_xAxisButtons.Length; i++ )
									{
										// Each entry has its own repeat timer: with the stick's
										// 0.2 delay and a move at 5.0, the next move can come at
										// 5.2; the D-pad's zero delay allows a move on each press.
										if ( currentTime - m_xAxisButtons[i].m_lastPressedTime >= m_xAxisButtons[i].m_repeatDelay )
										{
											float value = controls.GetValue( m_xAxisButtons[i].Action, m_xAxisButtons[i].m_actionType, PlayerControls.CallingContext.Detect );
											switch( m_xAxisButtons[i].m_selectionButtonType )
											{
												case UI_SelectionGroup.SelectionButtonType.Axis:
												{
													// Negative x goes left; on y, positive goes up
													// through selectOnUp in SelectInDirection.
													if ( value < -0.5f )
													{
														SelectInDirection( -1.0f, 0.0f );
														m_xAxisButtons[i].m_lastPressedTime = currentTime;
														moved = true;
													}
													else if ( value > 0.5f )
													{
														SelectInDirection( 1.0f, 0.0f );
														m_xAxisButtons[i].m_lastPressedTime = currentTime;
														moved = true;
													}
													break;
												}
												// The entries built in Start are all Axis type, so
												// these cases act only if other entries are
												// supplied.
												case UI_SelectionGroup.SelectionButtonType.Increase:
												{
													if ( value > 0.1f )
													{
														SelectInDirection( 1.0f, 0.0f );
														m_xAxisButtons[i].m_lastPressedTime = currentTime;
														moved = true;
													}
													break;
												}
												case UI_SelectionGroup.SelectionButtonType.Decrease:
												{
													if ( value > 0.1f )
													{
														SelectInDirection( -1.0f, 0.0f );
														m_xAxisButtons[i].m_lastPressedTime = currentTime;
														moved = true;
													}
													break;
												}
											}
										}
									}
								}
								
								if ( !moved && !overideYAxisInput )
								{
									for ( int i = 0; i < m_yAxisButtons.Length; i++ )
									{
										if ( currentTime - m_yAxisButtons[i].m_lastPressedTime >= m_yAxisButtons[i].m_repeatDelay )
										{
											float value = controls.GetValue( m_yAxisButtons[i].Action, m_yAxisButtons[i].m_actionType, PlayerControls.CallingContext.Detect );
											switch( m_yAxisButtons[i].m_selectionButtonType )
											{
												case UI_SelectionGroup.SelectionButtonType.Axis:
												{
													if ( value < -0.5f )
													{
														SelectInDirection( 0.0f, -1.0f );
														m_yAxisButtons[i].m_lastPressedTime = currentTime;
														moved = true;
													}
													else if ( value > 0.5f )
													{
														SelectInDirection( 0.0f, 1.0f );
														m_yAxisButtons[i].m_lastPressedTime = currentTime;
														moved = true;
													}
													break;
												}
												case UI_SelectionGroup.SelectionButtonType.Increase:
												{
													if ( value > 0.1f )
													{
														SelectInDirection( 0.0f, 1.0f );
														m_yAxisButtons[i].m_lastPressedTime = currentTime;
														moved = true;
													}
													break;
												}
												case UI_SelectionGroup.SelectionButtonType.Decrease:
												{
													if ( value > 0.1f )
													{
														SelectInDirection( 0.0f, -1.0f );
														m_yAxisButtons[i].m_lastPressedTime = currentTime;
														moved = true;
													}
													break;
												}
											}
										}
									}
								}
							}
							
							// moved is set only by plain navigation, so with a selection group
							// current, accept and back still reach the current item.
							if ( !moved && m_currentSelectedItem != null )
							{
								defaultInput |= true;
							}
							break;
						}
						
						// Keyboard and mouse get no navigation here, only accept and back.
						case PlayerControls.DeviceCategory.KeyboardMouse:
						{
							if ( m_currentSelectedItem != null )
							{
								defaultInput |= true;
							}
							break;
						}
					}
					
					if ( defaultInput )
					{
						// Accept wins when both are pressed in the same frame; UI_CustomEventData
						// carries the player number to the handlers.
						if ( controls.GetValue( PlayerControls.ActionMapEntry.GUIAccept, PlayerControls.ActionType.Pressed, PlayerControls.CallingContext.Detect ) > 0.0f )
						{
							ExecuteEvents.Execute( m_currentSelectedItem.gameObject, new UI_CustomEventData( EventSystem.current, m_playerNum ), ExecuteEvents.submitHandler );
						}
						else if ( controls.GetValue( PlayerControls.ActionMapEntry.GUIBack, PlayerControls.ActionType.Pressed, PlayerControls.CallingContext.Detect ) > 0.0f )
						{
							ExecuteEvents.Execute( m_currentSelectedItem.gameObject, new UI_CustomEventData( EventSystem.current, m_playerNum ), ExecuteEvents.cancelHandler );
						}
					}
				}
				else if ( m_currentSelectedItem != null )
				{
					PlayerControls.DeviceType result = PlayerControls.ButtonPressed( PlayerControls.Buttons.Accept );
					if ( result != PlayerControls.DeviceType.Unset )
					{
						ExecuteEvents.Execute( m_currentSelectedItem.gameObject, new UI_CustomEventData( EventSystem.current, m_playerNum ), ExecuteEvents.submitHandler );
					}
					else
					{
						result = PlayerControls.ButtonPressed( PlayerControls.Buttons.Cancel );
						if ( result != PlayerControls.DeviceType.Unset )
						{
							ExecuteEvents.Execute( m_currentSelectedItem.gameObject, new UI_CustomEventData( EventSystem.current, m_playerNum ), ExecuteEvents.cancelHandler );
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Each button has its own repeat timer, and its last-pressed time moves only when it acts.
	/// Axis entries also wait for m_axisCanInputTime. Y actions are negated first, so a left stick
	/// Y of 0.8 becomes -0.8 and calls DecreaseSelection. Increase and Decrease buttons act on any
	/// value above 0.1.
	/// </summary>
	private void ProcessInputForSelectionGroup( UI_SelectionGroup selectionGroup, PlayerControls controls, float currentTime, ref bool overideXAxisInput, ref bool overideYAxisInput )
	{
		overideXAxisInput |= selectionGroup.OverrideXAxisInput();
		overideYAxisInput |= selectionGroup.OverrideYAxisInput();
		
		UI_SelectionGroup.SelectionButton[] selectionButtons = selectionGroup.GetSelectionButtons();
		if ( selectionButtons != null )
		{
			for ( int i = 0; i < selectionButtons.Length; i++ )
			{
				if ( currentTime - selectionButtons[i].m_lastPressedTime >= selectionButtons[i].m_repeatDelay )
				{
					float value = controls.GetValue( selectionButtons[i].Action, selectionButtons[i].m_actionType, PlayerControls.CallingContext.Detect );
					switch( selectionButtons[i].m_selectionButtonType )
					{
						case UI_SelectionGroup.SelectionButtonType.Axis:
						{
							if ( currentTime > m_axisCanInputTime )
							{
								switch ( selectionButtons[i].Action )
								{	
									case PlayerControls.ActionMapEntry.GUILeftStickY:
									case PlayerControls.ActionMapEntry.GUIRightStickY:
									case PlayerControls.ActionMapEntry.GUIDPadY:
									{
										value *= -1.0f;
										break;
									}
									
									default:
									{
										break;
									}
								}
							
								if ( value < -0.5f )
								{
									selectionGroup.DecreaseSelection( selectionButtons[i].Action );
									selectionButtons[i].m_lastPressedTime = currentTime;
								}
								else if ( value > 0.5f )
								{
									selectionGroup.IncreaseSelection( selectionButtons[i].Action );
									selectionButtons[i].m_lastPressedTime = currentTime;
								}
							}
							break;
						}
						case UI_SelectionGroup.SelectionButtonType.Increase:
						{
							if ( value > 0.1f )
							{
								selectionGroup.IncreaseSelection( selectionButtons[i].Action );
								selectionButtons[i].m_lastPressedTime = currentTime;
							}
							break;
						}
						case UI_SelectionGroup.SelectionButtonType.Decrease:
						{
							if ( value > 0.1f )
							{
								selectionGroup.DecreaseSelection( selectionButtons[i].Action );
								selectionButtons[i].m_lastPressedTime = currentTime;
							}
							break;
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Automatic mode, or no current item, uses the geometric search; Horizontal and Vertical keep
	/// only their own axis and drop the other; any other mode follows the selectOn links. With no
	/// current item the search returns without selecting anything.
	/// </summary>
	private void SelectInDirection( float dx, float dy )
	{
		Selectable current = m_currentSelectedItem;
		if( current == null || current.navigation.mode == Navigation.Mode.Automatic )
		{
			SelectInDirectionSearch( dx, dy );
		}
		else if( current.navigation.mode == Navigation.Mode.Horizontal )
		{
			if( dx != 0 )
			{
				SelectInDirectionSearch( dx, 0 );
			}
		}
		else if( current.navigation.mode == Navigation.Mode.Vertical )
		{
			if( dy != 0 )
			{
				SelectInDirectionSearch( 0, dy );
			}
		}
		else
		{
			if( dx > 0 )
			{
				if( current.navigation.selectOnRight != null )
				{
					SetSelection( current.navigation.selectOnRight );
				}
			}
			else if( dx < 0 )
			{
				if( current.navigation.selectOnLeft != null )
				{
					SetSelection( current.navigation.selectOnLeft );
				}
			}
			else if( dy > 0 )
			{
				if( current.navigation.selectOnUp != null )
				{
					SetSelection( current.navigation.selectOnUp );
				}
			}
			else if( dy < 0 )
			{
				if( current.navigation.selectOnDown != null )
				{
					SetSelection( current.navigation.selectOnDown );
				}
			}
		}
	}
	
	/// <summary>
	/// dir is the move direction turned by the current item's rotation, and dir2 is perpendicular
	/// to it. Only enabled items ahead of the current one (positive forward projection) score, by
	/// the length of their (forward, sideways) pair. Moving right from (0,0), an item at (100,0)
	/// scores 100 and one at (50,80) about 94.3, so the second wins. Items that do not score keep
	/// infinity and sort last; when the best is still infinity the selection stays.
	/// </summary>
	private void SelectInDirectionSearch( float dx, float dy )
	{
		RectTransform currentRect;
		if( m_currentSelectedItem != null && m_rectTransforms.TryGetValue( m_currentSelectedItem, out currentRect ) )
		{
			Vector3 dir = currentRect.TransformDirection( new Vector3( dx, dy, 0f ) );
			Vector3 dir2 = currentRect.TransformDirection( new Vector3( dy, -dx, 0f ) );
			// currentRect is reused below as the loop's out variable, so the position and
			// directions are captured before it is overwritten.
			Vector3 pos = currentRect.position;
			DirSort[] dirSort = new DirSort[ m_selectables.Length ];
			for( int i = 0; i < m_selectables.Length; i++ )
			{
				Selectable item = m_selectables[i];
				dirSort[i].item = item;
				dirSort[i].dots = new Vector2( float.PositiveInfinity, float.PositiveInfinity );
				dirSort[i].mag = float.PositiveInfinity;
				
				// Instance IDs are compared to skip the current item.
				if( item.GetInstanceID() != m_currentSelectedItem.GetInstanceID() && SelectableIsEnabled( item ) && m_rectTransforms.TryGetValue( item, out currentRect ) )
				{
					Vector3 current = currentRect.position;
					Vector3 offset = current - pos;
					float forwardDot = offset.x * dir.x + offset.y * dir.y;
					if( forwardDot > 0 )
					{
						float perpDot = offset.x * dir2.x + offset.y * dir2.y;
						dirSort[i].dots = new Vector2( forwardDot, perpDot );
						dirSort[i].mag = dirSort[i].dots.magnitude;
					}
				}
			}

			Array.Sort(dirSort, delegate(DirSort a, DirSort b) 
			{  
				return a.mag.CompareTo(b.mag);
			});

			if( dirSort[0].mag < float.PositiveInfinity )
			{
				SetSelection( dirSort[0].item );
			}
		}
	}
	
	/// <summary>
	/// Candidate record for the search: dots holds the forward and sideways projections, and mag
	/// their length, or infinity when excluded.
	/// </summary>
	private struct DirSort
	{
		public Selectable item;
		public Vector2 dots;
		public float mag;
	}
	
	public void ProcessButtons( bool enable )
	{
		m_processButtons = enable;
	}
	
	/// <summary>
	/// Returns the first enabled selectable in GetComponentsInChildren order, or null when none is
	/// enabled.
	/// </summary>
	private Selectable FindFirstActiveItem()
	{
		for( int i = 0; i < m_selectables.Length; i++ )
		{
			if( SelectableIsEnabled( m_selectables[i] ) )
			{
				return m_selectables[i];
			}
		}
		
		return null;
	}
	
	public GameObject GetSelectedGameObject()
	{
		// Unity's object truth test also treats a destroyed selectable as none.
		return ( !m_currentSelectedItem ) ? null : m_currentSelectedItem.gameObject;
	}
	
	/// <summary>
	/// Passing the current item sends it a deselect and then a select; passing null deselects the
	/// old item and leaves nothing selected. The group reference is cleared first and set again
	/// only when the new item is a UI_SelectionGroup.
	/// </summary>
	public void SetSelection( Selectable s )
	{
		m_selectionGroup = null;
		
		m_lastSelectedItem = m_currentSelectedItem;
		m_currentSelectedItem = s;

		if( m_lastSelectedItem != null )
		{
		    ExecuteEvents.Execute( m_lastSelectedItem.gameObject, new BaseEventData( EventSystem.current ), ExecuteEvents.deselectHandler );
		}	
		
		if( m_currentSelectedItem != null )
		{
			ExecuteEvents.Execute( m_currentSelectedItem.gameObject, new BaseEventData( EventSystem.current ), ExecuteEvents.selectHandler );
			
			if( m_currentSelectedItem as UI_SelectionGroup )
			{
				m_selectionGroup = m_currentSelectedItem as UI_SelectionGroup;
			}
		}
	}

	/// <summary>
	/// True only when the current group is a UI_ActionMenu whose menuOptions contain the
	/// selectable; false with no group or with a group of another type.
	/// </summary>
	public bool AllowSelectionExecute( Selectable selectable )
	{
		UI_ActionMenu actionMenu = ( m_selectionGroup as UI_ActionMenu );
		if( actionMenu != null )
		{
			for( int i = 0; i < actionMenu.menuOptions.Length; i++ )
			{
				if( selectable == actionMenu.menuOptions[i] )
				{
					return true;
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Objects without a Selectable are ignored, and the current item (compared by instance ID) is
	/// not selected again, so no repeated deselect and select events are sent.
	/// </summary>
	public void SetSelectedGameObject( GameObject obj )
	{
		Selectable sel = obj.GetComponent<Selectable>();
		if( sel == null )
		{
			return;
		}
		
		if( m_currentSelectedItem == null || m_currentSelectedItem.GetInstanceID() != sel.GetInstanceID() )
		{
			SetSelection( sel );
		}
	}
	
	/// <summary>
	/// Persistent groups get joystick input on every Update, alongside any selected group.
	/// </summary>
	public void AddPersistentInputSelectionGroup( UI_SelectionGroup selectionGroup )
	{
		m_persistentInputSelectionGroups.Add( selectionGroup );
	}
	
	public void RemovePersistentInputSelectionGroup( UI_SelectionGroup selectionGroup )
	{
		m_persistentInputSelectionGroups.Remove( selectionGroup );
	}
}
