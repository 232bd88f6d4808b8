/*
 * Pairs an integer count with an item type for a stat event.
 */
using UnityEngine;

public class IntegerAndItemMetaData : StatEventMetaData
{
    public int m_integer;
    public ItemKing.Item m_itemType;

    public IntegerAndItemMetaData(int numKilled, ItemKing.Item itemType)
    {
        m_integer = numKilled;
        m_itemType = itemType;
    }
}
