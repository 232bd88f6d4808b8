using System;
using UnityEngine;

/// <summary>
/// Draws a field as a drop-down of enum values in the inspector: either the values from
/// firstIndex to lastIndex, or those whose attribute passes the named filter method.
/// Nothing reads it at run time.
/// </summary>
public class PopupAttribute : PropertyAttribute
{
	public Type m_enumType;
	public int m_firstIndex;
	public int m_lastIndex = -1;
	public Type m_attributeType;
	public string m_filterMethod;
	public bool m_storeAsString;
	public bool m_allowNone;

	public PopupAttribute(Type enumType, int firstIndex, int lastIndex, bool storeAsString)
	{
		m_enumType = enumType;
		m_firstIndex = firstIndex;
		m_lastIndex = lastIndex;
		m_storeAsString = storeAsString;
	}

	public PopupAttribute(Type enumType, Type attributeType, string filterMethod, bool storeAsString, bool allowNone)
	{
		m_enumType = enumType;
		m_attributeType = attributeType;
		m_filterMethod = filterMethod;
		m_storeAsString = storeAsString;
		m_allowNone = allowNone;
	}
}
