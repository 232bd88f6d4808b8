using System;
using System.Collections.Generic;

/// <summary>
/// The boxed values of any enum (flags, gaps), made once per value on first use; slower than
/// EnumCacheContiguous, which needs values 0..n-1.
/// </summary>
public class EnumCacheSlow<TEnum> where TEnum : struct, Enum
{
	private readonly Dictionary<TEnum, Enum> m_values = new Dictionary<TEnum, Enum>();

	public Enum Get(TEnum value)
	{
		Enum boxed;
		lock (m_values)
		{
			if (!m_values.TryGetValue(value, out boxed))
			{
				boxed = value;
				m_values.Add(value, boxed);
			}
		}
		return boxed;
	}
}
