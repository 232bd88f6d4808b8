using System;
using System.Collections.Generic;

public static class EnumHelpers
{
    /// <summary>
    /// Cache keyed by the boxed enum value, which holds both its type and its value, so equal
    /// numbers from different enums stay separate.
    /// </summary>
    private static Dictionary<Enum, Attribute> m_sAttributeLookup = new Dictionary<Enum, Attribute>(256);

    public static TAttribute GetAttribute<TAttribute>(ref Enum value) where TAttribute : Attribute
	{
		TAttribute      result = null;
		Attribute       cached;
		if (m_sAttributeLookup.TryGetValue(value, out cached) && cached is TAttribute)
		{
			// Only a cached attribute of the requested type is used; any other type is looked
			// up again.
			result = cached as TAttribute;
		}
		else
		{
			Type            enumType = value.GetType();
			// Values with no name, such as combined flags, give a null name and have no attribute.
			// Lookups that find nothing are not cached, so they use reflection every time.
			string          name = Enum.GetName(enumType, value);
			object[]        attributes = name == null ? new object[0] : enumType.GetField(name).GetCustomAttributes(typeof(TAttribute), false);
			if (attributes.Length > 0)
			{
				result = attributes[0] as TAttribute;
				m_sAttributeLookup[value] = result;
			}
		}
		return result;
	}
}
