/*
 * Uses an inspector-set inventory sprite when one is given, otherwise the base sprite.
 */
using UnityEngine;

public class GenericCarryable : Carryable
{
  public Sprite m_inventorySprite;

  public override Sprite GetSprite(bool selected)
  {
    if (m_inventorySprite != null)
    {
      return m_inventorySprite;
    }

    return base.GetSprite(selected);
  }
}
