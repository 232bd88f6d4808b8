/*
 * Runs a gun item that fires on per-frame requests, holds rounds in a magazine plus a reserve
 * pool, widens its aim with recoil, scales damage by distance, and shares shot and ammo counts
 * over the network. Each frame DUOUpdate handles burst timing and calls Shoot, which checks the
 * fire interval and the release latch before FireShot takes a pooled bullet trail, casts the
 * recoil ray, damages what GetHitColliders yields, alerts AI and plays effects. Remote copies
 * replay a shot when the received m_shotsFired differs from m_networkShotsFired. A static list of
 * enabled guns lets AI code ask whether any gun's light or recent muzzle flash reaches an object.
 * An unowned, empty gun fades out and deactivates itself.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using static Helpers;
using GameDebugging;
using UnityEngine;

public class Gun : AimableInventoryItem {
	// List of all gun objects currently in the scene. Used by AI to check if gun light is aimed at them.
	static Gun[] m_allGuns = new Gun[0];

	/// <summary>
	/// Seconds since the last fired shot: Shoot adds the frame time to it, FireShot zeroes it, and
	/// Pickup sets it to m_FireRate so the first shot after pickup is not delayed.
	/// </summary>
	public float last_Shot{ get; set; }
	/// <summary>
	/// Magazine size; Reload tops m_AmmoCount up to this, and Drop clamps an AI's dropped ammo to
	/// it.
	/// </summary>
	public int m_AmmoCap = 6;
	/// <summary>
	/// Rounds a reload moves from the pool, set in Reload as cap minus current count, clamped to
	/// the pool.
	/// </summary>
	public int m_ReloadAmount{ get; set; }
	/// <summary>
	/// Ceiling for the reserve pool when an AI drops the gun.
	/// </summary>
	public int m_BulletPoolCap = 50;
	/// <summary>
	/// Damage multiplier reached at the end of the falloff distance; see GetDamageLerpVal.
	/// </summary>
	public float m_minFalloffDamage;
	/// <summary>
	/// Compared against last_Shot, so it is the minimum number of seconds between shots rather than
	/// shots per second.
	/// </summary>
	public float m_FireRate;
	/// <summary>
	/// When above zero, DUOUpdate fires in bursts of this many shots separated by
	/// m_BurstFireCooldownTime seconds.
	/// </summary>
	public int m_BurstFireBulletAmount;
	public float m_BurstFireCooldownTime;
	public int m_AmmoCount;
	/// <summary>
	/// Reserve rounds outside the magazine; Reload needs at least one, and FireShot clicks and asks
	/// for an automatic weapon swap when both this and the magazine are empty.
	/// </summary>
	public int m_BulletPool;
	/// <summary>
	/// Set only from tuning data in ApplyTuneableItemValues.
	/// </summary>
	public int m_ammoCrateBullets { get; private set; }
	public int m_ammoCrateBulletPool { get; private set; }
	/// <summary>
	/// PlayShotAudio uses m_shotSound when a player holds the gun and m_AIShotSound for any other
	/// owner.
	/// </summary>
	public string m_shotSound;
	public string m_AIShotSound;
	/// <summary>
	/// Ends of the range GetRagdollForceLerpVal interpolates between; the maximum applies at close
	/// range.
	/// </summary>
	public float m_MinRagdollForce = 100.0f;
	public float m_MaxRagdollForce = 200.0f;
	/// <summary>
	/// Starts far in the past so the one-second muzzle flash window in LightingUp is false until
	/// the first flash.
	/// </summary>
	private float m_timeOfLastMuzzleFlash = -1000.0f;
	public int m_HUDFlashAmmoAmount = 2;

	/// <summary>
	/// True while a burst is in progress; DUOUpdate keeps requesting shots until
	/// m_BurstFireCurrentCount reaches m_BurstFireBulletAmount.
	/// </summary>
	private bool m_BurstFireEnaged;
	private int m_BurstFireCurrentCount;
	/// <summary>
	/// Counts up between bursts; a new burst can start only once it reaches
	/// m_BurstFireCooldownTime.
	/// </summary>
	private float m_BurstFireCooldownTimer;

	/// <summary>
	/// After each player shot FireShot sets m_RequireFireRelease, so the trigger must be released
	/// between shots.
	/// </summary>
	public bool m_isSemiAutomatic;

	/// <summary>
	/// When set, each damaging hit also moves the child death volume to the impact and gives it
	/// m_explosiveBulletBlastRadius.
	/// </summary>
	public bool m_explosiveBullets;
	private ExplosiveBulletDeathVolume m_explosiveBulletDeathVolume;
	private SphereCollider m_explosiveBulletDeathVolumeSpherCollider;
	private float m_explosiveBulletBlastRadius;

	/// <summary>
	/// Picks the random rotation axis for recoil; created in Awake and disposed in OnDestroy.
	/// </summary>
	private BasicRand m_recoilRand;
	/// <summary>
	/// The hit the default GetHitColliders yields; GetHitPositionWithRecoil fills it, so it must
	/// run before the hits are enumerated.
	/// </summary>
	private RaycastHit m_recoilHit;
	/// <summary>
	/// Current spread cone in degrees; each shot widens it up to MaxSpreadAngle and UpdateRecoil
	/// narrows it back towards MinSpreadAngle.
	/// </summary>
	private float m_currentRecoilAngle;
	private ItemSpreadData m_itemSpreadData;

	VibrationPlayer m_gunVibration;
	/// <summary>
	/// Recomputed at the start of each DUOUpdate: true with no NetView or when the local peer owns
	/// it. Ammo changes, burst logic and animation checks depend on it.
	/// </summary>
	bool m_netViewIsMine;

	/// <summary>
	/// When true FireShot skips m_playerStats.ItemUsed; it is protected so derived guns can set it.
	/// </summary>
	protected bool m_customItemUseTracking = false;

	/// <summary>
	/// Set by PlayGunClickedSound and cleared only by ResetGunClickSFXLatch, so the click plays
	/// once until then.
	/// </summary>
	bool m_gunClickSFXLatch;
	
	private const int kMaxConcurrentGunShotSounds = 3;
	/// <summary>
	/// A ring of three sound instances; PlayShotAudio stops and reuses the slot at
	/// m_nextGunShotIndex, so at most three shot sounds overlap.
	/// </summary>
	AudioClipInstance[] m_gunShotSounds;
	int m_nextGunShotIndex = 0;

	/// <summary>
	/// One static slot shared by every gun and overwritten before each Play call, for the room size
	/// of shot sounds and the weapon type of reload sounds.
	/// </summary>
	static KeyValuePair<string, AudioParameterValue>[] m_audioParams = new KeyValuePair<string, AudioParameterValue>[1];
	const string kShotSoundRoomSizeParameterKey = "Room Size";
	/// <summary>
	/// Roofs closer than this many units shrink the reverb tail passed to ReverbVolume.
	/// </summary>
	private const float m_maxRoomHeightForAudio = 5.0f;

	/// <summary>
	/// Gives the integer sent as the "Weapon Type" audio parameter in ReloadAudio; item types
	/// missing here play no reload sound and log an error once.
	/// </summary>
	Dictionary<ItemKing.Item, int> ReloadAudioDic = new Dictionary<ItemKing.Item, int>(ItemKing.ItemEqualityComparer.Default)
	{
		{ItemKing.Item.Bossburg120Shotgun, 0},
		{ItemKing.Item.LoudPistol, 1},
		{ItemKing.Item.MachinePistol, 2},
		{ItemKing.Item.MP5, 3},
		{ItemKing.Item.Revolver, 4},
		{ItemKing.Item.SniperRifle, 5},
		{ItemKing.Item.PistolCrossbow, 6},
		{ItemKing.Item.SawnoffShotgun, 7},
		{ItemKing.Item.CombatRifle, 8},
		{ItemKing.Item.Pistol, 9},
		{ItemKing.Item.CombatShotgun, 10},
		{ItemKing.Item.AssaultRifle, 11},
		{ItemKing.Item.StunGun, 12},
		{ItemKing.Item.ExplosiveCrossbow, 13},
		{ItemKing.Item.SilentMP5, 14},
		{ItemKing.Item.SilentMachinePistol, 15},
		{ItemKing.Item.Neuraliser, 16},
		{ItemKing.Item.AutoCrossbow, 17},
		{ItemKing.Item.RemoteHackGun, 18},
	};
	/// <summary>
	/// Kept so StopReloadAudio can stop the reload sound that ReloadAudio started.
	/// </summary>
	AudioClipInstance m_ReloadAudioInstance = new AudioClipInstance();

	public enum AmmoType
	{
		None,
		PistolAmmo,
		HeavyPistolAmmo,
		BossburgShotgunAmmo,
		AutomaticPistolAmmo,
		AutomaticRifleAmmo,
		SemiAutomaticRifle,
		PistolCrossbowAmmo,
		SniperRifleAmmo,
		StunGunAmmo,
		RemoteHackGunAmmo,
        CombatShotgunAmmo,
		SawnoffShotgunAmmo,
		ExplosiveCrossbowAmmo,
        AutoCrossbowAmmo
	};
	
	/// <summary>
	/// Reload casts these values to int and writes them to the animator's Reload parameter, so
	/// reordering them changes the animation chosen; DoShowLight treats any Reload value above zero
	/// as reloading.
	/// </summary>
	public enum ReloadType
	{
		None,
		Rifle,
		Pistol,
		Crossbow,
		PumpActionShotgun,
		Revolver,
		SawnOffShotgun,
		AssaultRifle
	};

	/// <summary>
	/// Also selects the idle animation set in AssignIdleAnimationTypes.
	/// </summary>
	public ReloadType m_ReloadType;

	/// <summary>
	/// Requested lasts for one Shoot call, which resets it to Stop whether or not a shot fired, so
	/// continuous fire needs RequestFire every frame.
	/// </summary>
	public enum FireState
	{
		Stop,
		Requested
	};
	FireState m_fireBulletState = FireState.Stop;
	/// <summary>
	/// Shots fired by the owning peer; serialized so remote copies can see new shots.
	/// </summary>
	int m_shotsFired = 0;
	/// <summary>
	/// On remote copies, the m_shotsFired value last replayed; Shoot then sets it equal to
	/// m_shotsFired, so one replayed shot covers however far the count advanced.
	/// </summary>
	int m_networkShotsFired = 0;

	public FireState fireBulletState { get { return m_fireBulletState; } }

	/// <summary>
	/// Request that the gun fires once.
	/// </summary>
	/// <remarks>
	/// Shot logic works as a request, not a continuous fire.
	/// </remarks>
	public void RequestFire()
	{
		m_fireBulletState = FireState.Requested;
	}

	public AmmoType m_AmmoType;
	/// <summary>
	/// Left unchanged by AssignIdleAnimationTypes for reload types None and Crossbow.
	/// </summary>
	public int[] m_IdleAnimationTypes{ get; set; }

	/// <summary>
	/// Recorded by MuzzleFlash so LightingUp can test visibility from where the last flash
	/// happened.
	/// </summary>
	Vector3 m_lastMuzzleFlashPosition;
	Vector3 m_lastMuzzleFlashForwards;

	// Changes to the graphics
	public GameObject m_muzzleFlashSmokeParticlePosition;
	public GameObject m_muzzleFlashSmokeParticles;
	public ParticleSystem m_muzzleFlashParticleSystem;
	public GameObject m_MagazineParticle;
	public GameObject m_MagazineSpawnPoint;
	public GameObject m_GunMagazineModel;
	/// <summary>
	/// Cached in Awake, inactive children included; DUOUpdate switches lights by activating these
	/// GameObjects.
	/// </summary>
	Light[] m_lights;
	GameObject[] m_lightGOs;
	Renderer m_MagazineRenderer;
	/// <summary>
	/// Set once code has written through Renderer.material, which gives the renderer its own
	/// material instance, so OnDestroy and UpdateGunFade destroy that instance.
	/// </summary>
	bool m_destroyRendererMaterial = false;
	bool m_destroyMagazineRendererMaterial = false;

	// Requires fire button to be released before it can fire again
	bool m_RequireFireRelease = false;
	/// <summary>
	/// Records that the caller reported a release; Shoot consumes it.
	/// </summary>
	bool m_RequestedFireRelease = false;

	public int[] m_ThreatLevelIdleAnimations;
	public Material m_FadeMaterial;

	/// <summary>
	/// Makes ShotFired a one-frame pulse: FireShot sets the animator bool and the next DUOUpdate
	/// clears it.
	/// </summary>
	bool m_setShotFiredAnimationBool = false;

	/// <summary>
	/// Last state applied to the light GameObjects, so they are toggled only when the wanted state
	/// changes.
	/// </summary>
	bool m_showLight = false;

	/// <summary>
	/// The magazine state callers asked for; SetMagazineVisibleState also hides the model while the
	/// gun renderer is off.
	/// </summary>
	bool m_desiredGunMagazineVisibleState = true;
	bool m_netStateRendererEnabled = true;
	/// <summary>
	/// Only offline or on the master client does a change send an RPC; the stored value changes
	/// when the RPC arrives, and NetTargets.All includes the sender.
	/// </summary>
	public bool netStateRendererEnabled
	{
		set
		{
			if( m_netStateRendererEnabled != value )
			{
				if( NetManager.offlineMode || NetManager.isMasterClient )
				{
					if( NetView != null )
					{
						NetView.RPC( "RPC_netStateRendererEnabled", NetTargets.All, value );
					}
					else
					{
						Debug.LogErrorFormat( this, "gun.set_netStateRendererEnabled: NetView component missing from {0}", gameObject.name );
					}
				}
			}
		}
	}
	[PunRPC]
	public void RPC_netStateRendererEnabled( bool enabled )
	{
		m_netStateRendererEnabled = enabled;
		if( m_Renderer != null )
		{
			m_Renderer.enabled = m_netStateRendererEnabled;
		}
	}

    protected override int aimMessage { get { return AnimationID.AimingGun; } }
    public override Vector3 forwardDirection { get { return transform.forward; } }


	public ItemKing.WeaponHoldType holdType { get { return ItemKing.GetWeaponHoldType(m_itemType); } }
	
	/// <summary>
	/// Sets up per-instance sound slots, light caches, idle animations, recoil state and optional
	/// child components before Start.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		m_gunShotSounds = new AudioClipInstance[ kMaxConcurrentGunShotSounds ];
		for( int i = 0; i < kMaxConcurrentGunShotSounds; ++i )
		{
			m_gunShotSounds[ i ] = new AudioClipInstance();
		}

		// Passing true finds lights on inactive children too, so lights switched off in the prefab
		// are still managed.
		m_lights = GetComponentsInChildren<Light>(true);
		m_lightGOs = new GameObject[ m_lights.Length ];
		for( int i = 0; i < m_lights.Length; ++i )
		{
			m_lightGOs[i] = m_lights[i].gameObject;
		}

		AssignIdleAnimationTypes();

		m_recoilRand = new BasicRand();
		m_recoilRand.Init();

		if(m_baseValues == null)
		{
			Debug.LogError("Error: No item spread data found for " + m_itemType + " please add it to the Items.json tunable base element");
		}
		m_itemSpreadData = m_baseValues.m_itemSpreadData;
		// MinSpreadAngle is nullable; when present the recoil cone starts at its minimum.
		if(m_itemSpreadData.MinSpreadAngle != null)
		{
			m_currentRecoilAngle = (float)m_itemSpreadData.MinSpreadAngle;
		}

		// Takes the first death volume among the children, inactive ones included; guns without
		// one keep a null reference.
		m_explosiveBulletDeathVolume = GetComponentsInChildren<ExplosiveBulletDeathVolume>(true).FirstOrDefault();
		if(m_explosiveBulletDeathVolume != null)
			m_explosiveBulletDeathVolumeSpherCollider = m_explosiveBulletDeathVolume.GetComponent<SphereCollider>();

		if(m_GunMagazineModel != null)
		{
			m_MagazineRenderer = m_GunMagazineModel.GetComponent<Renderer>();
		}
	}

	protected override void Start()
	{
		base.Start ();

		m_gunVibration = VibrationPlayer.GetVibrationPlayer(gameObject, m_itemType.ToString());

		// Hides the gun when its holder's skinned mesh is hidden.
		if(m_currentMovingEntity != null && !m_currentMovingEntity.m_skinnedMeshRenderer.enabled)
		{
			m_Renderer.enabled = false;
		}	
	}

	/// <summary>
	/// Releases what this gun holds before the base teardown: the recoil random source, the bullet
	/// trails it took from the shared pool, any running explosion, and material instances it
	/// created.
	/// </summary>
	protected override void OnDestroy()
	{
		if(m_recoilRand != null)
		{
			m_recoilRand.Dispose();
		}

		// Without this, trails still flying when the gun is destroyed would never go back to the
		// static pool.
		ReturnBulletTrails();

		if(m_explosiveBulletDeathVolume != null)
			m_explosiveBulletDeathVolume._StopExploding();

		if( m_destroyRendererMaterial && m_Renderer != null )
		{
			Destroy( m_Renderer.material );
		}

		if( m_destroyMagazineRendererMaterial && m_MagazineRenderer != null )
		{
			Destroy( m_MagazineRenderer.material );
		}

		base.OnDestroy();
	}

    protected override void OnEnable()
    {
        base.OnEnable();
        // Registers the gun for the static lighting queries while enabled.
        AddToArray(ref m_allGuns, this);
    }
    
    protected override void OnDisable()
    {
        RemoveFromArrayQuick(ref m_allGuns, this);
        base.OnDisable();
    }

	/// <summary>
	/// Chooses the idle animation sets from the reload type and the threat-level set from the hold
	/// type; unmatched types leave the previous arrays.
	/// </summary>
	void AssignIdleAnimationTypes()
	{
		if( m_ReloadType == ReloadType.Rifle || m_ReloadType == ReloadType.AssaultRifle )
		{
			m_IdleAnimationTypes = new int[] { 5, 6, 7 };
		}
		else if( m_ReloadType == ReloadType.Pistol )
		{
			m_IdleAnimationTypes = new int[] { 3, 4 };
		}
		else if( m_ReloadType == ReloadType.Revolver )
		{
			m_IdleAnimationTypes = new int[] { 4 };
		}
		else if( m_ReloadType == ReloadType.PumpActionShotgun || m_ReloadType == ReloadType.SawnOffShotgun )
		{
			m_IdleAnimationTypes = new int[] { 6, 7 };
		}

		if( holdType == ItemKing.WeaponHoldType.SingleHand )
		{
			m_ThreatLevelIdleAnimations = new int[] { 8 };
		}
		else if( holdType == ItemKing.WeaponHoldType.BothHands )
		{
            m_ThreatLevelIdleAnimations = new int[] { 9 };
		}
	}

	/// <summary>
	/// Only guns that did not start as player items and that have at least one light count as
	/// carrying a light.
	/// </summary>
	public bool HasLight()
	{
		return !OriginallyAPlayerItem && m_lights.Length > 0;
	}

	/// <summary>
	/// The stun gun, neuraliser and remote hack gun never reveal AI by muzzle flash.
	/// </summary>
	public bool MuzzleFlashLightsUpAI()
	{
		return m_itemType != ItemKing.Item.StunGun && m_itemType != ItemKing.Item.Neuraliser && m_itemType != ItemKing.Item.RemoteHackGun;
	}

    /// <summary>
    /// True when the gun's first light reaches go, or when a muzzle flash happened within the last
    /// second and go is visible from the flash position and direction for a point light with the
    /// arguments 3.0 and 0.0.
    /// </summary>
    public bool LightingUp( GameObject go )
    {
        if(HasLight())
        {
            if(m_lights.Length > 1)
            {
				Debug.LogWarning("This code assumes a single light", this);
            }

            if (LightRaycaster.Visible(go, m_lights[0]))
            {
                return true;
            }
        }

        if( MuzzleFlashLightsUpAI() &&
            (Time.timeSinceLevelLoad - m_timeOfLastMuzzleFlash) <= 1.0f &&
            LightRaycaster.Visible(go, LightType.Point, m_lastMuzzleFlashPosition, m_lastMuzzleFlashForwards, 3.0f, 0.0f) )
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Stops at the first enabled gun whose light or flash reaches go.
    /// </summary>
    public static bool AnyLightingUp(GameObject go)
    {
        bool lit = false;

        for (int i = 0, count = m_allGuns.Length; i < count; ++i)
        {
            var gun = m_allGuns[i];
            if (gun.LightingUp(go))
            {
                lit = true;
                break;
            }
        }

        return lit;
    }

    /// <summary>
    /// Returns the player behind the first player-owned gun that has a vision sense target and
    /// lights up go, or null when none does.
    /// </summary>
    public static PlayerControl AnyPlayerLightingUp(GameObject go)
    {
        PlayerControl player = null;

        for (int i = 0, count = m_allGuns.Length; i < count; ++i)
        {
            var gun = m_allGuns[i];
            if (gun.m_ownerIsPlayer &&
                gun.GetOwnerVisionSenseTarget() != null &&
                gun.LightingUp(go))
            {
                player = gun.GetOwnerVisionSenseTarget().GetPlayer();
                break;
            }
        }

        return player;
    }

	/// <summary>
	/// 1 for two-handed guns, 0 for any other hold type.
	/// </summary>
	public int GetHoldType()
	{
		if( holdType == ItemKing.WeaponHoldType.BothHands )
		{
			return 1;
		}
		else
		{
			return 0;
		}
	}
	
	// -------------------------------------------------------------
	public void MuzzleFlash()
	{
		if( m_muzzleFlashSmokeParticles != null )
		{
			GameObject goToDestroy = Instantiate(m_muzzleFlashSmokeParticles, m_muzzleFlashSmokeParticlePosition.transform.position, transform.rotation);
			if( goToDestroy != null )
			{
				ChangeLayersRecursivelyRegardlessOfOldLayer(goToDestroy.transform, gameObject.layer, true);
			}
		}
		if( m_muzzleFlashParticleSystem != null )
		{
			m_muzzleFlashParticleSystem.Play();
		}

		if( m_muzzleFlashSmokeParticlePosition != null || m_muzzleFlashSmokeParticles != null )
		{
			m_timeOfLastMuzzleFlash = Time.timeSinceLevelLoad;
			m_lastMuzzleFlashPosition = m_muzzleFlashSmokeParticlePosition.transform.position;
			m_lastMuzzleFlashForwards = m_muzzleFlashSmokeParticlePosition.transform.forward;
		}
	}

	/// <summary>
	/// Picks the sound and collider by owner type, sizes the reverb tail from the room and roof
	/// height, then plays the shot in the next slot of the three-slot ring.
	/// </summary>
	public void PlayShotAudio()
	{
        // Create reverb effect
        Collider entityCollider = m_currentOrLastOwnerMovingEntity.GetCollider(MovingEntity.ColliderType.Collision);
        PlayerControl player = m_currentOrLastOwnerMovingEntity as PlayerControl;
        string audioFx = m_shotSound;
        if (player != null)
        {
            // Players register a loud noise on the UI meter for every gun except the remote hack
            // gun.
            entityCollider = player.m_regularCollider;

			if( m_itemType != ItemKing.Item.RemoteHackGun )
			{
				UI_NoiseMeter.RegisterLoudNoise();
			}
        }
        else
        {
            audioFx = m_AIShotSound;
        }

        // Scales the tail by roof distance over 5 units when a roof is closer than that: a roof
        // 2.5 units up gives 0.5; otherwise 1.
        float ReverbTail()
        {
            float modifier = 1f;
            if( m_currentOrLastOwnerMovingEntity.roofInfo.collider != null &&
                m_currentOrLastOwnerMovingEntity.roofInfo.distance < m_maxRoomHeightForAudio )
            {
                modifier = m_currentOrLastOwnerMovingEntity.roofInfo.distance / m_maxRoomHeightForAudio;
            }

            return modifier;
        }

        float reverbSize = ReverbVolume.GetReverbTailForMovingEntity(entityCollider, ReverbTail);

        // The slot being reused may still be playing a shot from three calls ago, so it is stopped
        // first.
        audioManager.Stop(m_gunShotSounds[ m_nextGunShotIndex ], true);
        m_audioParams[0] = new KeyValuePair<string, AudioParameterValue>(kShotSoundRoomSizeParameterKey, new AudioParameterValue().SetFloat(reverbSize));
        audioManager.Play(audioFx, AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(gameObject), false, m_gunShotSounds[m_nextGunShotIndex], null, 1f, 1f, m_audioParams, 0);
		// Cycles 0, 1, 2, 0 so the oldest slot is reused next.
		m_nextGunShotIndex = ( m_nextGunShotIndex + 1 ) % kMaxConcurrentGunShotSounds;
	}

	// -------------------------------------------------------------
	// Radius is the distance the bullet flies for, after the range. i.e. on shooting the range will be an extra m_falloffRange.
	public float GetDamageLerpVal(float dist) {
		// Full damage up to m_range, a linear drop to m_minFalloffDamage up to
		// rangeIncludingFalloff, the minimum from there to m_maxRange, and zero at or past
		// m_maxRange. With m_range 10, rangeIncludingFalloff 20 and minimum 0.4, a distance of 15
		// gives 0.7.
		float fDamageLerpVal = 1.0f;

		// We could shot something beyond our max Range
		if( dist < m_maxRange) {
			if( dist > m_range ) 
			{
				if( dist < rangeIncludingFalloff ) {
					float falloffInterpolation = ((dist - m_range) / (rangeIncludingFalloff - m_range));
					fDamageLerpVal = Mathf.Lerp(1.0f, m_minFalloffDamage, falloffInterpolation);
				} else {
					fDamageLerpVal = m_minFalloffDamage;
				}
			} else {
				// Default
			}
		} else {
			fDamageLerpVal = 0.0f;
		}

		return fDamageLerpVal;
	}

	/// <summary>
	/// Uses the same fraction through the falloff band; Mathf.Lerp clamps it, so hits inside
	/// m_range get the maximum force and hits past the band the minimum. Halfway with the defaults
	/// gives 150.
	/// </summary>
	public float GetRagdollForceLerpVal(float dist)
	{
		float falloffInterpolation = ((dist - m_range) / (rangeIncludingFalloff - m_range));	
		return Mathf.Lerp( m_MaxRagdollForce, m_MinRagdollForce, falloffInterpolation );
	}

	protected override float GetDamageMultiplier(GameObject hit, Vector3 hitPoint)
	{
		// The vertical part is dropped, so only horizontal distance from the gun counts towards
		// falloff.
		Vector3 delta = hitPoint - transform.position;
		delta.Set(delta.x, 0.0f, delta.z);
		
		float dist = delta.magnitude;
		float damageMultiplier = GetDamageLerpVal(dist);

		return damageMultiplier;
	}

	// -------------------------------------------------------------

	protected override void Reset(){
		// Also called from BurstFireReset, so each burst end hides the smoke position object.
		base.Reset();

		if( m_muzzleFlashSmokeParticlePosition != null ){
			m_muzzleFlashSmokeParticlePosition.SetActive(false);
		}
	}

	public override bool CanShowAimDot(){
		// The aim dot shows only when the aim target is an AI, a player or a turret.
		if( AimTarget != null && 
		    (MovingEntity.GetAI(AimTarget) != null || MovingEntity.GetPlayer(AimTarget) != null  || Turret.GetTurretFromGameObject(AimTarget) != null )){
			return true;
		}
		return false;
	}

	/// <summary>
	/// Per-frame driver: refreshes network ownership first because the firing, burst and animation
	/// checks below read it, then shoots, auto-reloads, updates the laser and light, the magazine
	/// and the fade.
	/// </summary>
	public override void DUOUpdate()
	{
		base.DUOUpdate();

		m_netViewIsMine = NetView == null || NetView.isMine;

		// Ends the ShotFired pulse set by FireShot during the previous frame.
		if( m_setShotFiredAnimationBool &&
			m_currentOrLastOwnerMovingEntity != null )
		{
			m_currentOrLastOwnerMovingEntity.AnimatedObjComponent.SetAnimationBool(AnimationID.ShotFired, false, false);
			m_setShotFiredAnimationBool = false;
		}

		bool hasOwner = owner != null;

		// Never allow shooting on remote player
		if( hasOwner )
		{
			UpdateRecoil();

			bool doBurstLogic = false;
			// Burst timing runs only on the owning peer; remote copies fall through to Shoot,
			// which replays network shots.
			if( m_netViewIsMine )
			{
				doBurstLogic = m_BurstFireBulletAmount > 0;
			}
			
			if(doBurstLogic)
			{
				// A burst starts when the cooldown has elapsed, none is running, the holder is not
				// reloading and a shot was requested.
				if( m_BurstFireCooldownTimer >= m_BurstFireCooldownTime && !m_BurstFireEnaged && !m_currentOrLastOwnerMovingEntity.Inventory.m_Reloading)
				{
					if( m_fireBulletState == FireState.Requested ){
						m_BurstFireEnaged = true;
					}
				}
				else if( !m_BurstFireEnaged )
				{
					// While cooling down, requests are discarded so they cannot fire outside a
					// burst.
					m_BurstFireCooldownTimer += Time.deltaTime;
					//Shouldn't need to be here but burst fire weirdness.
					m_fireBulletState = FireState.Stop;
				}

				if(m_BurstFireEnaged)
				{
					// Forces aiming for the whole burst, keeping m_nextShotMisses.
					SetAiming( true, m_nextShotMisses );

					// With 3 bullets and a 0.1 s fire rate this fires three shots about 0.1 s
					// apart, then resets and waits out the full cooldown. The count rises on every
					// attempt FireShot makes, including empty clicks, so an empty burst still
					// ends.
					if(m_BurstFireCurrentCount < m_BurstFireBulletAmount)
					{
						m_fireBulletState = FireState.Requested;
						Shoot( m_FireRate, Time.deltaTime );
					}
					else
					{
						BurstFireReset();
					}
				}
			}
			else
			{
				Shoot( m_FireRate, Time.deltaTime );
			}
		}

		// When we run out of ammo reload automatically if the owner is active.
		if( m_AmmoCount == 0 &&
			m_currentMovingEntity != null &&
			!m_currentMovingEntity.GetHealthComponent().Stunned() &&
			!m_currentMovingEntity.GetHealthComponent().Downed )
		{
			bool cancelReload = false;
			
			// A throwable being aimed in the selected gear slot cancels the automatic reload.
			ThrowableItem throwable = m_currentMovingEntity.Inventory.StoredGear[ m_currentMovingEntity.Inventory.m_GearSelectState ][0] as ThrowableItem;
			if( throwable != null &&
				throwable.aiming )
			{
				cancelReload = true;
			}

			if( !cancelReload )
			{
				Reload();
			}
		}

		// Cleared every frame and set again while reloading, outside a firing pose, with the gun
		// retracted, or with the renderer hidden.
		suppress_laser = false;

		bool doShowLight = false;
		if( hasOwner &&
			m_currentOrLastOwnerMovingEntity != null )
		{
			// Disable laser if reloading or firing.
			if( m_currentOrLastOwnerMovingEntity.Inventory.m_Reloading ||
				!AnimationOKToFire( m_currentOrLastOwnerMovingEntity.AnimatorComponent ) ||
				// if the gun is retracted then turn off the laser
				( m_currentOrLastOwnerMovingEntity.AnimatorComponent.isActiveAndEnabled && m_currentOrLastOwnerMovingEntity.AnimatorComponent.GetBool(AnimationID.AimingGunRetracted) ) ||
				!m_Renderer.enabled
				)
			{
				suppress_laser = true;
			}

			doShowLight = DoShowLight( m_currentOrLastOwnerMovingEntity.AnimatorComponent );
		}

		// Toggles the light GameObjects only when the wanted state differs from the last one
		// applied.
		if( doShowLight != m_showLight )
		{
			for( int i = 0, count = m_lightGOs.Length; i < count; ++i )
			{
				m_lightGOs[ i ].SetActive( doShowLight );
			}
			m_showLight = doShowLight;
		}

		// Re-applied each frame so the magazine follows changes to the gun renderer.
		UpdateMagazineVisibleState();

		// Despawn the gun if necessary.
		UpdateGunFade();
	}

	/// <summary>
	/// Clears the count and the cooldown timer, so after any burst the whole cooldown must pass
	/// before the next one; Drop uses it too.
	/// </summary>
	public void BurstFireReset()
	{
		m_BurstFireCurrentCount = 0;
		m_BurstFireCooldownTimer = 0;
		Reset();
		m_BurstFireEnaged = false;
		m_fireBulletState = FireState.Stop;
	}

	/// <summary>
	/// Remote copies skip the animator check and always allow the shot, so replayed shots are not
	/// held back by their local animation.
	/// </summary>
	private bool AnimationOKToFire( Animator animator ){
		if( m_netViewIsMine ){
			return InternalAnimationOKToFire( animator );
		}
		return true;
	}

	/// <summary>
	/// Reads the upper body layer: it must be in one of the four aiming or shooting states, with
	/// AimingGun set, not retracted and not mid-transition.
	/// </summary>
	private bool InternalAnimationOKToFire( Animator animator )
	{
		const int kUpperBodyLayerIndex = 2;
		AnimatorStateInfo currentLayerState = animator.GetCurrentAnimatorStateInfo(kUpperBodyLayerIndex);

		bool animatorStateCorrect =
			currentLayerState.IsID(AnimationStateID.AimingPistol) ||
			currentLayerState.IsID(AnimationStateID.AimingRifle) ||
			currentLayerState.IsID(AnimationStateID.ShootingPistol) ||
			currentLayerState.IsID(AnimationStateID.ShootingRifle);

		return animatorStateCorrect && animator.GetBool(AnimationID.AimingGun) && !animator.GetBool(AnimationID.AimingGunRetracted) && !animator.IsInTransition(kUpperBodyLayerIndex);
	}

	/// <summary>
	/// The light shows while aiming a gun that has one, when the pose would allow firing or a
	/// reload animation is running; it uses the internal check so remote copies test their animator
	/// as well.
	/// </summary>
	private bool DoShowLight( Animator animator ){
		if( aiming && HasLight() && Helpers.IsAnimatorInitialised(animator) ){
			if( InternalAnimationOKToFire(animator) )
			{
				return true;
			}
			if( animator.GetInteger(AnimationID.Reload) > 0 )
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Hook for derived guns, called once for each hit that has a collider, before damage is
	/// applied.
	/// </summary>
	protected virtual void BespokeShootLogic(){}

	/// <summary>
	/// When a derived gun returns true, FireShot plays the click, resets the shot timer and fires
	/// nothing.
	/// </summary>
	protected virtual bool AimTargetShouldCancelFire()
	{
		return false;
	}

	public bool RequireFireRelease()
	{
		return m_RequireFireRelease;
	}
	/// <summary>
	/// Only records the release; Shoot decides on its next request whether it clears the release
	/// requirement.
	/// </summary>
	public void RequestFireRelease()
	{
		if( !m_RequestedFireRelease )
		{
			m_RequestedFireRelease = true;
		}
	}

	/// <summary>
	/// Owning peer: a request is handled once and then cleared. If the pose allows firing and the
	/// interval has passed, a pending release clears the requirement and the shot fires unless a
	/// release is still required. A release reported before the interval has passed is consumed and
	/// instead sets the requirement again. Other peers fire once whenever the received shot count
	/// has moved on.
	/// </summary>
	protected void Shoot( float fire_Rate, float dt )
	{
		last_Shot += dt;

		if( m_netViewIsMine )
		{
			switch( fireBulletState )
			{
			case FireState.Requested:
				{
					if( AnimationOKToFire(m_currentOrLastOwnerMovingEntity.AnimatorComponent) )
					{
						if( last_Shot >= fire_Rate ){
							if( m_RequestedFireRelease )
							{
								m_RequestedFireRelease = false;
								m_RequireFireRelease = false;
							}
							if( !m_RequireFireRelease )
							{
								FireShot();
							}
						}else if( m_RequestedFireRelease ){
							m_RequestedFireRelease = false;
							m_RequireFireRelease = true;
						}
					}
					m_fireBulletState = FireState.Stop;
				}
				break;
				case FireState.Stop:
				{
					
				}
				break;
			};
		}
		else 
		{
			if( m_networkShotsFired != m_shotsFired &&
				AnimationOKToFire(m_currentOrLastOwnerMovingEntity.AnimatorComponent) )
			{
				FireShot(true);
				m_networkShotsFired = m_shotsFired;
			}
		}
	}

	/// <summary>
	/// Forces the next shot to wait for a fresh release and drops any pending one.
	/// </summary>
	public void SetFireReleasedState()
	{
		m_RequestedFireRelease = false;
		m_RequireFireRelease = true;
	}

	/// <summary>
	/// skipAmmoCheck lets remote replays and the test entry fire whatever the magazine count. On
	/// the owner a reload in progress blocks the shot entirely; on other peers it does not.
	/// </summary>
	private void FireShot( bool skipAmmoCheck=false )
	{
		int enemiesKilled = 0;

		if( AimTargetShouldCancelFire() )
		{
			PlayGunClickedSound ();
			// Protection against the look staying in a state where it tries to shoot.
			last_Shot = 0.0f;
			return;
		}

		if( !m_netViewIsMine || !m_currentOrLastOwnerMovingEntity.Inventory.m_Reloading )
		{
			if( skipAmmoCheck || m_AmmoCount > 0 )
			{
				BulletTrail bulletTrail = GetBulletTrail();

				// When the pool gives no trail, no hits are processed for this shot, but the
				// animation, sound, ammo and burst steps still run.
				if( bulletTrail != null )
				{
					// Increase recoil angle and change bullet ray to incorporate it
					m_currentRecoilAngle = Mathf.Min( (float)m_itemSpreadData.MaxSpreadAngle, m_currentRecoilAngle + LanranixMath.SquareBlend((float)m_itemSpreadData.SpreadIncreasePerShot));
					// Also fills m_recoilHit, which GetHitColliders yields below.
					Vector3 recoilAdjustedHitPos = GetHitPositionWithRecoil();

					foreach( RaycastHit hitInfo in GetHitColliders() )
					{
						// A hit without a collider is a miss, which counts a WeaponMiss score for
						// players.
						if(hitInfo.collider)
						{
							BespokeShootLogic();

							// Attack the AI dudes
							if(m_ownerIsPlayer && m_itemType != ItemKing.Item.RemoteHackGun)
							{
								PlayerControl player = m_currentOrLastOwnerMovingEntity as PlayerControl;
								if(player != null)
								{
									// Shooting with anything but the remote hack gun ends the
									// player's invisibility.
									player.ForceEndInvisibility();
								}
							}
							
							// AI-owned guns never damage AI, and m_nextShotMisses skips damage for
							// any target.
							bool friendlyFire = !ownerIsPlayer && MovingEntity.GetAI( hitInfo.collider.gameObject ) != null;
							
							if( !friendlyFire && !m_nextShotMisses )
							{
								if( m_explosiveBullets && m_netViewIsMine )
								{
									// The blast is placed 0.5 units out from the surface along its
									// normal.
									Vector3 explodePoint = hitInfo.point + 0.5f * hitInfo.normal;

									if (m_explosiveBulletDeathVolume != null)
									{
										m_explosiveBulletDeathVolume._ExplodeAt(explodePoint);
										m_explosiveBulletDeathVolume.damageDealer.Set(m_itemType, DamageDealer.DamageType.Explosive);
										m_explosiveBulletDeathVolume.damageDealer.AssignDamageFromGameObject(m_currentOrLastOwnerMovingEntity.gameObject);

										m_explosiveBulletDeathVolumeSpherCollider.radius = m_explosiveBulletBlastRadius;
									}
									else
									{
										DebugHelpers.LogErrorFormatOnceOnly(this, "Gun.FireShot - m_explosiveBulletDeathVolume is null on {0}", gameObject.name);
									}
								}

								// A return of zero or less counts as a kill for the GunKill stat.
								float dealtDamage = ApplyDamage( hitInfo.collider.gameObject, hitInfo.point, finalAimDirection );
								if( dealtDamage <= 0.0f )
								{
									++enemiesKilled;
								}
							}

							bool hitActivatedDevice = PlacedRemoteDevice.ActivePlacedMines.Contains(hitInfo.collider.gameObject);
							bool hitSecurityCam = SecurityCameraBehaviour.AllSecurityCameraGOs.Contains(hitInfo.collider.gameObject);
							
							// Only display recoil for being movable objects
							if( !hitActivatedDevice && !hitSecurityCam )
							{
								recoilAdjustedHitPos = hitInfo.point;
							}
						}
						else if(m_playerScoreTracking != null && m_ownerIsPlayer)
						{
							//Missed a shot
							m_playerScoreTracking.AddScore(PlayerScoreTracking.ScoreEvent.WeaponMiss, m_playerViewID, false);
						}
					}

					// Player shots report kills and alert every AI whose view frustum the line
					// from the muzzle to the trail end crosses; the main frustum is flagged
					// separately.
					if(ownerIsPlayer)
					{
						PlayerControl player = m_currentOrLastOwnerMovingEntity as PlayerControl;
						if (player != null && enemiesKilled > 0)
						{
							// Stat Maintenance:
							// Why does this only get logged for players then?
							StatEventSystem.ReportStat(StatsEvent.GunKill, player, new IntegerAndItemMetaData(enemiesKilled, m_itemType));
						}
						// Look for AIs that may have seen the bullets
						if(m_itemType != ItemKing.Item.StunGun && m_itemType != ItemKing.Item.Neuraliser && m_itemType != ItemKing.Item.RemoteHackGun)
						{
							AIManager aiManager = (AIManager) PersistentScripts.AIManager;
							if( aiManager != null )
							{
								const bool kWallsOccludeOwnFrustum = false;
								for( int i = 0, count = AIManager.all_AI.Length; i < count; ++i )
								{
									AI ai = AIManager.all_AI[ i ];
									var frusrumType = ai.VisionSensor.RayIntersectsFrustum(origin, recoilAdjustedHitPos, kWallsOccludeOwnFrustum);
									if(frusrumType != VisionSensor.FrustumType.None)
									{
										ai.SeenBullet(m_currentOrLastOwnerMovingEntity, frusrumType == VisionSensor.FrustumType.Main);
									}
								}
							}
						}
					}
					// Used for visual purpose only, does not affect anything on the gameplay side
					bulletTrail.initialize( this, recoilAdjustedHitPos );
				}

				m_currentOrLastOwnerMovingEntity.AnimatedObjComponent.SetAnimationBool(AnimationID.ShotFired, true, false);
				m_setShotFiredAnimationBool = true;

				PlayShotAudio();
				MuzzleFlash();

				//Trigger Vibration
				if( m_ownerIsPlayer && m_netViewIsMine )
				{
					UserManager.Player player = m_userManager.GetPlayerFromGameObject( UserManager.PlayerKind.Local, m_currentOrLastOwnerMovingEntity.gameObject );
					if( m_gunVibration != null && !player.Health.Dead() )
					{
						m_gunVibration.Vibrate( player.PlayerControls );
					}
				}

				last_Shot = 0.0f;

				// Only the owning peer changes ammo and the shot count; other peers receive both
				// through SerializeState.
				if( m_netViewIsMine )
				{
					m_AmmoCount--;
					m_shotsFired++;
				}
				
				if(m_isSemiAutomatic && ownerIsPlayer)
				{
					m_RequireFireRelease = true;
				}

				DebugHelpers.LogFormat(DebugHelpers.LogGroup.Gun, "FireShot {0} isMine {1}, m_AmmoCount {2}, m_shotsFired {3}", gameObject.name, m_netViewIsMine, m_AmmoCount, m_shotsFired);

				if(m_playerStats != null && !m_customItemUseTracking)
				{
					m_playerStats.ItemUsed(m_itemType);
				}
			}
			else
			{
				// A click with an empty pool also tries an automatic weapon swap and drops the
				// magazine; with rounds left in the pool the automatic reload in DUOUpdate handles
				// it.
				if( m_BulletPool == 0 )
				{
					PlayGunClickedSound ();
					m_currentOrLastOwnerMovingEntity.Inventory.AttemptAutoGunSwap();

					if(m_GunMagazineModel != null && m_GunMagazineModel.activeInHierarchy)
					{
						CreateMagazineParticle();
					}
				}

				// Protection against the look staying in a state where it tries to shoot.
				last_Shot = 0.0f;
			}

			// Update burst fire count if its needed.
			if(m_BurstFireBulletAmount > 0)
			{
				m_BurstFireCurrentCount++;
			}
		}
	}

	private void PlayGunClickedSound()
	{
		// Only play the sound once until we've stopped firing.
		if( !m_gunClickSFXLatch )
		{
			m_gunClickSFXLatch = true;
			audioManager.Play("GunClick", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(gameObject), false, null, null );
		}
	}

	/// <summary>
	/// Once more than SpreadCoolDownDelay seconds pass without a shot, the cone shrinks by
	/// SpreadCoolDownRate per second down to the minimum: 5 degrees at rate 10 over 0.1 s becomes
	/// 4. A null MinSpreadAngle makes the lifted comparison false, so no narrowing occurs.
	/// </summary>
	void UpdateRecoil()
	{
		if(m_itemSpreadData.SpreadCoolDownDelay != null && last_Shot > (float)m_itemSpreadData.SpreadCoolDownDelay )
		{
			if(m_currentRecoilAngle > m_itemSpreadData.MinSpreadAngle)
			{
				m_currentRecoilAngle = Mathf.Max(
					(float)m_itemSpreadData.MinSpreadAngle, m_currentRecoilAngle - (float)m_itemSpreadData.SpreadCoolDownRate * Time.deltaTime );
			}
		}
	}

	/// <summary>
	/// Starts a reload on the owning peer only when the pool has rounds, the magazine is not full,
	/// the holder is not already reloading or in another interaction, and no burst is running. It
	/// does not change m_AmmoCount or m_BulletPool itself.
	/// </summary>
	public void Reload()
	{
		if( m_netViewIsMine )
		{
			Animator animator = m_currentOrLastOwnerMovingEntity == null ? null : m_currentOrLastOwnerMovingEntity.AnimatorComponent;
			if( animator != null &&
				m_BulletPool > 0 &&
				m_AmmoCount < m_AmmoCap &&
				m_currentOrLastOwnerMovingEntity.Inventory != null &&
				!m_currentOrLastOwnerMovingEntity.Inventory.m_Reloading &&
				animator.GetInteger(AnimationID.GeneralInteraction) == 0 &&
				animator.GetInteger(AnimationID.DoorInteraction) == 0 &&
				animator.GetInteger(AnimationID.AbilityInteraction) == 0 &&
				!m_BurstFireEnaged )
			{
				DebugHelpers.LogMethod( DebugHelpers.LogGroup.Gun );

				// This is so tightly coupled with ammo.
				m_ReloadAmount = m_AmmoCap - m_AmmoCount;
				m_ReloadAmount = Mathf.Clamp(m_ReloadAmount, 0, m_BulletPool);

				m_currentOrLastOwnerMovingEntity.Inventory.SetupReload(true, this);

				if( m_currentOrLastOwnerMovingEntity != null && m_ownerIsPlayer )
				{
					var player = m_currentOrLastOwnerMovingEntity as PlayerControl;
					float value = 0f;
					// Player reloads use variant 1 while sneaking and 0 otherwise.
					if( player.SneakingEnabled )
					{
						value = 1f;
					}
					m_currentOrLastOwnerMovingEntity.AnimatedObjComponent.SetAnimationFloat(AnimationID.ReloadVariantType, value, false);
				}

				m_currentOrLastOwnerMovingEntity.AnimatedObjComponent.SetAnimationInt(AnimationID.Reload, (int)m_ReloadType, false);

				CreateMagazineParticle();
			}
		}
	}

	/// <summary>
	/// Spawns a dropped magazine on the gun's layer, ignoring collisions with the holder, when the
	/// magazine model is showing, then hides the model whenever the spawn point and prefab exist.
	/// </summary>
	private void CreateMagazineParticle()
	{
		// Create magazine
		if( m_MagazineSpawnPoint != null && m_MagazineParticle != null )
		{
			if(m_GunMagazineModel != null && m_GunMagazineModel.activeInHierarchy)
			{
				GameObject magazine = Instantiate(m_MagazineParticle, m_MagazineSpawnPoint.transform.position, transform.rotation);
				if(magazine != null)
				{
					ChangeLayersRecursivelyRegardlessOfOldLayer(magazine.transform, gameObject.layer, true);
					Collider col = magazine.GetComponent<Collider>();
					if(col != null)
					{
						Helpers.IgnoreCollision(m_currentOrLastOwnerMovingEntity.GetCollider(MovingEntity.ColliderType.Collision), col, true);
					}
				}
			}

			//disable bullet on gun
			SetMagazineVisibleState(false);
		}
	}

	public void UpdateMagazineVisibleState()
	{
		SetMagazineVisibleState(m_desiredGunMagazineVisibleState);
	}

	/// <summary>
	/// Stores the request and shows the model only when the gun renderer is also enabled.
	/// </summary>
	public void SetMagazineVisibleState(bool state)
	{
		m_desiredGunMagazineVisibleState = state;
		if( m_GunMagazineModel != null )
		{
			m_GunMagazineModel.SetActive( m_desiredGunMagazineVisibleState && m_Renderer.enabled );
		}
	}
		
	public bool m_FadingOut {
		get;
		set;
	}
	/// <summary>
	/// Seconds an unowned, empty gun waits before fading; Pickup resets the timer.
	/// </summary>
	private float m_FadeStartTime = 4.0f;
	private float m_FadeStartTimer = 0.0f;
	/// <summary>
	/// After the wait, swaps both renderers to m_FadeMaterial, destroying any material instance
	/// this gun made first, then fades every frame.
	/// </summary>
	public void UpdateGunFade()
	{
		if( owner == null && m_AmmoCount == 0 )
		{
			if( !m_FadingOut )
			{
				if( m_FadeStartTimer < m_FadeStartTime )
				{
					m_FadeStartTimer += Time.deltaTime;
				}
				else{
					m_FadingOut = true;
					if( m_destroyRendererMaterial )
					{
						Destroy( m_Renderer.material );
						m_destroyRendererMaterial = false;
					}
					m_Renderer.material = m_FadeMaterial;
					if( m_MagazineRenderer != null )
					{
						if( m_destroyMagazineRendererMaterial )
						{
							Destroy( m_MagazineRenderer.material );
						}
						m_MagazineRenderer.material = m_FadeMaterial;
					}
				}
			}

			if( m_FadingOut )
			{
				FadeOut();
			}
		}
	}

	/// <summary>
	/// Reading Renderer.material gives the renderer its own instance, so the flags ask for it to be
	/// destroyed later. Alpha falls 0.5 per second, from 1 to 0 in two seconds, and the frame after
	/// it reaches 0 the gun deactivates.
	/// </summary>
	void FadeOut()
	{
		Color color = m_Renderer.material.color;
		m_destroyRendererMaterial = true;

		if( color.a > 0.0f )
		{
			color.a -= ( 1.0f / 2.0f ) * Time.deltaTime;
			color.a = Mathf.Clamp( color.a, 0.0f, 1.0f );
			m_Renderer.material.color = color;

			if( m_MagazineRenderer != null )
			{
				m_MagazineRenderer.material.color = color;
				m_destroyMagazineRendererMaterial = true;
			}
		}
		else
		{
			this.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Plays at most once per reload through the inventory flag, with an AI variant and the weapon
	/// type parameter. The flag is set even when the lookup fails, so a missing entry logs once and
	/// is not retried in that reload.
	/// </summary>
	public void ReloadAudio()
	{
		if( m_currentOrLastOwnerMovingEntity.Inventory.m_ReloadAudioSet == false )
		{
			int weaponType;
			if( ReloadAudioDic.TryGetValue( m_itemType, out weaponType ) )
			{
				string audioFx = "Wpn_Reload";
				if( m_currentOrLastOwnerMovingEntity is AI )
				{
					audioFx = "Wpn_AIReload";
				}

				m_audioParams[0] = new KeyValuePair<string, AudioParameterValue>("Weapon Type", new AudioParameterValue().SetInt(weaponType));
				audioManager.Play(audioFx, AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(gameObject), false, m_ReloadAudioInstance, null, 1f, 1f, m_audioParams, 0);
			}
			else
			{
				DebugHelpers.LogErrorFormatOnceOnly("Gun.ReloadAudio - ReloadAudioDic missing entry for '{0}'", m_itemType.ToString());
			}
			m_currentOrLastOwnerMovingEntity.Inventory.m_ReloadAudioSet = true;
		}
	}

	public void StopReloadAudio()
	{
		audioManager.Stop(m_ReloadAudioInstance, false);
	}

	/// <summary>
	/// This is a hook so ranged weapons like the shotgun can customise the bullet/raycast hit behaviour.
	/// </summary>
	/// <returns>A sequence of raycast hits to be processed.</returns>
	protected virtual IEnumerable<RaycastHit> GetHitColliders()
	{
		yield return m_recoilHit;
	}

	/// <summary>
	/// Applies recoil only for player owners with a positive cone whose final aim is within 90
	/// degrees of the raw aim: it rotates the aim by the cone angle about a random axis with zero
	/// z, raycasts up to m_maxRange, and returns the point at full range; FireShot swaps in the hit
	/// point. Otherwise it reuses the inherited hit and aim point.
	/// </summary>
	protected virtual Vector3 GetHitPositionWithRecoil()
	{
		if( m_ownerIsPlayer && m_currentRecoilAngle > 0.0f && Vector3.Dot(finalAimDirection, aimDirection) > 0.0f )
		{
			Vector3 aimDir = finalAimDirection;

			Quaternion recoilRot = Quaternion.AngleAxis(m_currentRecoilAngle, new Vector3(m_recoilRand.Range(-1.0f, 1.0f), m_recoilRand.Range(-1.0f, 1.0f), 0.0f));
			aimDir = recoilRot * aimDir;
			Ray recoilShotRay = new Ray(origin, aimDir);

			m_recoilHit = new RaycastHit();
			Physics.Raycast(recoilShotRay, out m_recoilHit, m_maxRange);

			return recoilShotRay.GetPoint( m_maxRange );
		}
		else
		{
			m_recoilHit = hit;
			return finalAimPoint;
		}
	}

	/// <summary>
	/// Readies the gun to fire at once, with the burst cooldown already elapsed and no release
	/// required. It syncs the replay counter so earlier network shots are not replayed, and
	/// restarts the fade wait. The renderer is shown after the base pickup.
	/// </summary>
	public override void Pickup(){
		last_Shot = m_FireRate;
		m_BurstFireCooldownTimer = m_BurstFireCooldownTime;
		m_RequireFireRelease = false;
		m_networkShotsFired = m_shotsFired;

		m_FadeStartTimer = 0.0f;
		base.Pickup();
		m_Renderer.enabled = true;
	}
	
	public override void Use(){
		base.Use();
	}

	/// <summary>
	/// AI holders leave the configured drop amounts, clamped to the caps: an AmmoDrop of 10 with a
	/// cap of 6 leaves 6. Burst and release state are cleared before the base drop.
	/// </summary>
	public override void Drop( bool destroyOnDrop )
	{
		AI ai = m_currentMovingEntity as AI;
		var m_aiCombat = ai == null ? null : ai.m_aiCombat;

		//if enemy is dropping gun then set their ammo to the configured drop amount
		if(m_aiCombat!=null)
		{
			m_AmmoCount = Mathf.Clamp(m_aiCombat.AmmoDrop, 0, m_AmmoCap);
			m_BulletPool = Mathf.Clamp(m_aiCombat.BulletPoolDrop, 0, m_BulletPoolCap);
		}

		BurstFireReset ();
		m_RequireFireRelease = false;
		base.Drop( destroyOnDrop );
	}

	public override void OnPhotonSerializeView( PhotonStream stream, PhotonMessageInfo info )
	{
		base.OnPhotonSerializeView( stream, info );

		SerializeState( stream, info );
	}

	/// <summary>
	/// Adds the gun flag only when one of the four synced values differs from what was last sent or
	/// received.
	/// </summary>
	protected override byte computeSerializeFlags()
	{
		byte flags = base.computeSerializeFlags();

		if( AmmoStateChanged() )
		{
			flags |= (byte)SerializeFlagsInherited.kGun;
		}

		return flags;
	}

	private bool AmmoStateChanged()
	{
		return ( m_shotsFired != m_lastNetworkShotsFired ) || ( m_AmmoCount != m_lastNetworkAmmoCount ) || ( m_ReloadAmount != m_lastNetworkReloadAmount ) || ( m_BulletPool != m_lastNetworkBulletPool );
	}

	int m_lastNetworkShotsFired = 0;
	int m_lastNetworkAmmoCount = 0;
	int m_lastNetworkReloadAmount = 0;
	int m_lastNetworkBulletPool = 0;
	/// <summary>
	/// Writes and reads must keep the same order and types: shots as a short, then magazine, reload
	/// amount and pool as bytes, so only values that fit those types arrive unchanged. Both
	/// directions update the last-network copies that AmmoStateChanged compares against.
	/// </summary>
	private void SerializeState( PhotonStream stream, PhotonMessageInfo info )
	{
		if( stream.isWriting )
		{
			if( ( m_serializeFlags & (byte)SerializeFlagsInherited.kGun ) == (byte)SerializeFlagsInherited.kGun )
			{
				stream.SendNext( (short)m_shotsFired );
				stream.SendNext( (byte)m_AmmoCount );
				stream.SendNext( (byte)m_ReloadAmount );
				stream.SendNext( (byte)m_BulletPool );

				m_lastNetworkShotsFired = m_shotsFired;
				m_lastNetworkAmmoCount = m_AmmoCount;
				m_lastNetworkReloadAmount = m_ReloadAmount;
				m_lastNetworkBulletPool = m_BulletPool;
			}
		}
		else//is reading
		{
			if( ( m_serializeFlags & (byte)SerializeFlagsInherited.kGun ) == (byte)SerializeFlagsInherited.kGun )
			{
				m_shotsFired = m_lastNetworkShotsFired = (short)stream.ReceiveNext();
				m_AmmoCount = m_lastNetworkAmmoCount = (byte)stream.ReceiveNext();
				m_ReloadAmount = m_lastNetworkReloadAmount = (byte)stream.ReceiveNext();
				m_BulletPool = m_lastNetworkBulletPool = (byte)stream.ReceiveNext();
			}
		}
	}

	/// <summary>
	/// Fires without the ammo check, still subject to the cancel hook and the owner's reload check.
	/// </summary>
	internal void FireGunFromTestScript()
	{
		FireShot( true );
	}
		
	/// <summary>
	/// Overwrites only the fields the tuning data sets. Each spread field comes from the tuning
	/// data, else from the base values; only the minimum has a fallback of 0 with an error. The
	/// recoil cone is raised to the new minimum if below it.
	/// </summary>
	protected override void ApplyTuneableItemValues(TuneableItemValues tuneableItemsValues)
	{
        base.ApplyTuneableItemValues(tuneableItemsValues);

		if(tuneableItemsValues.m_ammoCount != null)
		{
			m_AmmoCount = (int)tuneableItemsValues.m_ammoCount;
		}
		if(tuneableItemsValues.m_ammoCap != null)
		{
			m_AmmoCap = (int)tuneableItemsValues.m_ammoCap;
		}
		if(tuneableItemsValues.m_bulletPool != null)
		{
			m_BulletPool = (int)tuneableItemsValues.m_bulletPool;
		}
		if(tuneableItemsValues.m_bulletPoolCap != null)
		{
			m_BulletPoolCap = (int)tuneableItemsValues.m_bulletPoolCap;
		}
		if(tuneableItemsValues.m_maxRange != null)
		{
			m_maxRange = (float)tuneableItemsValues.m_maxRange;
		}
		if(tuneableItemsValues.m_range != null)
		{
			m_range = (float)tuneableItemsValues.m_range;
		}
		if(tuneableItemsValues.m_falloffRange != null)
		{
			m_falloffRange = (float)tuneableItemsValues.m_falloffRange;
		}
		if(tuneableItemsValues.m_minFalloffDamage != null)
		{
			m_minFalloffDamage = (float)tuneableItemsValues.m_minFalloffDamage;
		}
		if(tuneableItemsValues.m_fireRate != null)
		{
			m_FireRate = (float)tuneableItemsValues.m_fireRate;
		}
		if(tuneableItemsValues.m_aiDamage != null)
		{
			m_aiDamage.m_damageAmount = (float)tuneableItemsValues.m_aiDamage;
		}
		if(tuneableItemsValues.m_playerDamage != null)
		{
			m_playerDamage.m_damageAmount = (float)tuneableItemsValues.m_playerDamage;
		}
		if(tuneableItemsValues.m_aiStunTime != null)
		{
			m_aiDamage.m_stunTime = (float)tuneableItemsValues.m_aiStunTime;
		}
		if(tuneableItemsValues.m_playerStunTime != null)
		{
			m_playerDamage.m_stunTime = (float)tuneableItemsValues.m_playerStunTime;
		}
		if(tuneableItemsValues.m_ammoCrateBullets != null)
		{
			m_ammoCrateBullets = (int)tuneableItemsValues.m_ammoCrateBullets;
		}
		if(tuneableItemsValues.m_ammoCrateBulletPool != null)
		{
			m_ammoCrateBulletPool = (int)tuneableItemsValues.m_ammoCrateBulletPool;
		}

		if(tuneableItemsValues.m_explosiveRadius != null)
		{
			m_explosiveBulletBlastRadius = (float)tuneableItemsValues.m_explosiveRadius;
		}

		float minSpread, maxSpread, increasePerShot, coolDownTime, coolDownDelay;
		if(tuneableItemsValues.m_itemSpreadData.MinSpreadAngle != null)
		{
			minSpread = (float)tuneableItemsValues.m_itemSpreadData.MinSpreadAngle;
		}
		else if(m_baseValues.m_itemSpreadData.MinSpreadAngle != null)
		{
			minSpread = (float)m_baseValues.m_itemSpreadData.MinSpreadAngle;
		}
		else
		{
			minSpread = 0.0f;
			Debug.LogErrorFormat("Error: No Weapon Spread Data for item {0}, Please Add Weapon SpreadData in Items.json", m_itemType.ToString());
		}

		if(tuneableItemsValues.m_itemSpreadData.MaxSpreadAngle != null)
		{
			maxSpread = (float)tuneableItemsValues.m_itemSpreadData.MaxSpreadAngle;
		}
		else
		{
			maxSpread = (float)m_baseValues.m_itemSpreadData.MaxSpreadAngle;
		}

		if(tuneableItemsValues.m_itemSpreadData.SpreadIncreasePerShot != null)
		{
			increasePerShot = (float)tuneableItemsValues.m_itemSpreadData.SpreadIncreasePerShot;
		}
		else
		{
			increasePerShot = (float)m_baseValues.m_itemSpreadData.SpreadIncreasePerShot;
		}

		if(tuneableItemsValues.m_itemSpreadData.SpreadCoolDownTime != null)
		{
			coolDownTime = (float)tuneableItemsValues.m_itemSpreadData.SpreadCoolDownTime;
		}
		else
		{
			coolDownTime = (float)m_baseValues.m_itemSpreadData.SpreadCoolDownTime;
		}

		if(tuneableItemsValues.m_itemSpreadData.SpreadCoolDownDelay != null)
		{
			coolDownDelay = (float)tuneableItemsValues.m_itemSpreadData.SpreadCoolDownDelay;
		}
		else
		{
			coolDownDelay = (float)m_baseValues.m_itemSpreadData.SpreadCoolDownDelay;
		}
		
		m_itemSpreadData = new ItemSpreadData(minSpread, maxSpread, increasePerShot, coolDownTime, coolDownDelay);
		if(m_currentRecoilAngle < minSpread)
		{
			m_currentRecoilAngle = minSpread;
		}
	}

	/// <summary>
	/// Fills every unset tuning field from the gun's current values; spread fields come from
	/// ItemKing's base values rather than m_baseValues.
	/// </summary>
	protected override void GetUntunedTunableValues(TuneableItemValues tuneableItemsValues)
	{
        base.GetUntunedTunableValues(tuneableItemsValues);

        if (tuneableItemsValues != null)
		{
			if(tuneableItemsValues.m_ammoCount == null)
			{
				tuneableItemsValues.m_ammoCount = m_AmmoCount;
			}
			if(tuneableItemsValues.m_ammoCap == null)
			{
				tuneableItemsValues.m_ammoCap = m_AmmoCap;
			}
			if(tuneableItemsValues.m_bulletPool == null)
			{
				tuneableItemsValues.m_bulletPool = m_BulletPool;
			}
			if(tuneableItemsValues.m_bulletPoolCap == null)
			{
				tuneableItemsValues.m_bulletPoolCap = m_BulletPoolCap;
			}
			if(tuneableItemsValues.m_maxRange == null)
			{
				tuneableItemsValues.m_maxRange = m_maxRange;
			}
			if(tuneableItemsValues.m_range == null)
			{
				tuneableItemsValues.m_range = m_range;
			}
			if(tuneableItemsValues.m_falloffRange == null)
			{
				tuneableItemsValues.m_falloffRange = m_falloffRange;
			}
			if(tuneableItemsValues.m_minFalloffDamage == null)
			{
				tuneableItemsValues.m_minFalloffDamage = m_minFalloffDamage;
			}
			if(tuneableItemsValues.m_fireRate == null)
			{
				tuneableItemsValues.m_fireRate = m_FireRate;
			}
			if(tuneableItemsValues.m_aiDamage == null)
			{
				tuneableItemsValues.m_aiDamage = m_aiDamage.m_damageAmount;
			}
			if(tuneableItemsValues.m_playerDamage == null)
			{
				tuneableItemsValues.m_playerDamage = m_playerDamage.m_damageAmount;
			}
			if(tuneableItemsValues.m_aiStunTime == null)
			{
				tuneableItemsValues.m_aiStunTime = m_aiDamage.m_stunTime;
			}
			if(tuneableItemsValues.m_playerStunTime == null)
			{
				tuneableItemsValues.m_playerStunTime = m_playerDamage.m_stunTime;
			}
			if(tuneableItemsValues.m_ammoCrateBullets == null)
			{
				tuneableItemsValues.m_ammoCrateBullets = m_ammoCrateBullets;
			}
			if(tuneableItemsValues.m_ammoCrateBulletPool == null)
			{
				tuneableItemsValues.m_ammoCrateBulletPool = m_ammoCrateBulletPool;
			}

			if(tuneableItemsValues.m_explosiveRadius == null)
			{
				tuneableItemsValues.m_explosiveRadius = m_explosiveBulletBlastRadius;
			}

			float minSpread, maxSpread, increasePerShot, coolDownTime, coolDownDelay;
			TuneableItemValues baseValues = ItemKing.GetBaseTuneableItemValues(m_itemType);
			if(tuneableItemsValues.m_itemSpreadData.MinSpreadAngle != null)
			{
				minSpread = (float)tuneableItemsValues.m_itemSpreadData.MinSpreadAngle;
			}
			else
			{
				minSpread = (float)baseValues.m_itemSpreadData.MinSpreadAngle;
			}
	
			if(tuneableItemsValues.m_itemSpreadData.MaxSpreadAngle != null)
			{
				maxSpread = (float)tuneableItemsValues.m_itemSpreadData.MaxSpreadAngle;
			}
			else
			{
				maxSpread = (float)baseValues.m_itemSpreadData.MaxSpreadAngle;
			}
	
			if(tuneableItemsValues.m_itemSpreadData.SpreadIncreasePerShot != null)
			{
				increasePerShot = (float)tuneableItemsValues.m_itemSpreadData.SpreadIncreasePerShot;
			}
			else
			{
				increasePerShot = (float)baseValues.m_itemSpreadData.SpreadIncreasePerShot;
			}
	
			if(tuneableItemsValues.m_itemSpreadData.SpreadCoolDownTime != null)
			{
				coolDownTime = (float)tuneableItemsValues.m_itemSpreadData.SpreadCoolDownTime;
			}
			else
			{
				coolDownTime = (float)baseValues.m_itemSpreadData.SpreadCoolDownTime;
			}
	
			if(tuneableItemsValues.m_itemSpreadData.SpreadCoolDownDelay != null)
			{
				coolDownDelay = (float)tuneableItemsValues.m_itemSpreadData.SpreadCoolDownDelay;
			}
			else
			{
				coolDownDelay = (float)baseValues.m_itemSpreadData.SpreadCoolDownDelay;
			}
			tuneableItemsValues.m_itemSpreadData = new ItemSpreadData(minSpread, maxSpread, increasePerShot, coolDownTime, coolDownDelay);
        }
    }

	protected override bool CanTrackItemUse()
	{
		// Gun use is tracked when shots are fired, not on pickup, drop etc.
		return false;
	}

	// -------------------------------------------------------------
	// Bullet trail pool

	static Helpers.PrefabPool m_bulletTrailPool = null;

	/// <summary>
	/// Creates the shared pool once, on an object that survives scene loads, passing an initial
	/// size of 16; a missing prefab logs an error and a later call tries again.
	/// </summary>
	public static void CreateBulletTrailPool()
	{
		if (m_bulletTrailPool == null)
		{
			var bulletTrailLocation = "Prefabs/Items/ItemEffects/BulletTrail";
			var bulletTrailPrefab = Resources.Load<GameObject>(bulletTrailLocation);
			if (bulletTrailPrefab)
			{
				GameObject poolGO = new GameObject("BulletTrailPool");
				UnityEngine.Object.DontDestroyOnLoad(poolGO);
				m_bulletTrailPool = new Helpers.PrefabPool(poolGO, bulletTrailPrefab, kDefaultBulletTrailPoolSize);
			}
			else
			{
				Debug.LogError(string.Format("Failed to locate '{0}'", bulletTrailLocation));
			}
		}
	}

	/// <summary>
	/// Overridable entry that forwards a trail's GameObject to the pool.
	/// </summary>
	protected virtual void PutBulletTrail(BulletTrail bulletTrail)
	{
		if (bulletTrail != null && bulletTrail.gameObject != null)
		{
			PutBulletTrail(bulletTrail.gameObject);
		}
	}

	const int kDefaultBulletTrailPoolSize = 16;
	/// <summary>
	/// Trails this gun has taken and not yet returned, so OnDestroy can give them back.
	/// </summary>
	private GameObject[] m_bulletTrailsInUse = new GameObject[0];

	private void PutBulletTrail(GameObject bulletTrailGO)
	{
		if (m_bulletTrailPool != null && bulletTrailGO != null)
		{
			m_bulletTrailPool.Push(bulletTrailGO);
			RemoveFromArrayQuick(ref m_bulletTrailsInUse, bulletTrailGO);
		}
	}

	/// <summary>
	/// Returns null when the pool was never created or gives no object; otherwise the trail is
	/// recorded as in use.
	/// </summary>
	protected virtual BulletTrail GetBulletTrail()
	{
		BulletTrail bulletTrail = null;

		if (m_bulletTrailPool != null)
		{
			GameObject bulletTrailGO = m_bulletTrailPool.Pop();
			if (bulletTrailGO != null)
			{
				AddToArray(ref m_bulletTrailsInUse, bulletTrailGO);
				bulletTrail = bulletTrailGO.GetComponent<BulletTrail>();
			}
		}

		return bulletTrail;
	}

	/// <summary>
	/// Hands every outstanding trail back to the shared pool.
	/// </summary>
	private void ReturnBulletTrails()
    {
        var arrayLength = m_bulletTrailsInUse.Length;
        if (arrayLength > 0)
        {
            // Make a copy since using RemoveFromArrayQuick in Put() will corrupt the main array.
            var bulletTrailsInUseCopy = new GameObject[arrayLength];
            Array.Copy(m_bulletTrailsInUse, bulletTrailsInUseCopy, arrayLength);
            foreach (GameObject bulletTrailGO in bulletTrailsInUseCopy)
            {
                PutBulletTrail(bulletTrailGO);
            }
        }
    }

	/// <summary>
	/// Returns one finished trail to the shared pool and forgets it.
	/// </summary>
	internal void ReturnBulletTrail(BulletTrail bulletTrail)
	{
		PutBulletTrail(bulletTrail);
	}

	/// <summary>
	/// Lets the next empty shot play the click again.
	/// </summary>
	internal void ResetGunClickSFXLatch()
	{
		m_gunClickSFXLatch = false;
	}

	internal void InitInterrogatePistol()
	{
		Init();
	}
}
