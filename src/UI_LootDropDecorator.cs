/*
 * Loot total display: on enable it activates itself, finds its child digit-lerping text and resets
 * it to zero. SetLootValue forwards each total to that text as a pound value.
 */
using UnityEngine;

public class UI_LootDropDecorator : UI_Decorator
{
    private UI_DigitTextLerp m_lootTotalText;

    protected override void OnEnable()
    {
        base.OnEnable();
        SetDecoratorActive(true);

        m_lootTotalText = GetComponentInChildren<UI_DigitTextLerp>();
        SetLootValue(0);
    }

    public void SetLootValue(int lootValue)
    {
        if (m_lootTotalText != null)
        {
            m_lootTotalText.SetCurrency(2f, lootValue, "£", string.Empty);
        }
    }
}
