/*
 * Guard behaviour built on AI: greeting checks, combat threat reporting, a networked interrogation
 * pistol and a radio prop held in the hands, class-based VO and kill scores, variant health and
 * clothing, and tannoy VO. Start_DiscoverComponents initialises the greeting and threat-reporter
 * helpers that MovingEntityUpdate then drives on each update, and OnDestroy tears them down.
 * Start_Setup applies character details, adds the pistol and attaches the radio to the left hand.
 * Guards share a static tannoy slot separate from the NPC one and play no timed tannoy VO while
 * any NPC is registered.
 */
using UnityEngine;

public class AINormal : AI
{
    /// <summary>
    /// Guard tannoy wait bounds in seconds, twice the NPC ones.
    /// </summary>
    protected const float kMinTimeBetweenTannoyVO = 60.0f;
    protected const float kMaxTimeBetweenTannoyVO = 120.0f;
    private Alarm m_NearAlarm;
    /// <summary>
    /// Local copy of whether the pistol is shown; it changes only when the RPC runs, so every
    /// client applies the same value.
    /// </summary>
    private bool m_netStateInterrogatePistolEnabled;
    private AIGreetings m_greetings = new AIGreetings();
    public AICombatThreatReporter m_aiCombatThreatReporter = new AICombatThreatReporter();
    /// <summary>
    /// Scene view id kept from an RPC that arrived before the right hand was ready; -1 means none
    /// is pending.
    /// </summary>
    private int m_interrogatePistolSceneViewIDFromRPC = -1;

    /// <summary>
    /// Shared by every guard; holds the guard whose tannoy line is playing, or null when the slot
    /// is free.
    /// </summary>
    private static AINormal m_guardPlayingTannoyVO = null;


	#region AI_Normal_Functions

	public Alarm NearAlarm {
		set { m_NearAlarm = value; }
		get { return m_NearAlarm; }
	}

    public bool netStateInterrogatePistolEnabled
    {
        set
        {
            // Setting an unchanged value sends nothing; otherwise only the master client or an
            // offline game sends the RPC to every client, itself included, and the field is
            // updated only when that RPC runs.
            if (m_netStateInterrogatePistolEnabled != value)
            {
                if (NetManager.offlineMode || NetManager.isMasterClient)
                {
                    if (NetView != null)
                        NetView.RPC("RPC_netStateInterrogatePistolEnabled", NetTargets.All, value);
                    else
                        Debug.LogErrorFormat(this, "gun.set_netStateInterrogatePistolEnabled: NetView component missing from {0}", gameObject.name);
                }
            }
        }
    }


    [PunRPC]
    public void RPC_netStateInterrogatePistolEnabled(bool enabled)
    {
        m_netStateInterrogatePistolEnabled = enabled;

        if (m_InterrogatePistol != null)
        {
            m_InterrogatePistol.gameObject.SetActive(m_netStateInterrogatePistolEnabled);
            if (m_netStateInterrogatePistolEnabled)
            {
                // A shown pistol takes its parent's layer so it matches the hand it is attached
                // to.
                m_InterrogatePistol.gameObject.layer = m_InterrogatePistol.transform.parent.gameObject.layer;
            }
        }
    }

        public Gun m_InterrogatePistol { get; set; }

        public GameObject m_RadioGO { get; set; }
    
    public void SetRadioObjectState(bool Active)
    {
        if (m_RadioGO != null)
        {
            if(Active)
            {
                // GetComponentsInChildren also returns the radio's own transform, so the root and
                // every descendant take this guard's layer before it is shown; deactivating leaves
                // layers unchanged.
                Transform[] am_RadioGOChilds = m_RadioGO.GetComponentsInChildren<Transform>();
                foreach(var c in am_RadioGOChilds)
                {
                    GameObject o =  c.gameObject;
                    o.layer = gameObject.layer;
                }
                
            }

            m_RadioGO.SetActive(Active);
        }
    }
    #endregion

    #region AINormal_Lifetime_Main_Functions
    protected override void Awake()
    {
        base.Awake();

        BipedAnimComponent = GetComponent<AnimatedObject>();
    }

    protected override void OnDestroy()
    {
        // Helpers are cleaned up and dropped before the base teardown; the pistol's owner link is
        // cleared before it is passed to Destroy.
        if (m_greetings != null)
        {
            m_greetings.CleanUp();
            m_greetings = null;
        }

        if (m_aiCombatThreatReporter != null)
        {
            m_aiCombatThreatReporter.CleanUp();
            m_aiCombatThreatReporter = null;
        }

        if (m_InterrogatePistol != null)
        {
            m_InterrogatePistol.owner = null;
            Destroy(m_InterrogatePistol);
            m_InterrogatePistol = null;
        }
        base.OnDestroy();
    }

    protected override void Start_DiscoverComponents()
    {
        base.Start_DiscoverComponents();

        // Must run before the first update, since UpdateCheckGreetings clears and fills the lists
        // that Init creates.
        m_greetings.Init(this);
        m_aiCombatThreatReporter.Init(this, m_LevelData);
    }

    protected override void Start_Setup()
    {
        base.Start_Setup();

        // Character details, when present, override the animator controller and avatar and supply
        // the hand and spine bones, so the pistol added next uses the right-hand position from
        // those details.
        if (m_CharacterDetails != null)
        {
            m_RightHandPosition = m_CharacterDetails.RightHandPosition;
            m_LowerSpine = m_CharacterDetails.lowerSpine;
            if (m_Animator != null)
            {
                //Override the animations to the ones specified in the character details.
                m_Animator.runtimeAnimatorController = m_CharacterDetails.animationController;
                m_Animator.avatar = m_CharacterDetails.animationAvatar;
            }
            if (m_Inventory != null)
            {
                m_Inventory.m_RightHand = m_CharacterDetails.RightHandPosition;
            }
        }

        AddInterrogatePistol();
        
        // The radio is placed at the left hand's pose and parented to it so it follows the hand;
        // it shares the "(NonInventoryItem)" name prefix with the pistol.
        m_RadioGO = Instantiate(m_AIManager.RadioPrefab);
        m_RadioGO.transform.position = m_inventory.m_LeftHand.transform.position;
        m_RadioGO.transform.rotation = m_inventory.m_LeftHand.transform.rotation;
        m_RadioGO.transform.parent = m_inventory.m_LeftHand.transform;

        m_RadioGO.name = "(NonInventoryItem)Radio";
    }
    #endregion

    #region AI Functions

    protected override void SetClassVO() {
        // Without a random source or ClassType the range stays unchanged but is still marked as
        // set; types outside the cases below do the same.
        if (null != m_random && null != ClassType) {
            switch (ClassType.StartingType) {
                case ClassType.type.type1:
                    // Types 1 to 3 pick one of two VO sets with even odds.
                    if(m_random.Range(0f, 1f) <= 0.5f) {
                        m_classVORange = (int) VOManager.VOClass.GuardClass1VO1;
                    } else {
                        m_classVORange = (int) VOManager.VOClass.GuardClass1VO2;
                    }
                    break;
                case ClassType.type.type2:
                case ClassType.type.type3:
                    if(m_random.Range(0f, 1f) <= 0.5f) {
                        m_classVORange = (int) VOManager.VOClass.GuardClass23VO1;
                    } else {
                        m_classVORange = (int) VOManager.VOClass.GuardClass23VO2;
                    }
                    break;
                case ClassType.type.type4:
                case ClassType.type.type5:
                    // Types 4 and 5 split 0 to 3 into thirds: a draw of 1.7 fails the first test
                    // and passes the second, giving GuardClass45VO2.
                    float randomVOValue = m_random.Range(0f, 3f);
                    if (randomVOValue <= 1f) { m_classVORange = (int) VOManager.VOClass.GuardClass45VO1; }
                    else if (randomVOValue <= 2f) { m_classVORange = (int) VOManager.VOClass.GuardClass45VO2; }
                    else { m_classVORange = (int) VOManager.VOClass.GuardClass45VO3; }
                    break;
            }
        }
        m_classVORangeSet = true;
    }

    private void AddInterrogatePistol()
    {
        // A pending id means the RPC arrived before the hand existed, so the pistol is built from
        // it now without another RPC.
        if (m_interrogatePistolSceneViewIDFromRPC != -1)
        {
            _AddInterrogatePistol(m_interrogatePistolSceneViewIDFromRPC);
        }
        else if (NetManager.offlineMode || NetManager.isMasterClient)
        {
            // The master allocates one scene view id and sends it to all clients so every copy of
            // the pistol shares it; other clients wait for that RPC.
            if (NetView != null)
                NetView.RPC("RPC_AddInterrogatePistol", NetTargets.All, (short)NetManager.AllocateSceneViewID());
            else
                Debug.LogErrorFormat(this, "AINormal.AddInterrogatePistol : NetView component missing from {0}", gameObject.name);
        }
    }

    [PunRPC]
    public void RPC_AddInterrogatePistol(short sceneViewID)
    {
        // The id travels as a short and is widened to int here.
        _AddInterrogatePistol(sceneViewID);
    }

    private void _AddInterrogatePistol(int sceneViewID)
    {
        // If the inventory or right hand is not ready, the id is stored and AddInterrogatePistol
        // uses it later during setup.
        if (m_inventory != null && m_inventory.m_RightHand != null)
        {
            var obj = m_AIManager.InterrogatePistolPrefab;
            if (obj != null)
            {
                var name = "(NonInventoryItem)InterrogatePistol" + sceneViewID;
                GameObject go = null;
                try
                {
                    // Any exception while instantiating or attaching the pistol is logged, and the
                    // created object, if any, is destroyed.
                    go = NetHelpers.Instantiate(sceneViewID, obj, Vector3.zero, Quaternion.identity);
                    m_InterrogatePistol = go.GetComponent<Gun>();
                    m_InterrogatePistol.InitInterrogatePistol();
                    m_InterrogatePistol.pickup_Trigger.enabled = false;

                    // Placed at the right hand's pose first, then parented so it follows the hand.
                    m_InterrogatePistol.transform.position = m_inventory.m_RightHand.transform.position;
                    m_InterrogatePistol.transform.rotation = m_inventory.m_RightHand.transform.rotation;
                    m_InterrogatePistol.transform.parent = m_inventory.m_RightHand.transform;

                    m_InterrogatePistol.name = name;
                    m_InterrogatePistol.m_currentOrLastOwnerMovingEntity = this;
                }
                catch (System.Exception e)
                {
                    Debug.LogError("Failed to instantiate " + name + " correctly." + e.Message);
                    if (go != null) Destroy(go);
                }
            }
        }
        else
        {
            m_interrogatePistolSceneViewIDFromRPC = sceneViewID;
        }
    }

    protected override void MovingEntityUpdate()
    {
        base.MovingEntityUpdate();
        
        // Runs after the base update: greetings, then the rifle mask, then the threat reporter.
        UpdateGreetings();
        AnimationRifleMaskCheck();

        m_aiCombatThreatReporter.Update();
    }
    #endregion

    #region AINormal
    private void UpdateGreetings()
    {
        // ShouldGreet fills updateTime by ref, and greeting checks run only when it returns true.
        UpdateTime updateTime = null;
        if (ShouldGreet(ref updateTime))
        {
            m_greetings.UpdateCheckGreetings(updateTime);
        }
    }
	#endregion

    private void AnimationRifleMaskCheck()
    {
        // Only while a weapon is held: any interaction, reaction or turning sets the rifle mask to
        // 1, and base-layer locomotion or idle sets it to 0; in any other state the previous value
        // is kept.
        if (m_Animator.GetInteger(AnimationID.HeldWeaponType) > 0)
        {
            if (m_Animator.GetInteger(AnimationID.GeneralInteraction) > 0
                || m_Animator.GetInteger(AnimationID.HumanInteraction) > 0
                || m_Animator.GetInteger(AnimationID.HumanReaction) > 0
                || m_Animator.GetInteger(AnimationID.TurningIndicator) > 0)
            {
                m_AnimatedObjComponent.SetAnimationFloat(AnimationID.HoldingRifleMask, 1.0f);
            }
            else if (m_Animator.GetCurrentAnimatorStateInfo(0).IsID(AnimationStateID.ForwardsLocomotion)
                || m_Animator.GetCurrentAnimatorStateInfo(0).IsID(AnimationStateID.Idle))
            {
                m_AnimatedObjComponent.SetAnimationFloat(AnimationID.HoldingRifleMask, 0.0f);
            }
        }
    }

	public override void HealthChanged(Health health, float oldHealth, float newHealth, float stunTime, DamageDealer doneBy, DamageDealer.DamageType damageType, ItemKing.Item itemType, Vector3 damagePoint) {
		base.HealthChanged(health, oldHealth, newHealth, stunTime, doneBy, damageType, itemType, damagePoint);

	    // Scoring needs a player damager and a death; the detection cancel at the end runs for any
	    // damager.
	    if(doneBy != null && doneBy.IsPlayer)
	    {
	        if ( health.Dead() )
	        {               
				// We do these checks here as well because AIs don't take any damage from SuperKill, so AIVitalsHitBox.cs can't do the check because the AIs are left alive by the DamageAndForce()
				if (DamageDealer.DamageType.QuietTakedown == damageType
					|| DamageDealer.DamageType.LoudTakedown == damageType
					|| DamageDealer.DamageType.QuietTakedownSeated == damageType
					|| DamageDealer.DamageType.LoudTakedownSeated == damageType)
				{
					playerScoreTracking.AddScore(PlayerScoreTracking.ScoreEvent.TakedownKill, doneBy.PlayerViewID);
				}
				else
	        	{
					// Set the correct score depending on the AIs type
	        		switch(ClassType.StartingType)
	        		{
						// Each class scores its own kill event; a type outside these cases scores
						// no class kill.
						case ClassType.type.type1:
        					playerScoreTracking.AddScore(PlayerScoreTracking.ScoreEvent.KillClass1, doneBy.PlayerViewID);							break;
						case ClassType.type.type2:
							playerScoreTracking.AddScore(PlayerScoreTracking.ScoreEvent.KillClass2, doneBy.PlayerViewID);							break;
						case ClassType.type.type3:
							playerScoreTracking.AddScore(PlayerScoreTracking.ScoreEvent.KillClass3, doneBy.PlayerViewID);							break;
						case ClassType.type.type4:
							playerScoreTracking.AddScore(PlayerScoreTracking.ScoreEvent.KillClass4, doneBy.PlayerViewID);							break;
						case ClassType.type.type5:
							playerScoreTracking.AddScore(PlayerScoreTracking.ScoreEvent.KillClass5, doneBy.PlayerViewID);							break;
					}
					
					// Check for a special silent or explosive kill as well
	        		switch(damageType)
	        		{
        				// A silent or explosive kill earns a bonus on top of the class score.
        				case DamageDealer.DamageType.Silent:
        					playerScoreTracking.AddScore(PlayerScoreTracking.ScoreEvent.SilentKill, doneBy.PlayerViewID);
        					break;
        				case DamageDealer.DamageType.Explosive:
        					playerScoreTracking.AddScore(PlayerScoreTracking.ScoreEvent.ExplosiveKill, doneBy.PlayerViewID);
        					break;
        				default :
        					break;
	        		}
				}
	            
	        }
	    }

        // CANCEL DETECTION BEHAVIOURS
        if(health.Dead() || health.Stunned() || stunTime > 0) {
            // Being killed or stunned, by anyone, cancels a threat report in progress.
            m_aiCombatThreatReporter.CancelReportIfInProgress();
        }
	}
    
	#region Health
	protected override float GetStartingHealthMultiplier() {
		if(ClassType != null) {
			// Variant health is a percentage, so 150 gives a multiplier of 1.5.
			return EnemyVariants.GetVariantHealth(ClassType.m_VariantType) / 100.0f;
		}
		Debug.LogError("No class type");
		return 1.0f;
	}
    #endregion

    protected override void OnEnable()
    {
        base.OnEnable();
        // Registration in all_Guards lasts while enabled; OnDisable removes it and frees the
        // tannoy slot if this guard held it.
        Helpers.AddToArray<AINormal>(ref AIManager.all_Guards, this);
    }

    protected override void OnDisable()
    {
        Helpers.RemoveFromArrayQuick<AINormal>(ref AIManager.all_Guards, this);
        if (m_guardPlayingTannoyVO == this)
        {
            m_guardPlayingTannoyVO = null;
        }
        base.OnDisable();
    }
    
    protected override void ApplySkin() {
		if((ClassType != null) && (m_CharacterMeshRenderer != null)) {
			// The material set is chosen by the variant's material number, and only the first
			// material slot is replaced.
			CharacterDetails.MaterialSet materialSet = m_CharacterDetails.m_materialSets[EnemyVariants.GetMaterialNumber(ClassType.m_VariantType)];
			Material[] materials = new Material[m_CharacterMeshRenderer.materials.Length];
			
			// The old first material is destroyed, replaced by a new copy of the variant's cloth
			// material, and the array is written back to the renderer.
			materials = m_CharacterMeshRenderer.materials;
			
			Destroy(materials[0]);
			materials[0] = Instantiate(materialSet.m_clothMaterial);

			m_CharacterMeshRenderer.materials = materials;
		}
	}

    public void MakeRadioReport()
    {
        bool hasCachedEvents = false;
        // hasCachedEvents is set by the cache report; it, or combat or chase as the current
        // behaviour, selects CallBackup over ReportThreat.
        AIThreatEventCache.ReportCachedEvents(ref hasCachedEvents);
        MakeLocalKnowledgeGlobal();
        
        if (AIVO != null) {
            AIVO.RequestPlayVO(hasCachedEvents || BehaviourStack.CurrentBehaviourIsType<CombatBehaviour>() || BehaviourStack.CurrentBehaviourIsType<Chase>() ? VOManager.VO.CallBackup : VOManager.VO.ReportThreat, 0);
        }
    }

    /// <summary>
    /// Same flow as AINPC.UpdateTannoyVO but with the guard slot and a 60 to 120 second wait: while
    /// the slot is held the wait timer stays at zero, the owner frees it when neither guard tannoy
    /// line plays, and otherwise a line starts once the wait passes and this guard is alive, not
    /// stunned, silent and off screen.
    /// </summary>
    protected override void UpdateTannoyVO()
    {
        if (AIVO == null || m_aiDirector.CurrentThreatLevel < AlertStates.m_orange || AIManager.all_NPCs.Length > 0) { // NPC spawners must be influencing the threat level, so we need to bail out if that's the case
            return;
        }
        
        if (m_guardPlayingTannoyVO != null)
        {
            m_timeWaitedForTannoyVO = 0f;

            if (m_guardPlayingTannoyVO == this && !AIVO.IsPlayingVO(VOManager.VO.GuardTannoy) && !AIVO.IsPlayingVO(VOManager.VO.GuardTannoyPlayerDead))
            {
                m_guardPlayingTannoyVO = null;
            }
        }
        else
        {
            m_timeWaitedForTannoyVO += Time.deltaTime;
            if (m_timeWaitedForTannoyVO >= m_timeToNextTannoyVO && m_HealthComponent.Alive() && !m_HealthComponent.Stunned()
                && (!AIVO.IsPlayingAnyVO()) && IsOffScreen(GetCollider(ColliderType.Collision)))
            {
                AIVO.RequestPlayVO(VOManager.VO.GuardTannoy, 0);
                m_guardPlayingTannoyVO = this;
                m_timeToNextTannoyVO = m_random.Range(kMinTimeBetweenTannoyVO, kMaxTimeBetweenTannoyVO);
            }
        }
    }

    public bool PlayPlayerDiedTannoyVOIfCan()
    {
        // Ignores both the wait timer and the NPC check; returns true only when it played the line
        // and claimed the slot.
        if (AIVO != null && m_guardPlayingTannoyVO == null && m_aiDirector.CurrentThreatLevel >= AlertStates.m_orange && m_HealthComponent.Alive()
            && !m_HealthComponent.Stunned() && (!AIVO.IsPlayingAnyVO()) && IsOffScreen(GetCollider(ColliderType.Collision)))
        {
            AIVO.RequestPlayVO(VOManager.VO.GuardTannoyPlayerDead, 0);
            m_guardPlayingTannoyVO = this;
            return true;
        }
        
        return false;
    }
}
