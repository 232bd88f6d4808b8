/*
 * Shows button prompts in numbered slots. On first use it gathers all child Images and Texts,
 * sorts each list by object name so slot N is the Nth name, and blanks them. SetSlot picks the
 * sprite for an Icon and sets the slot's text, and ClearSlot blanks a slot again. Images and texts
 * are indexed separately, so each slot needs one of each in matching name order.
 */
using UnityEngine;
using System;

public class UI_ToolTipController : MonoBehaviour
{
	public enum Icon
	{
		Triangle_Any = 0,
		Circle_Any,
		Square_Any,
		Cross_Any,
		Options_Any,
		Share_Any,
		
		Triangle_P1,
		Circle_P1,
		Square_P1,
		Cross_P1,
		
		Triangle_P2,
		Circle_P2,
		Square_P2,
		Cross_P2,
		
		Blank
	}
	
	/// <summary>
	/// Null until BindToItems runs; a non-null value is what marks binding as done.
	/// </summary>
	UnityEngine.UI.Image[] m_image;
	UnityEngine.UI.Text[] m_text;
	
	public Sprite m_triangle;
	public Sprite m_circle;
	public Sprite m_square;
	public Sprite m_cross;
	public Sprite m_options;
	public Sprite m_share;
	public Sprite m_blank;

	public Sprite m_triangle_p1;
	public Sprite m_circle_p1;
	public Sprite m_square_p1;
	public Sprite m_cross_p1;
	
	public Sprite m_triangle_p2;
	public Sprite m_circle_p2;
	public Sprite m_square_p2;
	public Sprite m_cross_p2;
	
    


    /// <summary>
    /// Returns the first active instance found, or null if there is none.
    /// </summary>
    public static UI_ToolTipController FindInScene()
    {
        return FindObjectOfType<UI_ToolTipController>();
    }

	void BindToItems()
	{
		// The child lists are captured once, so children added later are never seen.
		if (m_image != null)
		{
			return;
		}

		m_image = GetComponentsInChildren<UnityEngine.UI.Image>();
		m_text = GetComponentsInChildren<UnityEngine.UI.Text>();

		// Sort by name so that the slots have a stable order
		Array.Sort(m_image, delegate(UnityEngine.UI.Image a, UnityEngine.UI.Image b)
		{
			// Names compare as strings, so "Slot10" sorts before "Slot2".
			return a.name.CompareTo(b.name);
		});

		Array.Sort(m_text, delegate(UnityEngine.UI.Text a, UnityEngine.UI.Text b)
		{
			return a.name.CompareTo(b.name);
		});
		
		// Default all images and text to blank
		foreach (UnityEngine.UI.Image im in m_image)
		{
			im.sprite = m_blank;
		}
		
		foreach (UnityEngine.UI.Text t in m_text)
		{
			t.text = string.Empty;
		}
	}

	/// <summary>
	/// slot indexes both sorted arrays and must be below both of their lengths, or the indexing
	/// throws.
	/// </summary>
	public void SetSlot(int slot, Icon i, string text)
	{
		BindToItems();
		
		// Every named Icon has a case; only an out-of-range value reaches default, which keeps the
		// current sprite but still sets the text.
		switch (i)
		{
			case Icon.Triangle_Any:
				m_image[slot].sprite = m_triangle;
				break;
			
			case Icon.Circle_Any:
				m_image[slot].sprite = m_circle;
				break;
				
			case Icon.Square_Any:
				m_image[slot].sprite = m_square;
				break;
				
			case Icon.Cross_Any:
				m_image[slot].sprite = m_cross;
				break;
			
			case Icon.Options_Any:
				m_image[slot].sprite = m_options;
				break;
				
			case Icon.Share_Any:
				m_image[slot].sprite = m_share;
				break;
			
			case Icon.Blank:
				m_image[slot].sprite = m_blank;
				break;



            case Icon.Triangle_P1:
                m_image[slot].sprite = m_triangle_p1;
                break;
			
            case Icon.Circle_P1:
                m_image[slot].sprite = m_circle_p1;
                break;
				
            case Icon.Square_P1:
                m_image[slot].sprite = m_square_p1;
                break;
				
            case Icon.Cross_P1:
                m_image[slot].sprite = m_cross_p1;
                break;
				


            case Icon.Triangle_P2:
                m_image[slot].sprite = m_triangle_p2;
                break;
			
            case Icon.Circle_P2:
                m_image[slot].sprite = m_circle_p2;
                break;
				
            case Icon.Square_P2:
                m_image[slot].sprite = m_square_p2;
                break;
				
            case Icon.Cross_P2:
                m_image[slot].sprite = m_cross_p2;
                break;


			default:
				break;
		}
		
		// The text is set even for Blank; pass an empty string, or call ClearSlot, to clear the
		// slot completely.
		m_text[slot].text = text;
	}

	public void ClearSlot(int slot)
	{
		BindToItems();

		m_image[slot].sprite = m_blank;
		m_text[slot].text = string.Empty;
	}
}
