/// <summary>
/// An ordered update object driven before the generic ones each frame (input, UI selection).
/// </summary>
public abstract class EarlyOrderedUpdateObject : OrderedUpdateObject<EarlyOrderedUpdateObjectManagerT>
{
	protected EarlyOrderedUpdateObject()
	{
	}
}
