/*
 * A mission collectable key that updates every frame, records a floor height each time it is
 * enabled and lifts itself back above that floor when it sinks below it. At Start its offscreen
 * indicators take the sprite named by the attribute on its key type's enum value.
 */
using System;
using UnityEngine;

public class Keys : MissionCollectable
{
    private const int kMaxRaycastHits = 16;
    private const float kMaxDistToFloor = 3f;

    public enum KeyClassType
    {
        [KeyClassTypeAttribute(null)]
            none,
        [KeyClassTypeAttribute("Key_1")]
            type1,
        [KeyClassTypeAttribute("Key_2")]
            type2,
        [KeyClassTypeAttribute("Key_3")]
            type3,
    }

    public class KeyClassTypeAttribute : Attribute
    {
        public Sprite OffscreenIndicatorSprite { get; private set; }
        public KeyClassTypeAttribute(string offscreenIndicatorSprite)
        {
            // A null or empty name yields no sprite, which is the case for none.
            OffscreenIndicatorSprite = String.IsNullOrEmpty(offscreenIndicatorSprite)
                ? null
                : Resources.Load<Sprite>("OffscreenIndicator/" + offscreenIndicatorSprite);
        }
    }
    
    public static EnumCacheContiguous<KeyClassType> KeyClassTypeCache = new EnumCacheContiguous<KeyClassType>();

    public override bool DoUpdate
    {
        get { return true; }
    }

    public static void PrePopulateKeyClassTypeCache()
    {
        // Indices zero to count minus one go to the cache, relying on the values running
        // contiguously from zero, as none through type3 do.
        var keyTypeCount = Enum.GetValues(typeof(KeyClassType)).Length;
        for (int i = 0; i < keyTypeCount; i++)
        {
            Enum key = KeyClassTypeCache.Get(i);
            // The lookup constructs each value's attribute up front, and with it the sprite load.
            Sprite sprite = EnumHelpers.GetAttribute<KeyClassTypeAttribute>(ref key).OffscreenIndicatorSprite;
        }
    }

    protected override void Start()
    {
        base.Start();

        Enum key = KeyClassTypeCache.Get((int)m_KeyClassType);
        Sprite sprite = EnumHelpers.GetAttribute<KeyClassTypeAttribute>(ref key).OffscreenIndicatorSprite;
        // Null for type none, which leaves every indicator texture as it was.
        if (sprite != null)
        {
            int offscreenLength = m_offScreenIndicators.Length;
            for (int i = 0; i < offscreenLength; i++)
            {
                m_offScreenIndicators[i].m_texture = sprite.texture;
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Without a holder the floor is the first hit with a collider on a downward ray of up to 3
        // units and 16 hits; if none qualifies, both floor fields keep their previous values.
        if (m_currentOrLastOwnerMovingEntity == null)
        {
            RaycastHit[] hits = new RaycastHit[kMaxRaycastHits];
            int numCollisions = PhysicsHelper.RaycastAllInOrder(new Ray(transform.position, Vector3.down), kMaxDistToFloor, hits, false, Physics.DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
            for (int i = 0; i < numCollisions; ++i)
            {
                if (hits[i].collider != null && hits[i].collider.gameObject != null)
                {
                    m_floorHeight = hits[i].point.y;
                    m_floorHeightFound = true;
                    break;
                }
            }
        }
        else
        {
            m_floorHeight = m_currentOrLastOwnerMovingEntity.transform.position.y;
            m_floorHeightFound = true;
        }
    }

    public override void DUOUpdate()
    {
        base.DUOUpdate();

        if (m_floorHeightFound)
        {
            // Check that we aren't below the ground
            if (transform.position.y < m_floorHeight)
            {
                // Example: with the floor at 2.0 and the key at y 1.7, it is moved to y 2.1 with x
                // and z kept.
                transform.position = new Vector3(transform.position.x, m_floorHeight + 0.1f, transform.position.z);
            }
        }
    }

    private float m_floorHeight = 0;
    /// <summary>
    /// Until this is set, DUOUpdate skips the floor check.
    /// </summary>
    private bool m_floorHeightFound = false;

    public KeyClassType m_KeyClassType;
}
