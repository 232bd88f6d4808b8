/*
 * Looks up a value in nested tunables data by a slash-separated path and converts it to the
 * requested type. Lists are indexed by numeric segments and dictionaries by key, and a failed step
 * or conversion returns false with the default value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TunableHelpers
{
	public static bool TryGetValue<TValue>(Dictionary<string, object> tunables, string key, out TValue value)
	{
		bool result = false;
		value = default(TValue);

		object hierarchicalValue = tunables;
		if (hierarchicalValue != null)
		{
			// E.g. enemies/2/speed reads key enemies, then list index 2, then key speed.
			string[] hierarchy = key.Split(new char[] { '/' });

			int hierarchyCount = hierarchy.Length;
			object nextLevel = null;
			// The loop ends early once a level resolves to null, which then leaves the lookup
			// failed.
			for (int hierarchyIndex = 0; hierarchyIndex < hierarchyCount && hierarchicalValue != null; hierarchicalValue = nextLevel, hierarchyIndex++)
			{
				nextLevel = null;

				string key1 = hierarchy[hierarchyIndex];
				var hierarchicalValueList = hierarchicalValue as List<object>;
				if (hierarchicalValueList != null)
				{
					int arrayIndex = 0;
					if (int.TryParse(key1, out arrayIndex))
					{
						if (arrayIndex >= 0 && arrayIndex < hierarchicalValueList.Count)
						{
							nextLevel = hierarchicalValueList[arrayIndex];
						}
						else
						{
							Debug.LogWarning("Array index (" + arrayIndex + ") out of bounds. Size is " + hierarchicalValueList.Count + ".");
						}
					}
					else
					{
						Debug.LogWarning("Failed to parse " + key1 + " as an array index.");
					}
				}
				else
				{
					// A level that is neither a list nor a dictionary resolves to null, so any
					// deeper path segment fails.
					var hierarchicalValueDic = hierarchicalValue as Dictionary<string, object>;
					if (hierarchicalValueDic != null)
					{
						hierarchicalValueDic.TryGetValue(key1, out nextLevel);
					}
				}
			}

			if (hierarchicalValue != null)
			{
				try
				{
					// Convert.ChangeType performs the conversion, e.g. a stored long 5 read as
					// int; the three caught exceptions are logged and leave the result false.
					value = (TValue)Convert.ChangeType(hierarchicalValue, typeof(TValue));
					result = true;
				}
				catch (FormatException)
				{
					Debug.LogWarning("The " + hierarchicalValue.GetType().Name + " value " + hierarchicalValue + " is not recognized as a valid " + typeof(TValue).Name + " value.");
				}
				catch (OverflowException)
				{
					Debug.LogWarning("The " + hierarchicalValue.GetType().Name + " value " + hierarchicalValue + " is outside the range of the " + typeof(TValue).Name + " type.");
				}
				catch (InvalidCastException)
				{
					Debug.LogWarning("Conversion of the " + hierarchicalValue.GetType().Name + " value " + hierarchicalValue + " to a " + typeof(TValue).Name + " is not supported.");
				}
			}
		}

		return result;
	}
}
