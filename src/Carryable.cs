/*
 * Base class for items a player carries. Dropping arms a one-shot impact sound for the next
 * collision, turns off collision with players, fades the item in and forces its outline on for a
 * while. Fades are started by RPCs that set a direction; ControlFade then steps alpha each update
 * and swaps between the normal material and a per-instance fade material. Stashing deactivates the
 * object, adds it to a shared static list and shows the last holder a score notification.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using UnityEngine;

public abstract class Carryable : InventoryItem
{
  //
  //Private Variables
  //

  private bool m_playDropImpactSound = false;

  /// <summary>
  /// Set on Pickup and used by subclasses such as LootBag.
  /// </summary>
  protected GameObject m_lastPlayerToHold = null;

  private bool m_stashed = false;

  private bool m_collected = false;

  private bool m_InitCollisionIgnore;

  /// <summary>
  /// Shared by all carryables; emptied only through ResetStashedItems.
  /// </summary>
  private static List<Item> m_stashedItems = new List<Item>();

  //For when the player drops a piasggag
  private Material m_normalMaterial = null;
  /// <summary>
  /// This item's own copy of m_fadeMaterial, so fading one item's alpha leaves the shared asset
  /// alone.
  /// </summary>
  private Material m_instantiatedFadeMaterial = null;
  public Material m_fadeMaterial = null;
  private float m_showOutlineTime = 0f;
  /// <summary>
  /// Seconds the outline stays forced on after a drop.
  /// </summary>
  private float m_showOutlineWhenDroppedLength = 10f;
  /// <summary>
  /// 1 means fading in, -1 means fading out, and 0 means idle.
  /// </summary>
  private int m_FadeDir = 0;
  /// <summary>
  /// Alpha change per second, so a full fade takes a quarter of a second.
  /// </summary>
  private float m_FadeSpeed = 4.0f;
  // Overrides and extends UpdateThingOwnedUpdate
  public override bool DoUpdate
  {
    get { return true; }
  }

  //
  // Unity Implementations
  //
  protected override void Init()
  {
    base.Init();

    if (m_normalMaterial == null)
    {
      // Cached so it can be put back after a fade-in and destroyed in OnDestroy.
      m_normalMaterial = m_Renderer.material;
    }

    if (m_instantiatedFadeMaterial == null && m_fadeMaterial != null)
    {
      m_instantiatedFadeMaterial = Object.Instantiate(m_fadeMaterial);
    }
  }

  protected override void OnDestroy()
  {
    Destroy(m_normalMaterial);
    Destroy(m_instantiatedFadeMaterial);

    base.OnDestroy();
  }

  // extends UpdateThingOwnedUpdate
  public override void DUOUpdate()
  {
    base.DUOUpdate();

    //This can't happen in init because the level collider won't be loaded yet.
    if (m_InitCollisionIgnore == false && LevelData.levelLoadState == LevelData.LevelLoadState.Loaded)
    {
      // Done once, on the first update after the level has loaded.
      SetIgnoreCollisionPlayerState(true);
      m_InitCollisionIgnore = true;
    }
    ControlFade();
    ControlForceShowOutline();
  }

  public override void Pickup()
  {
    base.Pickup();

    m_Renderer.enabled = true;
    m_lastPlayerToHold = owner;

    m_playDropImpactSound = false;
    m_forceShowOutline = false;

    FixAttachRotations();
  }

  public override void FixAttachRotations()
  {
    base.FixAttachRotations();
    // Adds a fixed extra rotation about the local Y axis after the base attach rotation.
    transform.rotation = transform.rotation * Quaternion.EulerAngles(0f, 5.9f, 0f);
  }

  public override void Drop(bool destroyOnDrop)
  {
    if (owner != null)
    {
      // Done before base.Drop, while owner still refers to the holder.
      owner.transform.GetComponent<Inventory>().carryableCount--;
    }
    // Armed so the first collision after a drop plays the impact sound once.
    m_playDropImpactSound = true;

    SetIgnoreCollisionPlayerState(true);

    base.Drop(destroyOnDrop);

    // The fade-in is sent to all clients, and the outline timer restarts from zero.
    FadeIn();
    m_forceShowOutline = true;
    m_showOutlineTime = 0;
  }

  protected void OnCollisionEnter(Collision collision)
  {
    if (m_playDropImpactSound)
    {
      m_playDropImpactSound = false;
      // The first contact point is used as the sound position.
      audioManager.Play("Imp_DropBag", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(this.gameObject, -1f, 2f, false, collision.contacts[0].point, true, false));
    }
  }

  public void FadeOut()
  {
    NetView.RPC("RPC_FadeOut", NetTargets.All);
  }

  public void FadeIn()
  {
    NetView.RPC("RPC_FadeIn", NetTargets.All);
  }

  [PunRPC]
  public void RPC_FadeOut()
  {
    m_FadeDir = -1;
    // Switches to the fade material and hides the outline while the item fades.
    m_Renderer.material = m_instantiatedFadeMaterial;
    if (m_itemOutline != null)
      m_itemOutline.enabled = false;
  }

  [PunRPC]
  public void RPC_FadeIn()
  {
    m_FadeDir = 1;
  }

  void ControlFade()
  {

    if (m_FadeDir != 0)
    {
      Color color = m_Renderer.material.color;
      // For example, alpha 0.5 with direction -1 and deltaTime 0.05 becomes 0.5 - 0.2 = 0.3; the
      // result is kept between 0 and 1.
      color.a = Mathf.Clamp01(color.a + m_FadeSpeed * m_FadeDir * Time.deltaTime);
      m_Renderer.material.color = color;

      if (m_FadeDir == 1)
      {
        if (m_Renderer.material.color.a >= 1.0f)
        {
          // A finished fade-in puts back the normal material and the outline.
          m_Renderer.material = m_normalMaterial;
          if (m_itemOutline != null)
            m_itemOutline.enabled = true;
          m_FadeDir = 0;
        }
      }
      else if (m_FadeDir == -1)
      {
        // A finished fade-out stops at zero alpha and keeps the fade material.
        if (m_Renderer.material.color.a <= 0.0f)
        {
          m_FadeDir = 0;
        }
      }

    }

  }

  void ControlForceShowOutline()
  {
    if (m_forceShowOutline)
    {
      m_showOutlineTime += Time.deltaTime;
      // The outline is released after the timer passes m_showOutlineWhenDroppedLength, and the
      // timer is reset.
      if (m_showOutlineTime > m_showOutlineWhenDroppedLength)
      {
        m_forceShowOutline = false;
        m_showOutlineTime = 0;
      }
    }
  }

  protected void SetIgnoreCollisionPlayerState(bool active)
  {
    foreach (UserManager.Player player in m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
    {
      // With active set to true, collisions between this item's collider and each player's hit
      // collider are ignored.
      Helpers.IgnoreCollision(itemCollider, player.MovingEntity.GetCollider(MovingEntity.ColliderType.Hit), active);
    }
  }

  public virtual void Stashed()
  {
    m_stashed = true;
    gameObject.SetActive(false);
    m_stashedItems.Add(this);

    // The notification goes to the player who held the item last.
    PlayerControl pc = m_currentOrLastOwnerMovingEntity as PlayerControl;

    UserManager.Player player = m_userManager.GetPlayer(pc.PlayerNumber);
    
    int score = PlayerScoreTracking.GetSharedMoney(ItemKing.GetItemScoreEvent(this.m_itemType));

    // Integer division, for example 250 with a ratio of 100 gives 2; anything below the ratio
    // gives 0, and no notification is shown.
    score /= m_playerScoreTracking.LootScorePerCreditRatio;

    if( score != 0 )
    {
      player.Hud.ShowNotification(score);
    }
  }

  public override void CarriedOutOfLevel()
  {
    base.CarriedOutOfLevel();
    m_collected = true;
    PlayerControl player = m_currentOrLastOwnerMovingEntity as PlayerControl;
    if (player != null)
    {
      StatEventSystem.ReportStat(StatsEvent.LootbagCollected, player);
    }
  }

  internal static void ResetStashedItems()
  {
    m_stashedItems.Clear();
  }

  public static ReadOnlyCollection<Item> StashedItems
  {
    get
    {
      return m_stashedItems.AsReadOnly();
    }
  }

  #region ThingSerializeState Support

  public GameObject LastPlayerToHold { get { return m_lastPlayerToHold; } }

  public bool IsStashed { get { return m_stashed; } }

  public bool IsCollected { get { return m_collected; } }

  protected override bool ShouldSerializeRenderState()
  {
    return false; // Synchronising InventoryItems are the responsibility of the players 
  }
  #endregion
}
