/*
 * Drives the local player's melee side of combat each frame: CombatUpdate runs the pickpocket,
 * takedown and melee checks in that order, and each reads input through PlayerControls and shows
 * or hides a HUD prompt tracked by a PromptHandle. A takedown takes two steps: TakeDownCheckUpdate
 * asks the target AI for ownership, RequestTakeDownOwnershipResponse stores the granted attack
 * type, and the next TakeDownCheckUpdate consumes that grant and calls AssignMeleeAttack.
 * AssignMeleeAttack turns an attack type into animation ids and values, a damage type and position
 * offsets, then passes them to _MeleeAttackBegin.
 */
using UnityEngine;
using static ItemKing;

public class PlayerCombat : Combat
{
    private UserManager m_userManager;

    private PlayerControls m_PlayerControls;
    private PlayerControl m_PlayerControl;

    private HUDIndividual m_HUD_Individual;

    private BasicRand m_random;

    /// <summary>
    /// Radius passed to CheckValidTarget when looking for a pickpocket target.
    /// </summary>
    private float m_PickPocketMaxDistance = 2.0f;

    /// <summary>
    /// Each handle is non-null only while its prompt is shown; ShowPrompt and HidePrompt read and
    /// reset it, so repeated per-frame calls do not open a second prompt.
    /// </summary>
    private PromptHandle _PickPocketPromptHandle;
    private PromptHandle _TakeDownPromptHandle;
    private PromptHandle _ThreatenPromptHandle;

    /// <summary>
    /// Time.time of the last gun melee that set animator values; together with m_MeleeCoolDown it
    /// gates the next one.
    /// </summary>
    private float m_LastMeleeTimeStamp;

    /// <summary>
    /// Takedown position of the seat of the last seated target taken down, set in
    /// AssignMeleeAttack; it keeps its old value after a takedown of a standing target.
    /// </summary>
    public GameObject m_lastSeatedTakeDownPosition { get; set; }

    /// <summary>
    /// A threaten only fires on an NPC strictly closer than this distance.
    /// </summary>
    private float threatenMaxDistance = 5.0f;

    /// <summary>
    /// Caches components and looks up this player's HUD; if UserManager finds no matching player,
    /// m_HUD_Individual stays null and ShowPrompt and HidePrompt do nothing.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        m_PlayerControls = GetComponent<PlayerControls>();
        m_PlayerControl = MovingEntity.GetPlayer( gameObject, false );
        m_userManager = UserManager.Instance;

        UserManager.Player hudPlayer = m_userManager.GetPlayerFromGameObject( UserManager.PlayerKind.Any, m_PlayerControl.gameObject );
        if( hudPlayer != null )
        {
            m_HUD_Individual = hudPlayer.Hud;
        }
    }

    protected override void Start()
    {
        base.Start();

        // The random source comes from the moving entity and is only created here, so
        // PlayerMeleeInputCheck relies on Start having run; OnDestroy disposes it.
        m_random = m_MovingEntity.CreateRand();
    }

    /// <summary>
    /// Returns -20 while sneaking with a SingleHand or BothHands gun selected, and 0 when not
    /// sneaking, with no gun, or for any other hold type.
    /// </summary>
    protected override float ArmSneakOffset()
    {
        // adjust the angle of arms when sneaking
        if( m_PlayerControl.SneakingEnabled )
        {
            Gun currGun = m_Inventory.GetGun( m_Inventory.m_WeaponSelectState, false );
            if( currGun != null )
            {
                if( currGun.holdType == WeaponHoldType.SingleHand )
                {
                    return -20.0f;
                }
                else if( currGun.holdType == WeaponHoldType.BothHands )
                {
                    return -20.0f;
                }
            }
        }

        return 0.0f;
    }

    /// <summary>
    /// Disposes the random source created in Start; the null check covers an object destroyed
    /// before Start ran.
    /// </summary>
    void OnDestroy()
    {
        if( m_random != null )
        {
            m_random.Dispose();
            m_random = null;
        }
    }

    public override void CombatUpdate()
    {
        base.CombatUpdate();

        // Only the local player's instance reads input. The takedown check runs before the melee
        // check, so m_CombatAttackType ends the frame holding the melee check's result.
        if( m_PlayerControl != null && m_PlayerControl.IsPlayerLocal )
        {
            PickPocketCheckUpdate();
            TakeDownCheckUpdate();

            MeleeAttackCheckUpdate();
        }
    }

    protected override void MeleeAttackCheckUpdate()
    {
        base.MeleeAttackCheckUpdate();

        // m_CombatAttackType is overwritten every frame with this frame's input, and only GunMelee
        // past the cooldown goes on. Example: a last melee at 10.0 with a 1.5 cooldown allows the
        // next one only once Time.time passes 11.5.
        m_CombatAttackType = PlayerMeleeInputCheck();
        if( m_CombatAttackType == Combat.AttackType.GunMelee && Time.time > m_LastMeleeTimeStamp + m_PlayerControl.m_MeleeCoolDown )
        {
            Gun currGun = m_PlayerControl.Inventory.GetGun( m_PlayerControl.Inventory.m_WeaponSelectState, false );
            // Requires that no melee reaction value is set on the animator and that movement is
            // unlocked; a gun that is being aimed also blocks the melee.
            if( ( m_PlayerControl.AnimatorComponent.GetInteger( AnimationID.MeleeReaction ) == 0 ) && ( !m_PlayerControl.m_LockMovement ) )
            {
                if( ( currGun != null ) && ( !currGun.aiming ) )
                {
                    // Clears any previous interaction value before the attack type float is set
                    // below.
                    m_AnimatedObjComponent.SetAnimationInt( AnimationID.MeleeInteraction, (int)AnimatedObj.MeleeInteraction.MeleeInteraction_None );

                    float meleeTypeAnim = 0.0f;         // this is the default (no hand full), which maps to MeleeAttackType_NoWeapon
                    // A full left arm selects 2 whatever the hold type; with the left arm free,
                    // BothHands selects 1 and SingleHand keeps 0.
                    if( !m_Animator.GetBool( AnimationID.LeftArmFull ) )
                    {
                        if( currGun.holdType == ItemKing.WeaponHoldType.SingleHand )
                        {
                            // nothing
                        }
                        else if( currGun.holdType == ItemKing.WeaponHoldType.BothHands )
                        {
                            // this maps to MeleeAttackType_ShortWeaponRight
                            meleeTypeAnim = 1.0f;
                        }
                    }
                    else
                    {
                        // this maps to MeleeAttackType_ShortWeaponNoLeft
                        meleeTypeAnim = 2.0f;
                    }
                    m_AnimatedObjComponent.SetAnimationFloat( AnimationID.MeleeAttackType, meleeTypeAnim );

                    // The stamp is only refreshed when the animator values were set, so a blocked
                    // attempt does not restart the cooldown.
                    m_LastMeleeTimeStamp = Time.time;
                }
            }
        }
    }

    /// <summary>
    /// Looks for a valid AI within m_TakeDownMaxDistance through CheckValidTarget and shows the
    /// takedown prompt when every gate passes. On takedown input it requests ownership from the
    /// target; the attack itself waits for the grant that is consumed at the end.
    /// </summary>
    private void TakeDownCheckUpdate()
    {
        bool allowDisplayTakeDownPrompt = false;
        AI targetAI = CheckValidTarget( AIManager.all_AI, AIManager.all_AI.Length, transform.position, m_TakeDownMaxDistance ) as AI;
        if( targetAI != null )
        {
            // The target must pass CheckAIBehaviours, and TimeSinceInstantSensed for the player's
            // VisionSenseTarget must exceed 1 second.
            if( CheckAIBehaviours( targetAI) && targetAI.TimeSinceInstantSensed( m_MovingEntity.VisionSenseTarget, Time.timeSinceLevelLoad ) > 1.0f)
            {
                // Skipped while something is already melee-attacking this target, unless the
                // target has no combat component.
                if( targetAI.CombatComponent == null || targetAI.CurrentEnemyMeleeAttackingUs == null )
                {
                    if( m_PlayerControl != null && m_PlayerControl.SneakingEnabled )
                    {
                        // A takedown needs the player to be both sneaking and in cover.
                        if( m_PlayerControl.CurrentCoverStatus == PlayerControl.CoverStatus.Covering )
                        {
                            // A non-zero TakeDownInteraction value means a takedown animation
                            // value is already set on the player.
                            if( m_PlayerControl.AnimatorComponent.GetInteger( AnimationID.TakeDownInteraction ) == 0)
                            {
                                allowDisplayTakeDownPrompt = true;

                                // No prompt is opened for a type4 or type5 target that is not
                                // stunned; such targets get a shove further down instead of a
                                // takedown.
                                if( !( targetAI.ClassType != null && targetAI.ClassType.StartingType == ClassType.type.type4 && !targetAI.GetHealthComponent().Stunned() ) && 
                                    !( targetAI.ClassType != null && targetAI.ClassType.StartingType == ClassType.type.type5 && !targetAI.GetHealthComponent().Stunned() )
                                  )
                                {
                                    ShowPrompt( HUDPrompt.PromptType.Melee, PlayerControls.ActionMapEntry.TakeDown, PlayerControls.ActionType.Pressed, ref _TakeDownPromptHandle );
                                }

                                // PlayerMeleeInputCheck returns a randomly drawn attack type on a
                                // TakeDown press while sneaking, so only a draw that lands on a
                                // takedown type sends a request.
                                m_CombatAttackType = PlayerMeleeInputCheck();

                                if( m_CombatAttackType == Combat.AttackType.QuietTakedown ||
                                    m_CombatAttackType == Combat.AttackType.LoudTakeDown )
                                {
                                    // We only allow one takedown at a time, so check before requesting ownership.
                                    if ( !m_TakeDownOwnershipAssigned )
                                    {
                                        // Non-takedownable (AINPC) AI can only be quietly taken down.
                                        if ( m_CombatAttackType == Combat.AttackType.LoudTakeDown && targetAI is AINPC )
                                        {
                                            m_CombatAttackType = Combat.AttackType.QuietTakedown;
                                        }

                                        // The net view id is narrowed to short and the attack type
                                        // to byte for the request; the reply arrives through
                                        // RequestTakeDownOwnershipResponse.
                                        targetAI._RequestTakeDownOwnership( (short)m_NetView.netViewID, (byte)m_CombatAttackType );
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // Any frame in which a gate fails closes the prompt and clears its handle.
        if( !allowDisplayTakeDownPrompt ){ HidePrompt( ref _TakeDownPromptHandle ); }

        // Granted ownership is used once and then cleared. If targetAI is not found as a valid
        // target in the same frame, the grant is dropped.
        if ( m_TakeDownOwnershipAssigned )
        {
            if ( targetAI == null )
            {
                // No valid target this frame, so nothing is attacked.
            }
            else if ( targetAI.ClassType != null && targetAI.ClassType.StartingType == ClassType.type.type4 && !targetAI.GetHealthComponent().Stunned() ||
                 targetAI.ClassType != null && targetAI.ClassType.StartingType == ClassType.type.type5 && !targetAI.GetHealthComponent().Stunned() )
            {
                // A type4 or type5 target that is not stunned is not taken down: its own combat
                // component is told to shove this player instead.
                if ( targetAI.CombatComponent != null )
                {
                    targetAI.CombatComponent.AssignMeleeAttack( this.m_PlayerControl, AttackType.Shove );
                }
            }
            else
            {
                // Otherwise the attack type granted by the target, not the one chosen locally,
                // drives AssignMeleeAttack.
                AssignMeleeAttack( targetAI, m_TakeDownOwnerAttackType );
            }

            // Cleared whichever branch ran, so one grant produces at most one attack.
            m_TakeDownOwnershipAssigned = false;
            m_TakeDownOwnerAttackType = AttackType.None;
        }
    }

    private bool m_TakeDownOwnershipAssigned = false;
    private AttackType m_TakeDownOwnerAttackType = AttackType.None;
    /// <summary>
    /// Set by the ownership reply and consumed by the next TakeDownCheckUpdate; a reply that
    /// arrives while a grant is still pending overwrites the stored attack type.
    /// </summary>
    public void RequestTakeDownOwnershipResponse( AttackType attackType )
    {
        m_TakeDownOwnershipAssigned = true;
        m_TakeDownOwnerAttackType = attackType;
    }

    /// <summary>
    /// Opens a prompt only when the HUD and its HUDPrompt exist and promptHandle is null;
    /// ShowUIPrompt fills in the handle, which stops later per-frame calls from opening duplicates.
    /// </summary>
    private void ShowPrompt( HUDPrompt.PromptType promptType, PlayerControls.ActionMapEntry action, PlayerControls.ActionType actionType, ref PromptHandle promptHandle )
    {
        if( m_HUD_Individual != null && m_HUD_Individual.HUDPrompt != null && promptHandle == null )
        {
            m_HUD_Individual.HUDPrompt.ShowUIPrompt( promptType, new HUDPromptDetails.ButtonPromptDetails[] { m_userManager.HUDGlobal.HUDPromptDetails.GetButtonPromptDetails( action, actionType ) }, ref promptHandle );
        }
    }

    /// <summary>
    /// Closes the prompt and nulls the handle so ShowPrompt can open it again; with a null handle
    /// this does nothing.
    /// </summary>
    private void HidePrompt( ref PromptHandle promptHandle )
    {
        if( m_HUD_Individual != null && promptHandle != null )
        {
            m_HUD_Individual.HUDPrompt.HideUIPrompt( ref promptHandle );
            promptHandle = null;
        }
    }

    /// <summary>
    /// Every output starts at a neutral value, so an attack type that matches no branch below still
    /// reaches _MeleeAttackBegin, with NONE animation ids and Normal damage.
    /// </summary>
    public override void AssignMeleeAttack( MovingEntity AIToAttack, Combat.AttackType CombatAttackType )
    {
        base.AssignMeleeAttack( AIToAttack, CombatAttackType );

        int animID = AnimationID.NONE;
        short animValue = AnimationID._;
        int reactAnimID = AnimationID.NONE;
        byte reactAnimValue = AnimationID._;
        bool createInterestCamera = false;
        AI targetAI = AIToAttack as AI;
        DamageDealer.DamageType damageType = DamageDealer.DamageType.Normal;
        float forwardOffset = 0.0f;
        float rightOffset = 0.0f;
        bool flipTargetFaceDir = false;
        bool orientateYAxis = false;

        // Both takedown kinds drive the TakeDown interaction and reaction parameters and turn on
        // the interest camera and the Y-axis orientation further down.
        if ( CombatAttackType == AttackType.QuietTakedown || CombatAttackType == AttackType.LoudTakeDown )
        {
            animID = AnimationID.TakeDownInteraction;
            reactAnimID = AnimationID.TakeDownReaction;

            if ( CombatAttackType == AttackType.QuietTakedown )
            {
                // Seated targets use the chair animations and record the seat's takedown position;
                // here only the damage type differs between quiet and loud.
                if ( targetAI != null && targetAI.BehaviourStack.CurrentBehaviourIsType<Sitting>() )
                {
                    animValue = (short)AnimatedObj.TakeDownInteraction.TakeDownInteraction_QuietChair;
                    reactAnimValue = (byte)AnimatedObj.TakeDownReaction.TakeDownReaction_ChairStandQuiet;

                    // CurrentBehaviourIsType<Sitting> was checked just above, so this cast yields
                    // the sitting behaviour whose seat is read.
                    Sitting sittingBehaviour = targetAI.BehaviourStack.CurrentBehaviour() as Sitting;
                    m_lastSeatedTakeDownPosition = sittingBehaviour.m_TargetSeat.m_TakeDownPosition;

                    damageType = DamageDealer.DamageType.QuietTakedownSeated;
                }
                else
                {
                    animValue = (short)AnimatedObj.TakeDownInteraction.TakeDownInteraction_Quiet;
                    reactAnimValue = (byte)AnimatedObj.TakeDownReaction.TakeDownReaction_Quiet;
                    damageType = DamageDealer.DamageType.QuietTakedown;

                    // A standing quiet takedown places the player one unit back along the forward
                    // axis, with no sideways offset.
                    forwardOffset = -1.0f;
                }
            }
            else if ( CombatAttackType == AttackType.LoudTakeDown )
            {
                if ( targetAI != null && targetAI.BehaviourStack.CurrentBehaviourIsType<Sitting>() )
                {
                    animValue = (short)AnimatedObj.TakeDownInteraction.TakeDownInteraction_QuietChair;
                    reactAnimValue = (byte)AnimatedObj.TakeDownReaction.TakeDownReaction_ChairStandQuiet;

                    Sitting sittingBehaviour = targetAI.BehaviourStack.CurrentBehaviour() as Sitting;
                    m_lastSeatedTakeDownPosition = sittingBehaviour.m_TargetSeat.m_TakeDownPosition;

                    damageType = DamageDealer.DamageType.LoudTakedownSeated;
                }
                else
                {
                    animValue = (short)AnimatedObj.TakeDownInteraction.TakeDownInteraction_Loud;
                    reactAnimValue = (byte)AnimatedObj.TakeDownReaction.TakeDownReaction_Loud;
                    damageType = DamageDealer.DamageType.LoudTakedown;

                    // A standing loud takedown uses -0.8 forward and 0.35 right instead.
                    forwardOffset = -0.8f;
                    rightOffset = 0.35f;
                }
            }

            // The stat metadata is the name of the target's current behaviour type, or the empty
            // string when the target is not an AI.
            string takeDownType = string.Empty;
            AI targetToAttack = AIToAttack as AI;
            if( targetToAttack != null )
            {
                takeDownType = targetToAttack.BehaviourStack.CurrentBehaviour().behaviourType.ToString();
            }

            // Report takedown stat.
            StatEventSystem.ReportStat( StatsEvent.TakeDown, m_PlayerControl, new StringStatEventMetaData( takeDownType ) );

            // Blocks the target's behaviour changes and fades out stored carryables before the
            // attack begins.
            TakeDownSetup( AIToAttack );

            createInterestCamera = true;
            orientateYAxis = true;
        }
        else if ( CombatAttackType == AttackType.MeleeNoWeapon )
        {
            // The plain melee types use the MeleeInteraction parameters and pass no specific
            // reaction value.
            animID = AnimationID.MeleeInteraction;
            reactAnimID = AnimationID.MeleeReaction;
            animValue = (short)AnimatedObj.MeleeInteraction.MeleeInteraction_Unarmed;
            reactAnimValue = AnimationID._;

            damageType = DamageDealer.DamageType.Normal;
        }
        else if( CombatAttackType == AttackType.MeleeWeapon )
        {
            animID = AnimationID.MeleeInteraction;
            reactAnimID = AnimationID.MeleeReaction;
            animValue = (short)AnimatedObj.MeleeInteraction.MeleeInteraction_ShortWeapon;
            reactAnimValue = AnimationID._;

            damageType = DamageDealer.DamageType.Normal;
        }
        else if ( CombatAttackType == AttackType.GunMelee )
        {
            // GunMelee leaves damageType at its Normal default.
            animID = AnimationID.MeleeInteraction;
            reactAnimID = AnimationID.MeleeReaction;
            animValue = -1;   // the value is set in the animator, based on held weapon type
            reactAnimValue = (byte)AnimatedObj.MeleeReaction.MeleeReaction_GunMelee;
        }

        // All values chosen above go to _MeleeAttackBegin, whose override here only forwards them
        // to the base implementation.
        _MeleeAttackBegin( AIToAttack, damageType, forwardOffset, rightOffset, animID, animValue, reactAnimID, reactAnimValue, createInterestCamera, flipTargetFaceDir, orientateYAxis );
    }

    protected override void _MeleeAttackBegin( MovingEntity MeleeTarget, DamageDealer.DamageType damageType, float forwardOffset, float rightOffset, int AttackAnimationID, short AttackAnimationValue, int AttackAnimationReactionID, byte AttackAnimationReationValue, bool createInterestCamera, bool flipTargetFaceDir, bool orientateYAxis )
    {
        base._MeleeAttackBegin( MeleeTarget, damageType, forwardOffset, rightOffset, AttackAnimationID, AttackAnimationValue, AttackAnimationReactionID, AttackAnimationReationValue, createInterestCamera, flipTargetFaceDir, orientateYAxis );
    }

    #region RPC
    /// <summary>
    /// Runs after the base handler: it resolves the target from its net view id and, when the
    /// target is an AI, resets its idle animation values.
    /// </summary>
    [PunRPC]
    public override void RPC_MeleeAttackBegin( short targetNetViewID, byte damageType, float forwardOffset, float rightOffset, int AttackAnimationID, short AttackAnimationValue, int AttackAnimationReactionID, byte AttackAnimationReationValue, bool createInterestCamera, bool flipTargetFaceDir, bool orientateYAxis )
    {
        base.RPC_MeleeAttackBegin( targetNetViewID, damageType, forwardOffset, rightOffset, AttackAnimationID, AttackAnimationValue, AttackAnimationReactionID, AttackAnimationReationValue, createInterestCamera, flipTargetFaceDir, orientateYAxis );

        MovingEntity enemyToAttack = null;
        // An id of -1 means no target; it and an id with no matching MovingEntity are each logged
        // once and end the call.
        if( targetNetViewID != -1 )
        {
            enemyToAttack = NetView.Find<MovingEntity>( targetNetViewID );
        }
        else
        {
            DebugHelpers.LogErrorFormatOnceOnly( this, "Player Combat - Found no MovingEntity with netviewID - {0}", targetNetViewID );
            return;
        }

        if( enemyToAttack == null )
        {
            DebugHelpers.LogErrorFormatOnceOnly( this, "Player Combat - Found no MovingEntity with netviewID - {0}", targetNetViewID );
            return;
        }

        AI targetToAttack = enemyToAttack as AI;
        if( targetToAttack != null )
        {
            targetToAttack.ResetIdleAnimationValues();
        }
    }
    #endregion

    /// <summary>
    /// AI targets have behaviour changes blocked with the Takendown reason; non-AI targets skip
    /// that step, but the carryables still fade.
    /// </summary>
    private void TakeDownSetup( MovingEntity AIToAttack )
    {
        AI targetAI = AIToAttack as AI;
        if( targetAI != null )
        {
            targetAI.CombatAnimBehaviourOverrideBegin( BehaviourStack.BehaviourStackChangeBlockReason.Takendown );
        }

        // fade out all carryables
        foreach( var carryState in m_Inventory.StoredCarryables )
        {
            // Only the first slot of each stored carry state is checked, and only entries that are
            // Carryable fade.
            if( carryState[0] != null )
            {
                Carryable currentCarryable = carryState[0] as Carryable;
                if( currentCarryable != null )
                {
                    currentCarryable.FadeOut();
                }
            }
        }
    }

    /// <summary>
    /// Shared gate for pickpocket and takedown. When behaviour change is allowed, Chase,
    /// CombatBehaviour and Scared reject the target; when it is blocked, only the Animating reason
    /// rejects it, so other block reasons pass.
    /// </summary>
    private bool CheckAIBehaviours( AI PossibleAI )
    {
        if( PossibleAI.BehaviourStack.allowBehaviourChange )
        {
            if( PossibleAI.BehaviourStack.CurrentBehaviourIsType<Chase>() || PossibleAI.BehaviourStack.CurrentBehaviourIsType<CombatBehaviour>() || PossibleAI.BehaviourStack.CurrentBehaviourIsType<Scared>() )
            {
                return false;
            }
        }
        else
        {
            if( PossibleAI.BehaviourStack.CurrentBlockReason == BehaviourStack.BehaviourStackChangeBlockReason.Animating )
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// TakeDown is tested first and counts only while sneaking; Melee counts only while not
    /// sneaking. Either press ends invisibility, and without PlayerControls or a press the result
    /// is None.
    /// </summary>
    private AttackType PlayerMeleeInputCheck()
    {
        if( m_PlayerControls != null )
        {
            if( m_PlayerControls.GetValue( PlayerControls.ActionMapEntry.TakeDown, PlayerControls.ActionType.Pressed, PlayerControls.CallingContext.Detect ) > 0.0f && m_PlayerControl.SneakingEnabled )
            {
                m_PlayerControl.ForceEndInvisibility();
                // The attack type is a value drawn from m_random, not one chosen by the player;
                // each call on a TakeDown frame draws again.
                return (AttackType)m_random.Range( 1, 3 );
            }
            else if( m_PlayerControls.GetValue( PlayerControls.ActionMapEntry.Melee, PlayerControls.ActionType.Pressed, PlayerControls.CallingContext.Detect ) > 0.0f && !m_PlayerControl.SneakingEnabled )
            {
                m_PlayerControl.ForceEndInvisibility();
                return AttackType.GunMelee;
            }
        }

        return AttackType.None;
    }

    private AIInventory FindAIInventory( AI PossibleAI )
    {
        return PossibleAI.inventory;
    }

    /// <summary>
    /// Returns the first CollectableItem among the collectables, or null when there is none.
    /// </summary>
    private CollectableItem FindPickpocketItem( AIInventory PossibleInventory )
    {
        foreach( Item item in PossibleInventory.Collectables )
        {
            CollectableItem collectable = item as CollectableItem;
            if( collectable != null )
            {
                return collectable;
            }
        }

        return null;
    }

    /// <summary>
    /// Shows the pickpocket prompt while the player is sneaking, alive, not mid-attack and has the
    /// PickPocket trait, and an AI nearby passes CheckAIBehaviours and carries a collectable;
    /// otherwise the prompt is hidden.
    /// </summary>
    private void PickPocketCheckUpdate()
    {
        bool displayPicPocketPrompt = false;

        if( m_MovingEntity.CurrentEnemyBeingMeleeAttacked == null && m_PlayerControl.SneakingEnabled && m_PlayerControl.GetHealthComponent().Alive() )
        {
            PlayerClassStats playerClassStats = m_PlayerControl.PlayerClassStats;
            if( playerClassStats != null && playerClassStats.HasTrait( PlayerClassStats.Traits.PickPocket ) )
            {
                // Searches within m_PickPocketMaxDistance (2 units); a target that is not an AI
                // becomes null.
                AI PossibleAI = CheckValidTarget( AIManager.all_AI, AIManager.all_AI.Length, transform.position, m_PickPocketMaxDistance ) as AI;
                if( PossibleAI != null )
                {
                    // InventoryCheck
                    AIInventory PossibleInventory = FindAIInventory( PossibleAI );
                    if( PossibleInventory != null )
                    {
                        if( CheckAIBehaviours( PossibleAI ) )
                        {
                            CollectableItem PossiblePickPocketItem = FindPickpocketItem( PossibleInventory );
                            if( PossiblePickPocketItem != null )
                            {
                                displayPicPocketPrompt = true;
                                ShowPrompt( HUDPrompt.PromptType.PickPocket, PlayerControls.ActionMapEntry.PickPocket, PlayerControls.ActionType.Pressed, ref _PickPocketPromptHandle );

                                // An Interact press takes the item while the prompt conditions
                                // hold; each press moves only the first collectable found.
                                if( m_PlayerControls.GetValue( PlayerControls.ActionMapEntry.Interact, PlayerControls.ActionType.Pressed, PlayerControls.CallingContext.Detect ) > 0.0f )
                                {
                                    // pickpocket item
                                    m_Inventory.PickPocketCollectable( PossibleInventory, PossiblePickPocketItem );
                                    m_AudioManager.Play( "Int_PickPocket", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct( true ), false, null, null, 1.0f, 1.0f, null, 0 );

                                    // record stat
                                    StatEventSystem.ReportStat( StatsEvent.PickPocketed, m_PlayerControl, null );
                                }
                            }
                        }
                    }
                }
            }
        }

        if( !displayPicPocketPrompt ) { HidePrompt( ref _PickPocketPromptHandle ); }
    }

    /// <summary>
    /// Aiming at an NPC in HoldUp within threatenMaxDistance shows the threaten prompt. Pressing
    /// UseItem then starts the player's threaten and the NPC's cower animations, pushes a Scared
    /// behaviour, blocks behaviour changes and drops the NPC's collectables.
    /// </summary>
    private void ThreatenCheckUpdate()
    {
        bool allowDisplayThreatenPrompt = false;

        // Releasing UseItem resets the player's threaten value to None, whatever the aim checks
        // below find.
        if ( m_PlayerControls.GetValue( PlayerControls.ActionMapEntry.UseItem, PlayerControls.ActionType.Released, PlayerControls.CallingContext.Detect ) > 0.0f )
        {
            m_AnimatedObjComponent.SetAnimationInt( AnimationID.ThreatenInteraction, (int) AnimatedObj.ThreatenInteraction.ThreatenInteraction_None );
        }

            if ( m_MovingEntity.CurrentEnemyBeingMeleeAttacked == null && m_PlayerControl.AimableInventoryItem != null && m_PlayerControl.AimableInventoryItem.aiming )
            {
                AINPC aimTarget = FindAimedAtNPC();
                if( aimTarget != null && CheckAIBehavioursForThreaten( aimTarget ) &&
                    Vector3.Distance( gameObject.transform.position, aimTarget.gameObject.transform.position ) < threatenMaxDistance )
                {
                    allowDisplayThreatenPrompt = true;

                    ShowPrompt( HUDPrompt.PromptType.Environment, PlayerControls.ActionMapEntry.Threaten, PlayerControls.ActionType.Pressed, ref _ThreatenPromptHandle );

                    //Input check here
                    if( m_PlayerControls.GetValue( PlayerControls.ActionMapEntry.UseItem, PlayerControls.ActionType.Pressed, PlayerControls.CallingContext.Detect ) > 0.0f )
                    {
                        // Set player animation.
                        m_AnimatedObjComponent.SetAnimationInt( AnimationID.ThreatenInteraction, (int)AnimatedObj.ThreatenInteraction.ThreatenInteraction_Start );
                        // Set Ai animation.
                        aimTarget.AnimatedObjComponent.SetAnimationInt( AnimationID.ThreatenReaction, (int)AnimatedObj.ThreatenReaction.ThreatenReaction_Cower );
                        
                        // Add the scared behaviour.
                        Scared scaredBehaviour = ScriptableObject.CreateInstance<Scared>();
                        scaredBehaviour.ScaredTime = 20.0f;
                        // If the stack refuses the change, the new ScriptableObject is destroyed
                        // so it is not left unreferenced.
                        if ( aimTarget.BehaviourStack.AllowBehaviourChange( BehaviourStack.BehaviourStackChangeBlockReason.Scared ) )
                        {
                            aimTarget.BehaviourStack.AddToStackWithoutPreservation( scaredBehaviour );
                        }
                        else
                        {
                            // (Here as a safety, but it should never really trigger).
                            Destroy( scaredBehaviour );
                        }

                        // This is a hard ask on the Ai to prevent scared being swapped out until the animation ends and they drop their items.
                        aimTarget.BehaviourStack.BlockBehaviourChange( BehaviourStack.BehaviourStackChangeBlockReason.Scared );

                        // Drop the collectables.
                        DropThreatenedAICollectables( aimTarget );
                    }
                }
            }

        // Closes the threaten prompt whenever any condition failed this frame.
        if ( !allowDisplayThreatenPrompt ) { HidePrompt( ref _ThreatenPromptHandle ); }
    }

    /// <summary>
    /// Returns the AINPC found from the aimed item's AimTarget, or null when there is no aim target
    /// or no AINPC on it.
    /// </summary>
    private AINPC FindAimedAtNPC()
    {
        if ( m_PlayerControl.AimableInventoryItem.AimTarget != null )
        {
            AINPC aimTarget = MovingEntity.GetAINPC( m_PlayerControl.AimableInventoryItem.AimTarget, true );
            if ( (bool)aimTarget )
            {
                return aimTarget;
            }
        }
        return null;
    }

    private bool CheckAIBehavioursForThreaten( AI PossibleAI )
    {
        // Only threaten if we are currently holding up.
        if ( !PossibleAI.BehaviourStack.CurrentBehaviourIsType<HoldUp>() ) { return false; }
        return true;
    }

    /// <summary>
    /// Does nothing for null; otherwise every collectable in the NPC's inventory is dropped, not
    /// only the first.
    /// </summary>
    private void DropThreatenedAICollectables( AINPC aiNPC )
    {
        if ( aiNPC != null )
        {
            aiNPC.inventory.DropAllCollectables();
        }
    }
}
