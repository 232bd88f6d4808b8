/*
 * Refills a player's weapons and gear from a crate and records which players have used it.
 * UseCrate plays a sound and tops up each stored gun's magazine and reserve pool, each capped. It
 * then recreates gear items in each gear group, up to a tuned amount, and finally records the
 * player in a fixed array of four. GetPlayerCanUseCrate reports whether a refill would add
 * anything, and GetPlayerHasUsedCrate checks the record. Both gear paths share GetRefillAmount,
 * which prefers upgraded tuning over base tuning.
 */
using UnityEngine;

public class AmmoCrate : MonoBehaviour {

    /// <summary>
    /// Filled in the order players use the crate; unused slots stay null.
    /// </summary>
    public UserManager.Player[] m_usedPlayers;

    /// <summary>
    /// Number of recorded uses, which is also the next free index in m_usedPlayers.
    /// </summary>
    int m_useCount = 0;

    /// <summary>
    /// Fetched on the first UseCrate call rather than in Awake.
    /// </summary>
    AudioManager m_audioManager = null;

    void Awake() {
        // Four slots, the same count the log check in UseCrate compares against.
        m_usedPlayers = new UserManager.Player[4];
    }

    public void UseCrate( UserManager.Player player ) {

        // Only logs an error; the refill still goes ahead.
        if( m_useCount > 4 ){
            Debug.LogError( "ERROR: More interact attemps with Ammo crate than players in Level, This shouldn't happen" );
        }

        if( m_audioManager == null ) {
            m_audioManager = (AudioManager)PersistentScripts.AudioManager;
        }

        m_audioManager.Play( "UI_AmmoCrate", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct( true ) );

        //Refill Weapons
        foreach( Item[] weapon in player.Inventory.StoredWeapons ) {
            // Only the first item of each weapon slot is treated as the gun; empty slots are
            // skipped.
            if( weapon[0] == null ) {
                continue;
            }

            Gun gun = (Gun)weapon[0];

            // Clamped add, for example: magazine 20, crate bullets 10, cap 25 gives 30, which is
            // not below 25, so the magazine becomes 25.
            if( gun.m_AmmoCount + gun.m_ammoCrateBullets < gun.m_AmmoCap ) {
                gun.m_AmmoCount += gun.m_ammoCrateBullets;
            }
            else {
                gun.m_AmmoCount = gun.m_AmmoCap;
            }

            // The reserve pool is clamped the same way, against its own cap.
            if( gun.m_BulletPool + gun.m_ammoCrateBulletPool < gun.m_BulletPoolCap ) {
                gun.m_BulletPool += gun.m_ammoCrateBulletPool;
            }
            else {
                gun.m_BulletPool = gun.m_BulletPoolCap;
            }
        }

        //Refill Gear
        int currentGear = 0;
        // currentGear keeps StoredGear and LastStoredGearItem in step, so each gear group is
        // refilled with the item type it last held.
        foreach( Item[] gear in player.Inventory.StoredGear ) {
            RefillGearItem( player, gear, player.Inventory.LastStoredGearItem[currentGear] );
            ++currentGear;
        }

        // Recording the player is what makes GetPlayerHasUsedCrate return true for them.
        m_usedPlayers[m_useCount] = player;
        ++m_useCount;
    }

    public bool GetPlayerCanUseCrate( UserManager.Player player ) {

        // In hardcore mode nobody can use the crate.
        if( GameLogic.Instance.HardcoreMode ) {
            return false;
        }

        // Only the reserve pool is checked here, so a gun with a full pool and a partial magazine
        // does not make the crate usable.
        foreach( Item[] weapon in player.Inventory.StoredWeapons ) {
            if( weapon[0] != null ) {
                Gun gun = (Gun)weapon[0];

                if( gun.m_BulletPool < gun.m_BulletPoolCap ) {
                    return true;
                }
            }
        }

        int currentGear = 0;
        foreach( Item[] gear in player.Inventory.StoredGear ) {
            // A gear group counts only if it remembers an item type and that type has a positive
            // refill amount.
            if( player.Inventory.LastStoredGearItem[currentGear] != ItemKing.Item.Empty && GetRefillAmount( player, player.Inventory.LastStoredGearItem[currentGear] ) > 0 ) {
                if( gear[0] != null ) {
                    // primary not empty
                    // find if a secondary slot is free
                    for( int i = 1 ; i < gear.Length ; ++i ) {
                        // The primary slot is occupied, so the crate is usable only if some later
                        // slot is empty.
                        if( gear[i] == null ) {
                            return true;
                        }
                    }
                }
                else {
                    return true;
                }
            }
            ++currentGear;
        }

        return false;
    }

    private void RefillGearItem( UserManager.Player player, Item[] gearSlots, ItemKing.Item itemType ) {
        // Items created is the smaller of the tuned amount and the empty slots; for example, an
        // amount of 3 with 2 empty slots creates 2.
        int amountToRefill = GetRefillAmount( player, itemType );

        int emptySlots = 0;
        for( int i = 0 ; i < gearSlots.Length ; ++i ) {
            if( gearSlots[i] == null ) {
                ++emptySlots;
            }
        }

        int gearToRefill = Mathf.Min( amountToRefill, emptySlots );
        if( gearToRefill > 0 ) {
            // The upgrade state is looked up once, so every created item gets the same state.
            bool upgraded = player.PlayerStats.IsItemUpgraded( itemType );

            for( int i = 0 ; i < gearToRefill ; ++i ) {
                player.Inventory.CreateAndPickupItem( itemType, false, upgraded );
            }
        }
    }

    private int GetRefillAmount( UserManager.Player player, ItemKing.Item itemType ) {


        // Without base tunables the result is 0 and nothing is refilled.
        TuneableItemValues tiv = ItemKing.GetBaseTuneableItemValues( itemType );

        if( tiv == null ) {
            UnityEngine.Debug.LogError( "Couldn't find tunables for item type, unable to refill from ammo crate: " + itemType.ToString() );
            return 0;
        }

        bool upgraded = player.PlayerStats.IsItemUpgraded( itemType );

        // An upgraded item uses the upgrade tuning's crate amount when it has one; otherwise it
        // falls through to the base value.
        if( upgraded ) {
            TuneableItemValues tuv = ItemKing.GetUpgradeTuneableItemValues( itemType );

            if( tuv == null ) {
                UnityEngine.Debug.LogError( "Couldn't find upgraded tunables for item type, unable to refill from ammo crate: " + itemType.ToString() );
            }

            if( tuv != null && tuv.m_ammoCrateAmout.HasValue ) {
                return tuv.m_ammoCrateAmout.Value;
            }

        }


        // A missing base amount also gives 0.
        if( !tiv.m_ammoCrateAmout.HasValue ) {
            UnityEngine.Debug.LogError( "Couldn't find tuned ammoCrateAmout for gear item, unable to refill from ammo crate: " + itemType.ToString());
            return 0;
        }

        return tiv.m_ammoCrateAmout.Value;
    }




    public bool GetPlayerHasUsedCrate( UserManager.Player player ) {
        bool hasUsed = false;
        // Linear scan of all four slots by reference; unused null slots never match a non-null
        // player.
        for( int usedIndex = 0 ; usedIndex < m_usedPlayers.Length ; ++usedIndex ) {
            if( m_usedPlayers[usedIndex] == player ) {
                hasUsed = true;
                break;
            }
        }
        return hasUsed;
    }
}
