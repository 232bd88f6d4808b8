/*
 * Parses a string into the enum type TEnum, returning false instead of throwing when Enum.Parse
 * rejects the text or the type. The two-argument form is case-sensitive.
 */
using System;

namespace ExtensionMethods
{
	public static class EnumExtensions
	{ 
		public static bool TryParse<TEnum>(this Enum theEnum, string value, bool ignoreCase, out TEnum result)
		{
			var parsed = true;
	
			result = default(TEnum);
	
			try
			{
				result = (TEnum)Enum.Parse(typeof(TEnum), value, ignoreCase);
			}
			catch (ArgumentException)
			{
				parsed = false;
			}
	
			return parsed;
		}

		public static bool TryParse<TEnum>(this Enum theEnum, string value, out TEnum result)
		{
			return TryParse(theEnum,value,false,out result);
		}
	}
}
