/*
 * Drives a player's trip through a vent as a per-player state machine. Vent.EnterVent calls
 * CreateVentTransitionEvent, which builds a VentTransitionEvent only if none is active. DUOUpdate
 * then advances that event each frame before reading the exit and switch input. The event walks
 * the player to the entry point, plays the entry animation, moves the player to the target vent
 * and waits for input. On exit it opens the target vent and calls EndVentInteraction, which clears
 * the event, while RPCs keep physics, health flags, visibility and mesh rendering in step on all
 * clients.
 */
using System;
using UnityEngine;

public class VentPlayerControl : GenericDeterministicUpdateObject
{
    private PlayerControl m_pControl;
    private PlayerControls m_playerControls;
    private UserManager m_userManager;

    /// <summary>
    /// This handle is non-null while the exit prompt is shown; the null check in
    /// VentPlayerControlUpdate keeps the prompt from being shown again every frame.
    /// </summary>
    private PromptHandle m_exitVentPromptHandle;

    private AudioManager m_audioManager;
    
    /// <summary>
    /// Set only by CreateVentTransitionEvent and cleared by EndVentInteraction; a non-null value
    /// means the player is in a vent interaction.
    /// </summary>
    public VentPlayerControl.VentTransitionEvent m_ActiveVentTransitionEvent { get; private set; }

    public override bool DoFixedUpdate { get { return false; } }
    public override bool DoLateUpdate { get { return false; } }
	public override bool DoUpdate { get { return true; } }

	public bool VentInteractionActive
	{
		get
		{
			return m_ActiveVentTransitionEvent != null;
		}
	}

	private AudioManager GetAudioManager()
	{
		if ( m_audioManager == null )
		{
			m_audioManager = (AudioManager)PersistentScripts.AudioManager;
		}
		return m_audioManager;
	}

	public void CreateVentTransitionEvent( Transform StartPosition, float TransitionTime, PlayerControl pControl, Vent StartingVent )
	{
		// A call made while an event is already running is ignored, so a vent trip cannot be
		// restarted midway.
		if ( m_ActiveVentTransitionEvent == null )
		{
			m_ActiveVentTransitionEvent = new VentPlayerControl.VentTransitionEvent();
			m_ActiveVentTransitionEvent.m_StartPosition = StartPosition;
			m_ActiveVentTransitionEvent.m_TransitionTime = TransitionTime;
			m_ActiveVentTransitionEvent.m_Player = pControl;
			m_ActiveVentTransitionEvent.m_VentPlayerControl = this;
			m_ActiveVentTransitionEvent.m_StartingVent = StartingVent;
			// Start must run after the fields above are set, because it reads m_Player and
			// m_StartingVent.
			m_ActiveVentTransitionEvent.Start();
		}
	}

	public void EndVentInteraction( PlayerControl player, PlayerInventory playerInventory )
	{
		// Broadcasts the physics and health restore before the event is dropped; once
		// m_ActiveVentTransitionEvent is null, the next update hides the prompts.
		player.NetView.RPC( "RPC_ExitVent", NetTargets.All, (short)player.NetView.netViewID );
		playerInventory._LeaveVent();

		player.m_CanAnimate = false;
		player.AnimatedObjComponent.SetAnimationBool( AnimationID.VentInteractionActive, false, false );
		m_ActiveVentTransitionEvent = null;
	}

	void VentControllerUpdate()
	{
		if ( m_ActiveVentTransitionEvent != null )
		{
			m_ActiveVentTransitionEvent.UpdateVentEvent();
		}
    }

    void VentPlayerControlUpdate()
    {
        // Prompts and input are handled only in the Waiting state; in any other state, or with no
        // event, the prompt is hidden.
        if (m_ActiveVentTransitionEvent != null
            && m_ActiveVentTransitionEvent.CurrentVentState == VentTransitionEvent.VentState.Waiting)
        {
            if (m_pControl.m_HUD_Individual != null && m_pControl.m_HUD_Individual.HUDPrompt != null && m_exitVentPromptHandle == null)
            {
                m_pControl.m_HUD_Individual.HUDPrompt.ShowUIPrompt(HUDPrompt.PromptType.Environment,
                    new HUDPromptDetails.ButtonPromptDetails[] { m_userManager.HUDGlobal.HUDPromptDetails.GetButtonPromptDetails(
                        PlayerControls.ActionMapEntry.ExitVent,
                        PlayerControls.ActionType.Pressed),
                    m_userManager.HUDGlobal.HUDPromptDetails.GetButtonPromptDetails(
                        PlayerControls.ActionMapEntry.ReturnToPreviousVent,
                        PlayerControls.ActionType.Pressed) },
                    ref m_exitVentPromptHandle);
            }
            
            // Pressing ReturnToPreviousVent flips the target between the two vent ends and starts
            // a new move.
            if (m_playerControls.GetValue(PlayerControls.ActionMapEntry.ReturnToPreviousVent, PlayerControls.ActionType.Pressed, PlayerControls.CallingContext.Detect) > 0f)
            {
                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetVentTriggerTarget))
                {
                    DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetVentTriggerTarget, "VentPlayerControl: - Update -  ExitVent - takedown");
                }
                
                m_ActiveVentTransitionEvent.SwitchTargetVent();

                HideAllPrompts();
            }
            
            // This is checked after the switch, so if both actions register in one frame, the
            // state ends as Exit.
            if (m_playerControls.GetValue(PlayerControls.ActionMapEntry.ExitVent, PlayerControls.ActionType.Pressed, PlayerControls.CallingContext.Detect) > 0f)
            {
                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetVentTriggerTarget))
                {
                    DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetVentTriggerTarget, "VentPlayerControl: - Update -  ExitVent - Interact");
                }
                
                m_ActiveVentTransitionEvent.CurrentVentState = VentTransitionEvent.VentState.Exit;

                HideAllPrompts();
            }
        }
        else
        {
            HideAllPrompts();
        }
    }

	/// <summary>
	/// Components are fetched here, so the update methods depend on Start having run.
	/// </summary>
	protected override void Start()
    {
        base.Start();
        m_pControl = GetComponent<PlayerControl>();
        m_playerControls = GetComponent<PlayerControls>();
        m_userManager = UserManager.Instance;
    }

    public override void DUOUpdate()
    {
        // The event advances before input is read, so a move that reaches Waiting this frame shows
        // its prompt in the same frame.
        base.DUOUpdate();
        VentControllerUpdate();
        VentPlayerControlUpdate();
    }

	/// <summary>
	/// Runs on every client: it finds the player by net view ID, makes its collider a trigger,
	/// turns off physics and gravity, zeroes its velocity, and makes it indestructible and
	/// unstunnable. An unknown ID does nothing.
	/// </summary>
	[PunRPC]
	public void RPC_EnterVent( short netViewID )
	{
		UserManager.Player player = UserManager.Instance.GetPlayer( UserManager.Instance.GetPlayerNumberByNetViewID( netViewID ), false );
		if ( player != null )
		{
			player.PlayerControl.GetCollider( MovingEntity.ColliderType.Collision ).isTrigger = true;
			player.PlayerControl.rigidBody.isKinematic = true;
			player.PlayerControl.rigidBody.useGravity = false;
			player.PlayerControl.rigidBody.velocity = Vector3.zero;
			player.PlayerControl.GetHealthComponent().Indestructable = true;
			player.PlayerControl.GetHealthComponent().UnStunnable = true;
		}
	}

	/// <summary>
	/// Reverses RPC_EnterVent, except for the velocity reset. It restores Dynamic vision targeting
	/// only when neither gear nor debug invisibility is active, so those keep their own setting.
	/// </summary>
	[PunRPC]
	public void RPC_ExitVent( short netViewID )
	{
		UserManager.Player player = UserManager.Instance.GetPlayer( UserManager.Instance.GetPlayerNumberByNetViewID( netViewID ), false );
		if ( player != null )
		{
			player.PlayerControl.GetCollider( MovingEntity.ColliderType.Collision ).isTrigger = false;
			player.PlayerControl.rigidBody.isKinematic = false;
			player.PlayerControl.rigidBody.useGravity = true;
			player.PlayerControl.GetHealthComponent().Indestructable = false;
			player.PlayerControl.GetHealthComponent().UnStunnable = false;
			if ( player.PlayerControl.GearInvisibilityActive == false && player.PlayerControl.DebugInvisibility == false )
			{
				player.PlayerControl.VisionSenseTarget.m_type = VisionSenseTarget.Type.Dynamic;
			}
		}
	}

	/// <summary>
	/// Sent every frame of MoveToTarget, so the player stays invisible to vision senses for the
	/// whole move.
	/// </summary>
	[PunRPC]
	public void RPC_MoveInVent( short netViewID )
	{
		UserManager.Player player = UserManager.Instance.GetPlayer( UserManager.Instance.GetPlayerNumberByNetViewID( netViewID ), false );
		if ( player != null )
		{
			player.PlayerControl.VisionSenseTarget.m_type = VisionSenseTarget.Type.AlwaysInvisible;
        }
	}

    /// <summary>
    /// Passing true hides the player's skinned mesh on all clients; without a NetView, nothing is
    /// sent.
    /// </summary>
    void SetVentRenderState( bool inVent )
    {
		if ( m_pControl.NetView != null )
        {
			m_pControl.NetView.RPC( "RPC_SetVentRenderState", NetTargets.All, inVent );
        }
    }
    
	[PunRPC]
	void RPC_SetVentRenderState( bool inVent )
	{
		if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetVentTriggerTarget ) )
        {
			DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetVentTriggerTarget, "RPC_SetVentRenderState: - inVent= {0}", inVent );
        }
		bool visible = true;
		if ( inVent )
		{
			visible = false;
		}

		if ( m_pControl.m_skinnedMeshRenderer != null )
        {
			m_pControl.m_skinnedMeshRenderer.enabled = visible;
        }
	}

    /// <summary>
    /// Sets the flag that the Enter and Exit states wait on; with no active event, the call is
    /// ignored.
    /// </summary>
    void AnimationCallbackReceiver()
    {
        if ( m_ActiveVentTransitionEvent != null )
        {
            m_ActiveVentTransitionEvent.m_AnimationCallbackReceived = true;
        }
    }
    
	void ShowPrompt( HUDPrompt.PromptType promptType, string actionName, ref PromptHandle promptHandle )
	{
	}

	void HideAllPrompts()
	{
		HidePrompt( ref m_exitVentPromptHandle );
	}

	/// <summary>
	/// Clearing the handle lets the prompt be shown again the next time the player reaches Waiting.
	/// </summary>
	void HidePrompt( ref PromptHandle promptHandle )
	{
		if ( m_pControl.m_HUD_Individual != null && promptHandle != null )
		{
			m_pControl.m_HUD_Individual.HUDPrompt.HideUIPrompt( ref promptHandle );
			promptHandle = null;
		}
	}

	/// <summary>
	/// Holds one vent trip: its entry transform, travel time, player, vents and current state.
	/// UpdateVentEvent advances it once per frame.
	/// </summary>
	public class VentTransitionEvent
	{
		/// <summary>
		/// The entry counts as reached within 0.1 units on the XZ plane and within 0.1 degrees of
		/// the entry rotation.
		/// </summary>
		private const float m_MoveToObjectAmount = 0.1f;
		private const float m_RotationAngleAmount = 0.1f;
		/// <summary>
		/// During entry, the player turns at up to 700 degrees per second and walks at 2 units per
		/// second.
		/// </summary>
		private const float m_EntryRotationSpeed = 700f;
		private const float m_EntryWalkSpeed = 2f;
		public PlayerControl m_Player;
		public Transform m_StartPosition;
		public float m_TransitionTime;
		/// <summary>
		/// Counts the seconds spent in the current move; it is reset to 0 when Waiting is reached,
		/// so a later switch starts from zero.
		/// </summary>
		public float m_CurrentTransitionTime;

		public VentPlayerControl m_VentPlayerControl;
		public Vent m_StartingVent;
		
		private PlayerInventory m_PlayerInventory;

		/// <summary>
		/// Reused across moves; when Valid is false, MoveToTarget issues a new Play.
		/// </summary>
		private AudioClipInstance m_AudioClipInstance = new AudioClipInstance();
		private string m_AudioClip;
		
		private Vent m_TargetVent;
		private Vector3 m_MoveStartingPosition;
		/// <summary>
		/// Set to false on entering a state, so that state's one-time setup runs on its first
		/// frame.
		/// </summary>
		private bool m_StateInit;
		public bool m_AnimationCallbackReceived;
		/// <summary>
		/// Defaults to MoveToEntry, the first enum value, so a new event starts by walking to the
		/// entry.
		/// </summary>
		private VentState m_VentState;

		public VentState CurrentVentState
		{
			get
			{
				return m_VentState;
			}
			// Every state change must go through this setter, so that setup runs again and an
			// animation callback from the previous state isn't carried over.
			set
			{
				m_VentState = value;
				m_StateInit = false;
				m_AnimationCallbackReceived = false;
			}
		}

		public void Start()
		{
			m_PlayerInventory = m_Player.Inventory as PlayerInventory;
			if ( m_StartingVent.m_ventType == Vent.VentType.Vent )
			{
				m_AudioClip = "Act_VentCrawl";
			}
			else if ( m_StartingVent.m_ventType == Vent.VentType.Pipe )
			{
				m_AudioClip = "Act_PipeCrawl";
			}
		}

		/// <summary>
		/// Toggles between the two ends. With start A and exit B, the target is B after Enter, A
		/// after one switch and B after the next.
		/// </summary>
		public void SwitchTargetVent()
		{
			if ( m_TargetVent == m_StartingVent )
			{
				m_TargetVent = m_StartingVent.m_exitVent;
			}
			else
			{
				m_TargetVent = m_StartingVent;
			}
			CurrentVentState = VentState.MoveToTarget;
		}

		public void UpdateVentEvent()
		{
			switch ( m_VentState )
			{
				case VentState.MoveToEntry:
					// On the first frame only, this stops leftover motion and raises the vent
					// animation flag.
					if ( m_StateInit == false )
                    {
                        m_Player.rigidBody.velocity = Vector3.zero;
						m_Player.AnimatedObjComponent.SetAnimationBool( AnimationID.VentInteractionActive, true, false );
						m_StateInit = true;
					}

                    m_Player.transform.rotation = Quaternion.RotateTowards(m_Player.transform.rotation, m_StartPosition.transform.rotation, m_EntryRotationSpeed * Time.deltaTime);

                    // Keeps the player's own height, so only X and Z move toward the entry point.
                    Vector3 targetPosition = new Vector3(m_StartPosition.transform.position.x,
                                                         m_Player.transform.position.y,
                                                         m_StartPosition.transform.position.z);
                    // Example: at 2 units per second and 60 frames per second, the player covers
                    // about 0.033 units per frame.
                    m_Player.transform.position = Vector3.MoveTowards(m_Player.transform.position, 
                                                                      new Vector3(m_StartPosition.transform.position.x,
                                                                                  m_Player.transform.position.y,
                                                                                  m_StartPosition.transform.position.z),
                                                                      m_EntryWalkSpeed * Time.deltaTime);

                    // Measured after the move and scaled by 2, giving strafe and forward blend
                    // values between -2 and 2.
                    Vector3 direction = (targetPosition - m_Player.transform.position).normalized;
                    float forward = Vector3.Dot(direction, m_Player.transform.forward) * 2.0f;
                    float right = Vector3.Dot(direction, m_Player.transform.right) * 2.0f;

					m_Player.AnimatedObjComponent.SetAnimationInt( AnimationID.InteractStrafe, m_Player.GetInteractStrafeValue(), false );
					m_Player.AnimatedObjComponent.SetAnimationFloat( AnimationID.Speed, 0f, false );
					m_Player.SetAnimationVelocityValues( right, forward );
		            
                    float distance = Vector2.Distance(new Vector2(m_Player.transform.position.x, m_Player.transform.position.z), new Vector2(m_StartPosition.transform.position.x, m_StartPosition.transform.position.z));
                    float angle = Quaternion.Angle(m_Player.transform.rotation, m_StartPosition.transform.rotation);

		            // Both the distance and the angle must be within their thresholds before the
		            // state changes.
		            if (distance <= m_MoveToObjectAmount && angle < m_RotationAngleAmount)
					{
						CurrentVentState = VentState.Enter;
					}
					break;

				case VentState.Enter:
					// Runs once: broadcasts the physics change, switches the inventory into vent
					// mode, starts entry animation value 2 and targets the starting vent's exit.
					// The state then waits for the animation callback.
					if ( m_StateInit == false )
                    {
                        m_Player.NetView.RPC("RPC_EnterVent", NetTargets.All, (short)m_Player.NetView.netViewID);
						
						m_PlayerInventory._EnterVent();

						m_Player.AnimatedObjComponent.SetAnimationInt( AnimationID.VentInteraction, 2, false );
						m_Player.AnimatedObjComponent.SetAnimationInt( AnimationID.InteractStrafe, 0, false );
						m_Player.m_CanAnimate = true;
						m_Player.SetWasSneaking( true );
						m_TargetVent = m_StartingVent.m_exitVent;
						m_StateInit = true;
                    }

                    if (m_AnimationCallbackReceived)
                    {
                        CurrentVentState = VentState.MoveToTarget;
                    }
					break;

				case VentState.MoveToTarget:
					if ( m_StateInit == false )
					{
						// Hides the mesh on all clients and records where this move starts, so
						// after a switch the player moves from the current spot.
						m_VentPlayerControl.SetVentRenderState( true );
						m_MoveStartingPosition = m_Player.transform.position;
						m_StateInit = true;
					}

					// Starts the crawl sound on the player whenever the stored instance is not
					// valid.
					if ( m_AudioClipInstance == null || m_AudioClipInstance.Valid == false )
					{
					    m_VentPlayerControl.GetAudioManager().Play(m_AudioClip, 
                                                                   AudioManager.Category.SFX,
                                                                   true,
                                                                   PooledObject<AudioLocation>.GetInstance().Construct(m_Player.gameObject, true, -1f, 2f, false, true, false),
                                                                   false,
                                                                   m_AudioClipInstance,
                                                                   null,
                                                                   1f,
                                                                   1f,
                                                                   null,
                                                                   0);
					}

		            m_CurrentTransitionTime += Time.deltaTime;
					if ( m_CurrentTransitionTime < m_TransitionTime )
					{
						// Example: with a 3-second travel time, after 1.5 seconds the player is
						// halfway between the move start and the target exit position.
						m_Player.transform.position = Vector3.Lerp( m_MoveStartingPosition, m_TargetVent.m_exitPosition.position, m_CurrentTransitionTime / m_TransitionTime );	
					}
					else
                    {
						m_CurrentTransitionTime = 0f;
						CurrentVentState = VentState.Waiting;
					}
                
		            // The rotation snaps to the target exit every frame rather than turning.
		            m_Player.transform.rotation = m_TargetVent.m_exitPosition.rotation;
					m_Player.NetView.RPC( "RPC_MoveInVent", NetTargets.All, (short)m_Player.NetView.netViewID );
					break;

				case VentState.Waiting:
					// Shows the mesh again and stops the crawl sound, once per entry into Waiting.
					if ( m_StateInit == false )
                    {
						m_VentPlayerControl.SetVentRenderState( false );
                        m_VentPlayerControl.GetAudioManager().Stop(m_AudioClipInstance, false);
						m_StateInit = true;
                    }
					break;

				case VentState.Exit:
					// Runs once: shows the mesh, plays exit animation value 4 and opens the target
					// vent on all clients. The next animation callback then ends the interaction.
					if ( m_StateInit == false )
					{
						m_VentPlayerControl.SetVentRenderState( false );
						m_Player.AnimatedObjComponent.SetAnimationInt( AnimationID.VentInteraction, 4, false );
						m_TargetVent.OpenVent();
						m_StateInit = true;
					}

					if ( m_AnimationCallbackReceived )
                    {
						m_VentPlayerControl.EndVentInteraction( m_Player, m_PlayerInventory );
                    }
					break;
            }

			// Runs after every state, so aiming stays off for the whole trip.
			m_Player.Inventory.AimingAnimationSet( false );
			m_Player.AnimatedObjComponent.SetAnimationBool( AnimationID.AimingItem, false, false );
			m_Player.AnimatedObjComponent.SetAnimationBool( AnimationID.AimingGunRetracted, false, false );
        }

		/// <summary>
		/// The normal order is MoveToEntry, Enter, MoveToTarget, Waiting, then Exit; Waiting can
		/// also return to MoveToTarget.
		/// </summary>
		public enum VentState
		{
			MoveToEntry,
			Enter,
			MoveToTarget,
			Waiting,
			Exit
		}
	}
}
