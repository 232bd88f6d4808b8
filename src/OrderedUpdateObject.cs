using UnityEngine;

/// <summary>
/// Set up as an update with a specific index that decides where it updates in the update order.
/// </summary>
public abstract class OrderedUpdateObject<T> : DeterministicUpdateObject<OrderedUpdateObject<T>> 
{
    private static int m_nextUniqueId = 0;

    public abstract uint updateOrderIndex { get; }

    private DUOUniqueId m_uniqueId;

    //-----------------------------------------------------------------------------------------------
    public override OrderedUpdateObject<T> DUOGetObject()
    {
        return this;
    }
	
    //-----------------------------------------------------------------------------------------------
    protected override void Awake()
    {
		SetName();

        // Unique id: work out priority by using updateOrderIndex value + an incrementing unique id.
        // Effectively creates an integer of type MAJOR.MINOR (with MINOR being limited to 10000 items)
        int uniqueId = (int)(updateOrderIndex * 10000u) + m_nextUniqueId++;
        // For example, updateOrderIndex 3 with counter 42 gives 30042. The counter is shared by
        // every instance of the same T and never resets, so from 10000 onward it spills into the
        // next index.
        m_uniqueId = new DUOUniqueId(uniqueId);

        base.Awake();
    }

    //-----------------------------------------------------------------------------------------------
    public override DUOUniqueId DUOGetUniqueId()
    {
        return m_uniqueId;
    }
}
