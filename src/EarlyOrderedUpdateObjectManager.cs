/// <summary>
/// Bootstrap adds it once and calls its updates first in every pass of each frame.
/// </summary>
public class EarlyOrderedUpdateObjectManager : OrderedUpdateObjectManager<EarlyOrderedUpdateObjectManagerT>
{
	public EarlyOrderedUpdateObjectManager()
	{
	}
}
