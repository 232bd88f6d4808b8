/// <summary>
/// Declares the abstract late-ordered update object and its manager, both bound to
/// LateOrderedUpdateObjectManagerT; the Order enum lists Doozer before LastUpdateObject.
/// </summary>
public abstract class LateOrderedUpdateObject : OrderedUpdateObject<LateOrderedUpdateObjectManagerT>
{
    #region Static/Enum Definitions
    public enum Order
    {
        Doozer,
        LastUpdateObject
    }
    #endregion

    protected LateOrderedUpdateObject()
    {
    }
}

public class LateOrderedUpdateObjectManager : OrderedUpdateObjectManager<LateOrderedUpdateObjectManagerT>
{
    public LateOrderedUpdateObjectManager()
    {
    }
}
