using System;

/// <summary>
/// An int and a text id given to an enum value (read through EnumHelpers.GetAttribute).
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class EnumValueIntAttribute : Attribute
{
	public int Value { get; private set; }
	public LocalisationID Text { get; private set; }

	public EnumValueIntAttribute(int value, LocalisationID text)
	{
		Value = value;
		Text = text;
	}
}
