using UnityEngine;

/// <summary>
/// Requires that the field be an enum.  This attribute will draw
/// a mask field in the inspector instead of the default enum field.
/// </summary>
public class EnumFlagAttribute : PropertyAttribute
{
	/// <summary>
	/// An optional field for the name to display on the inspector field
	/// </summary>
	public string enumName;

	public EnumFlagAttribute() 
    {
	}

	public EnumFlagAttribute(string name) 
	{
		enumName = name;
	}
}
