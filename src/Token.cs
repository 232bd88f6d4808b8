/*
 * When a player-controlled holder carries it out of the level, it records the collection for that
 * player, adds one gear or weapon token depending on item type, and counts it for the loaded
 * scene; with any other holder or no player, nothing happens.
 */
using DeterministicGameplay;

public class Token : SecretCollectable
{
    public override void CarriedOutOfLevel()
    {
        PlayerControl movingEntity = m_currentOrLastOwnerMovingEntity as PlayerControl;

        if (movingEntity != null)
        {
            var player = movingEntity.player;
            if (player != null)
            {
                m_collectOnceItem.CollectItem(this, player);

                if (m_itemType == ItemKing.Item.GearToken)
                {
                    player.PlayerStats.AddGearTokens(1);
                }
                else if (m_itemType == ItemKing.Item.WeaponToken)
                {
                    player.PlayerStats.AddWeaponTokens(1);
                }
                
                player.PlayerStats.IncreaseTokensCollectedForMission(Helpers.GetLoadedSceneName(), m_itemType);
            }
        }
    }
}
