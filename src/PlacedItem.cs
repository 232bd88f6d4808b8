/*
 * An armed placed device that detonates on contact once its arming delay has passed, or straight
 * away when its physical object's Health dies. Awake hides the detonation volume and effects and
 * hooks both the volume's end-of-life callback and the Health listener. Start launches the arming
 * countdown, during which a MineFlash blinks. Detonate waits the execute delay, then unparents and
 * enables the volume and effects, attributes the damage, and destroys the physical object
 * according to m_destroyTime. After that it runs any registered detonate delegates.
 */
using System.Collections;
using UnityEngine;

public class PlacedItem : AffectFromPointVolume, IHealthListener
{
    public enum DestroyTime
    {
        Never,
        OnDetonate,
        OnAffectEnd
    };

    public delegate void DetonateDelegate();
    private DetonateDelegate m_detonateDelegate = null;

    public GameObject m_physicalObject;
    public AffectFromPointVolume m_detonationAffectVolume;
    public DamageDealer.DamageType m_damageType;
    public GameObject m_fxObject;

    public DestroyTime m_destroyTime; // determines when the physical object should be destroyed.
    public float m_activateDelay = 5.0f;
    public float m_executeDelay = 1.0f;

    public string m_ActivateDelaySound;
    public string m_executeDelaySound;

    /// <summary>
    /// Set once detonation has been started, so contact and death cannot start it twice.
    /// </summary>
    bool m_alreadyActivated = false;
    /// <summary>
    /// Set only when the arming delay in ActivateDelay has elapsed.
    /// </summary>
    bool m_activated = false;

    GameObject m_owner;
    Item m_spawner;
    ItemKing.Item m_ownerItemType;

    Health m_health;

    AudioManager m_AudioManager;
    MineFlash m_mineFlash;

    VolumeProjector m_volumeProjector;

    void IHealthListener.HealthChanged(Health health, float oldHealth, float newHealth, float stunTime, DamageDealer doneBy, DamageDealer.DamageType damageType, ItemKing.Item itemType, Vector3 damagePoint)
    {
        if (health == m_health)
        {
            // Death detonates even before arming, because m_activated is not checked here.
            if (health.Dead() && !m_alreadyActivated)
            {
                m_alreadyActivated = true;
                StartCoroutine(Detonate());
            }
        }
    }

    public bool Activated()
    {
        return m_activated;
    }

    protected override void Awake()
    {
        base.Awake();

        // disable detonation effect while waiting arming time ends
        if (m_detonationAffectVolume != null)
        {
            // The volume stays inactive until Detonate enables it, so nothing is damaged
            // beforehand. The callback added here is removed in OnDestroy.
            m_detonationAffectVolume.gameObject.SetActive(false);
            m_detonationAffectVolume.m_onEndOfLifeCallback += OnAffectEnd;
        }

        // disable detonation fx
        if (m_fxObject != null)
        {
            m_fxObject.SetActive(false);
        }

        m_health = m_physicalObject.GetComponent<Health>();
        if (m_health == null)
        {
            Debug.LogErrorFormat(this, "PlacedItem.Awake - missing Health component on {0}.", m_physicalObject.name);
            // The fallback Health lets the listener registration below, and death detonation,
            // still work.
            m_health = m_physicalObject.AddComponent<Health>();
        }

        m_AudioManager = (AudioManager)PersistentScripts.AudioManager;
        m_health.AddHealthChangeListener(this);

        m_mineFlash = GetComponent<MineFlash>();

        m_volumeProjector = gameObject.GetComponent<VolumeProjector>();
    }

    protected override void Start()
    {
        base.Start();
        StartCoroutine(ActivateDelay());
    }

    void OnDestroy()
    {
        if (m_detonationAffectVolume != null)
        {
            m_detonationAffectVolume.m_onEndOfLifeCallback -= OnAffectEnd;
        }

        if (m_health != null)
        {
            m_health.RemoveHealthChangeListener(this);
        }
    }

    public void AddDetonateDelegate(DetonateDelegate detonateDelegate)
    {
        m_detonateDelegate += detonateDelegate;
    }

    public void SetOwner(GameObject owner)
    {
        m_owner = owner;
    }

    public void SetSpawner(Item spawner)
    {
        m_spawner = spawner;
    }

    public void SetOwnerItemType(ItemKing.Item itemType)
    {
        m_ownerItemType = itemType;
    }

    /// <summary>
    /// Before arming, contact is ignored and false is returned. Once armed, this returns true on
    /// every contact, including after detonation has already begun.
    /// </summary>
    protected override bool ApplyAffect(Collider collider)
    {
        if (m_activated)
        {
            if (!m_alreadyActivated)
            {
                StartCoroutine(Detonate());
                m_alreadyActivated = true;
            }
            return true;
        }
        return false;
    }

    IEnumerator ActivateDelay()
    {
        if (m_ActivateDelaySound != string.Empty)
        {
            m_AudioManager.Play(m_ActivateDelaySound, AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(gameObject, false, -1f, 2f, false, true, false));
        }

        if (m_mineFlash && m_mineFlash.m_flashOnStart)
        {
            m_mineFlash.Flash();
        }

        // The mine blinks during this wait. StopFlash then leaves it visible, and only after that
        // do contacts count.
        yield return new WaitForSeconds(m_activateDelay);

        if (m_mineFlash)
        {
            m_mineFlash.StopFlash();
        }

        m_activated = true;

    }

    /// <summary>
    /// Can be started by both a contact and a death; both paths are guarded by
    /// m_alreadyActivated, so it runs once.
    /// </summary>
    public IEnumerator Detonate()
    {
        // The warning sound plays only when there is an actual delay for it to fill.
        if (m_executeDelay > 0.0f && m_executeDelaySound != string.Empty)
        {
            m_AudioManager.Play(m_executeDelaySound, AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(gameObject, false, float.MinValue, float.MaxValue, true, true, false));
        }

        //waiting a bit to see attack animation
        yield return new WaitForSeconds(m_executeDelay);

        bool changedHierarchy = false;

        // enable the damage affect volume
        if (m_detonationAffectVolume != null)
        {
            m_detonationAffectVolume.transform.parent = PersistentScripts.nullTransform;    // The transform should not be parented because of PreCull assert...
            m_detonationAffectVolume.gameObject.SetActive(true);
            // Damage is attributed only when an owner was set. The item type comes from the
            // spawner when one is set, otherwise from the stored owner item type.
            if (m_owner != null)
            {
                m_detonationAffectVolume.damageDealer.AssignDamageFromGameObject(m_owner);

                if (m_spawner != null)
                {
                    m_detonationAffectVolume.damageDealer.Set(m_spawner.m_itemType, m_damageType);
                }
                else
                {
                    m_detonationAffectVolume.damageDealer.Set(m_ownerItemType, m_damageType);
                }
            }
            changedHierarchy = true;
        }

        // enable detonation fx
        if (m_fxObject != null)
        {
            // Un-Parent from placed item as items may have limited lifespan on placed item.
            m_fxObject.transform.parent = PersistentScripts.nullTransform;
            m_fxObject.SetActive(true);
            changedHierarchy = true;
        }

        // The projector is told only when the volume or effects were actually moved and enabled.
        if (changedHierarchy && (m_volumeProjector != null))
        {
            m_volumeProjector.RenderersChanged();
        }

        // The volume and effects were unparented above, so they outlive the physical object
        // destroyed here. With OnAffectEnd, destruction waits for the volume's end-of-life
        // callback instead, and with Never the object is kept.
        if (m_destroyTime == DestroyTime.OnDetonate)
        {
            Destroy(m_physicalObject);

        }

        // Delegates run after the volume and effects are live.
        if (m_detonateDelegate != null)
        {
            m_detonateDelegate();
        }

        yield break;
    }

    private void OnAffectEnd()
    {
        if (m_destroyTime == DestroyTime.OnAffectEnd)
        {
            Destroy(m_physicalObject);
        }
    }
}
