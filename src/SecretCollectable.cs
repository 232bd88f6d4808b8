using UnityEngine;

/// <summary>
/// Collectable whose shown or hidden state needs both Awake and the level-loaded state, in either
/// order.
/// </summary>
public class SecretCollectable : CollectableItem, ILevelState
{
    public CollectOnceItem m_collectOnceItem;

    private bool awake;
    private bool levelLoaded;

    void ILevelState.LevelLoadStateChanged(LevelData.LevelLoadState state)
    {
        //  Hide the collectable until the collected states are set (via CollectOnceItem::LevelLoadStateChanged)
        if (state == LevelData.LevelLoadState.Loaded)
        {
            levelLoaded = true;

            // Whichever of Awake or level load happens second triggers initialisation, so it runs
            // once both are true.
            if (awake)
                InitCollectOnceItem();
        }
    }

    protected override void Awake()
    {
        base.Awake();

        awake = true;

        if (levelLoaded)
            InitCollectOnceItem();
    }

    private void InitCollectOnceItem()
    {
        m_collectOnceItem.SetShownOrHidden(this, m_basicRand);
    }

    public override void CarriedOutOfLevel()
    {
        // Shouldn't normally get here since we hide already-collected items.
        // It's possible for it to happen, though, if a spawner happens to spawn
        // a collected item.
        //
        m_collectOnceItem.CollectItem(this);
    }

    protected override bool ShouldSerializeItem()
    {
        return true;
    }
}
