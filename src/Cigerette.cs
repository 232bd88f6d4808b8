/*
 * Item whose use turns on its smoke object and reports the use to player stats; Drop is overridden
 * to do nothing.
 */
using UnityEngine;

public class Cigerette : InventoryItem {

    public GameObject smoke;

    private void Smoke() {
        smoke.SetActive( true );
    }

    public override void Use() {
        Smoke();

        if( m_playerStats != null )
            m_playerStats.ItemUsed( m_itemType );

        base.Use();
    }

    /// <summary>
    /// Empty override, so the base drop behaviour never runs.
    /// </summary>
    public override void Drop( bool destroyOnDrop ) {

    }
}
