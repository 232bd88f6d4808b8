/*
 * Records which player or AI dealt a hit, and with what item, damage type and ragdoll push. Start
 * looks up the NetView and, unless AssignDamageFromGameObject has already run, resolves the owner
 * from this object's own GameObject. The Set overloads fill in the item data, and SetRagdollValues
 * sets the force.
 */
using UnityEngine;

[RequireComponent(typeof(NetView))]
public class DamageDealer : MonoBehaviour
{
    public enum DamageType
    {
        Normal,
        QuietTakedown,
        LoudTakedown,
        Silent,
        Explosive,
        Electric,
        Door,
        QuietTakedownSeated,
        LoudTakedownSeated,
        melee,
        Neural
    }

    private UserManager.Player m_player;
    private AI m_ai;
    private int m_playerViewID = -1;
    private bool m_damageAssigned;

    public Item Item { get; private set; }

    public ItemKing.Item ItemType { get; private set; }

    public ItemKing.ItemInventorySlotType ItemInventorySlotType { get; private set; }

    public void Set(Item item)
    {
        // A null item leaves all earlier item data unchanged.
        if (item != null) {
            this.Item = item;
            this.ItemType = item.m_itemType;
            this.CurrentDamageType = ItemKing.GetDamageType(item.m_itemType);
            this.ItemInventorySlotType = ItemKing.GetItemInventorySlotType(item.m_itemType);
        }
    }

    /// <summary>
    /// For use without an Item instance: Item keeps its previous value, and the damage type is
    /// given here rather than derived from the item type.
    /// </summary>
    public void Set(ItemKing.Item itemType, DamageType damageType)
    {
        this.ItemType = itemType;
        this.CurrentDamageType = damageType;
        this.ItemInventorySlotType = ItemKing.GetItemInventorySlotType(itemType);
    }

    public void SetRagdollValues(Vector3 Position, float Force)
    {
        this.m_RagdollForcePosition = Position;
        this.m_RagdollForce = Force;
    }

    public bool IsPlayer
    {
        get
        {
            // A player found without a valid view ID does not count as a player.
            return ((this.m_player != null) && (this.m_playerViewID != -1));
        }
    }

    public int PlayerViewID
    {
        get
        {
            return this.m_playerViewID;
        }
    }

    public UserManager.Player Player
    {
        get
        {
            return this.m_player;
        }
    }

    public AI AI
    {
        get
        {
            return this.m_ai;
        }
    }

    public NetView NetView { get; private set; }

    public DamageType CurrentDamageType { get; private set; }

    public Vector3 m_RagdollForcePosition { get; private set; }

    public float m_RagdollForce { get; private set; }

    private void Start()
    {
        this.NetView = base.GetComponent<NetView>();
        if (this.NetView == null) {
            Debug.LogErrorFormat(base.gameObject, "Missing NetView component on {0}", new object[] { base.gameObject.name });
        }
        // If AssignDamageFromGameObject is called before Start with another GameObject, Start does
        // not overwrite that owner with this object.
        if (!this.m_damageAssigned) {
            this.AssignDamageFromGameObject(base.gameObject);
        }
    }

    public void AssignDamageFromGameObject(GameObject go)
    {
        // The flag is set first so that a later Start skips reassignment. The player fields keep
        // their previous values when there is no UserManager or no player matches.
        this.m_damageAssigned = true;
        UserManager instance = UserManager.Instance;
        if (instance != null) {
            this.m_player = instance.GetPlayerFromGameObject(UserManager.PlayerKind.Any, go);
            if (this.m_player != null) {
                this.m_playerViewID = this.m_player.PlayerNetViewID;
            }
        }
        this.m_ai = MovingEntity.GetAI(go, true);
    }
}
