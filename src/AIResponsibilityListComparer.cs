/*
 * Sorts AIResponsibility entries by descending TimeSinceChecked. On equal times, an entry whose
 * TimeToCheck is true sorts after one whose TimeToCheck is false; otherwise the two compare equal.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;

public class AIResponsibilityListComparer : IComparer<AIResponsibility>
{
	public AIResponsibilityListComparer()
	{ }

	public int Compare(AIResponsibility x, AIResponsibility y) 
	{
		if (x.TimeSinceChecked () < y.TimeSinceChecked())
		{
			return 1;
		} 
		else if (x.TimeSinceChecked() > y.TimeSinceChecked())
		{
			return -1;
		}
		else
		{
			if (x.TimeToCheck() && !y.TimeToCheck())
			{
				return 1;
			} 
			else if (!x.TimeToCheck() && y.TimeToCheck())
			{
				return -1;
			}
			else
			{
				return 0;
			}
		}
	}
}
