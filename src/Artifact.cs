/*
 * A carryable artifact uses its own Rand to decide at level start whether it is shown. It records
 * a mission collection for every player when carried out of the level. Awake and the Loaded level
 * state can arrive in either order; each sets a flag, and whichever comes second calls
 * InitCollectOnceItem.
 */
using UnityEngine;

[RequireComponent(typeof(GuidComponent))]
public class Artifact : Carryable, ILevelState, IRandContainer
{
  public CollectOnceItem m_collectOnceItem;
  public ItemRelocator m_relocator = new ItemRelocator();

  /// <summary>
  /// Created in Awake and disposed in OnDestroy; InitialiseRand is guarded, so repeated calls keep
  /// the same instance.
  /// </summary>
  private Rand m_random;
  private bool awake;
  private bool levelLoaded;
  public bool m_dontNetworkControlOwnTransform;

  void IRandContainer.InitialiseRand()
  {
    if (m_random == null)
    {
      m_random = new Rand();
      m_random.Init(this);
    }
  }

  void IRandContainer.DestroyRand()
  {
    if (m_random != null)
    {
      m_random.Dispose();
      m_random = null;
    }
  }

  #region ILevelState implementation

  void ILevelState.LevelLoadStateChanged(LevelData.LevelLoadState state)
  {
    if (state == LevelData.LevelLoadState.Loaded)
    {
      levelLoaded = true;
      // Initialises only once Awake has run, so m_random already exists.
      if (awake)
      {
        InitCollectOnceItem();
      }
    }
  }
  #endregion

  protected override void Awake()
  {
    base.Awake();
    ((IRandContainer)this).InitialiseRand();
    awake = true;
    if (levelLoaded)
    {
      InitCollectOnceItem();
    }

    // In the scene named Junkyard, the artifact is moved to a fixed local position.
    if (Helpers.IsInScene("Junkyard"))
    {
      this.transform.localPosition = new Vector3(-40.469f, 17.543f, 18.702f);
    }
  }

  protected override void OnDestroy()
  {
    ((IRandContainer)this).DestroyRand();
    base.OnDestroy();
  }

  private void InitCollectOnceItem()
  {
    m_collectOnceItem.SetShownOrHidden(this, m_random);
  }

  public override void CarriedOutOfLevel()
  {
    base.CarriedOutOfLevel();
    m_collectOnceItem.CollectItem(this);
    string levelName = Helpers.GetLoadedSceneName();

    // Each player whose stats don't yet show this level's artifact gets it recorded; null players
    // and null stats are skipped.
    foreach (UserManager.Player player in m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
    {
      if (player != null && player.PlayerStats != null && !player.PlayerStats.GetArtifactCollectedForMission(levelName))
      {
        player.PlayerStats.RecordArtifactCollectedForMission(levelName);
      }
    }
  }

  protected override void NetworkTransformUpdate()
  {
    // While this flag is set, the base network transform update is skipped; Pickup clears it.
    if (!m_dontNetworkControlOwnTransform)
    {
      base.NetworkTransformUpdate();
    }
  }

  public override void Pickup()
  {
    m_dontNetworkControlOwnTransform = false;
    base.Pickup();
  }
}
