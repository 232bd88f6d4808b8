/*
 * Holds one profile's values as a string-keyed map of boxed objects and reports each change to
 * ProfilePersistence.MarkAsDirty so the profile is saved later. Typed getters read a value and,
 * when it is missing or of another type, write the default back so it exists on the next load. The
 * adjust and if-greater helpers are built on those getters and SetProfileValue.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;


public class ProfileTable
{
    private Dictionary<string, object> m_profileValues = new Dictionary<string, object>(StringComparer.Ordinal);

    public ProfileTable()
    {

    }

	/// <summary>
	/// A dictionary assigned here replaces the ordinal one built above and keeps whatever comparer
	/// it carries.
	/// </summary>
	public Dictionary<string, object> ProfileValues
	{
		get
		{
			return m_profileValues;
		}
		set
		{
			m_profileValues = value;
		}
	}

    /// <summary>
    /// Changes are found with Equals on the stored object, so a boxed int 3 replacing a float 3
    /// counts as a change. Passing the same dictionary instance back does not, which is the case
    /// forceMarkAsDirty covers.
    /// </summary>
    public void SetProfileValue(string key, object value, bool forceMarkAsDirty = false)
    {
        bool hasChanged = false;
        object oldValue = null;
        if (!m_profileValues.TryGetValue(key, out oldValue))
        {
            m_profileValues.Add(key, value);
            hasChanged = true;
        }
        else 
        {
            if (!oldValue.Equals(value))
            {
                m_profileValues[key] = value;
                hasChanged = true;
            }
        }

        if (forceMarkAsDirty || hasChanged)
        {
            ProfilePersistence.MarkAsDirty();
        }
    }

    public void IncrementProfileValue(string key)
    {
        AdjustProfileValue(key, 1);
    }

    public void DecrementProfileValue(string key)
    {
        AdjustProfileValue(key, -1);
    }


    /// <summary>
    /// GetIntProfileValue first stores a missing key as 0, which is then set to 0 + value, e.g. 1
    /// after IncrementProfileValue.
    /// </summary>
    public void AdjustProfileValue(string key, int value)
    {
        int profileValue = GetIntProfileValue(key, 0);
        SetProfileValue(key, profileValue + value);
    }

    public void AdjustProfileValue(string key, float value)
    {
		float profileValue = GetFloatProfileValue(key, 0);
        SetProfileValue(key, profileValue + value);
    }

    /// <summary>
    /// Only a strictly greater value is stored: an equal value returns false, and on a missing key
    /// a value of 0 or less returns false after the getter stores 0.
    /// </summary>
    public bool SetProfileValueIfGreater(string key, int value)
    {
        int profileValue = GetIntProfileValue(key, 0);
        if (value > profileValue)
        {
            SetProfileValue(key, value);
            return true;
        }
        else
        {
            return false;
        }
    }

    public bool SetProfileValueIfGreater(string key, float value)
    {
        float profileValue = GetFloatProfileValue(key, 0);
        if (value > profileValue)
        {
            SetProfileValue(key, value);
            return true;
        }
        else
        {
            return false;
        }
    }

	public object GetProfileValue(string key)
	{
		if (!m_profileValues.ContainsKey(key))
		{
			Debug.LogFormat("Player stats didn't contain a value for : {0}", key);
			return null;
		}
		return m_profileValues[key];
	}

    /// <summary>
    /// A value of another type is logged and then overwritten with defaultVal, so a stored string
    /// "5" read here becomes 0.
    /// </summary>
    public int GetIntProfileValue(string key, int defaultVal = 0)
    {
        object value = GetProfileValue(key);
        if (value != null)
        {
			if (value is int)
			{
				return (int)value;
			}
			else
			{
				Debug.LogErrorFormat("Tried to get stat: {0} as int, but stat is recorded as {1}", key, value.GetType().ToString());
			}
        }
        
        SetProfileValue(key, defaultVal); // Ensure there's a value in the profile now, it will be used on next load
        return defaultVal;
    }

	/// <summary>
	/// Accepts a float or a double, narrowing a double to float; any other type is replaced by
	/// defaultVal as in the int getter.
	/// </summary>
	public float GetFloatProfileValue(string key, float defaultVal = 0.0f)
	{
		object value = GetProfileValue(key);
		if (value != null)
		{
			if (value is float)
			{
				return (float)value;
			}
			else if( value is double)
			{
				// These can be coming in as double from json.
				return (float)((double)value);
			}
			else
			{
				Debug.LogErrorFormat("Tried to get stat: {0} as float, but stat is recorded as {1}", key, value.GetType().ToString());
			}
		}

		SetProfileValue(key, defaultVal); // Ensure there's a value in the profile now, it will be used on next load
		return defaultVal;
	}

	public string GetStringProfileValue(string key, string defaultVal = "")
	{
		object value = GetProfileValue(key);
		if (value != null)
		{
			if (value is string)
			{
				return (string)value;
			}
			else
			{
				Debug.LogErrorFormat("Tried to get stat: {0} as string, but stat is recorded as {1}", key, value.GetType().ToString());
			}
		}

		SetProfileValue(key, defaultVal); // Ensure there's a value in the profile now, it will be used on next load
		return defaultVal;
	}

	public bool GetBoolProfileValue(string key, bool defaultVal = false)
	{
		object value = GetProfileValue(key);
		if (value != null)
		{
			if (value is bool)
			{
				return (bool)value;
			}
			else
			{
				Debug.LogErrorFormat("Tried to get stat: {0} as bool, but stat is recorded as {1}", key, value.GetType().ToString());
			}
		}

		SetProfileValue(key, defaultVal); // Ensure there's a value in the profile now, it will be used on next load
		return defaultVal;
	}
}
