using System;

/// <summary>
/// The boxed values of an enum whose values run 0..n-1, made once so that attribute lookups by
/// index (EnumHelpers.GetAttribute) allocate nothing.
/// </summary>
public class EnumCacheContiguous<TEnum> where TEnum : struct, Enum
{
	private readonly Enum[] m_values;

	public EnumCacheContiguous()
	{
		int count = 0;
		foreach (TEnum value in Enum.GetValues(typeof(TEnum)))
		{
			count = Math.Max(count, Convert.ToInt32(value) + 1);
		}
		m_values = new Enum[count];
		for (int i = 0; i < count; i++)
		{
			m_values[i] = (Enum)Enum.ToObject(typeof(TEnum), i);
		}
	}

	public Enum Get(int index)
	{
		return m_values[index];
	}
}
