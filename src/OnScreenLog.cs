using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A short log of platform messages kept for showing on screen; each line also goes to the log
/// when the OnScreenLog group is on.
/// </summary>
public class OnScreenLog : MonoBehaviour
{
	private const int c_maxLines = 32;
	private static readonly Queue<string> s_lines = new Queue<string>();

	public static void Add(string message)
	{
		lock (s_lines)
		{
			s_lines.Enqueue(message);
			while (s_lines.Count > c_maxLines)
			{
				s_lines.Dequeue();
			}
		}
		DebugHelpers.LogFormat(DebugHelpers.LogGroup.OnScreenLog, "OnScreenLog: {0}", message);
	}
}
