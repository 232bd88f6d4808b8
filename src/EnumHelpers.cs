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
		if (m_sAttributeLookup.TryGetValue(value, out cached))
		{
			// A value cached under a different attribute type yields null here and is never looked
			// up again.
			result = cached as TAttribute;
		}
		else
		{
			Type            enumType = value.GetType();
			// Values with no name, such as combined flags, give a null name and GetField throws.
			// Lookups that find nothing are not cached, so they use reflection every time.
			string          name = Enum.GetName(enumType, value);
			object[]        attributes = enumType.GetField(name).GetCustomAttributes(typeof(TAttribute), false);
			if (attributes.Length > 0)
			{
				result = attributes[0] as TAttribute;
				m_sAttributeLookup.Add(value, result);
			}
		}
		return result;
	}
}
