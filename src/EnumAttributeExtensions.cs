using System;

public static class EnumAttributeExtensions
{
	/// <summary>
	/// The attribute of type TAttribute on the enum value's field (cached by EnumHelpers), or null.
	/// </summary>
	public static TAttribute GetAttribute<TAttribute>(this Enum value) where TAttribute : Attribute
	{
		return EnumHelpers.GetAttribute<TAttribute>(ref value);
	}
}
