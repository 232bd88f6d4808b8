using System;
using System.Collections;
using UnityEngine;

public static class MonoBehaviorExtensions
{
	/// <summary>
	/// A running coroutine and its result: the last object it yielded that is a T.
	/// </summary>
	public class Coroutine<T>
	{
		public Coroutine coroutine;
		public T Value;
	}

	/// <summary>
	/// Starts routine on the behaviour; wait on the result's coroutine, then read its Value.
	/// </summary>
	public static Coroutine<T> StartCoroutine<T>(this MonoBehaviour behaviour, IEnumerator routine)
	{
		Coroutine<T> result = new Coroutine<T>();
		result.coroutine = behaviour.StartCoroutine(Run(result, routine));
		return result;
	}

	private static IEnumerator Run<T>(Coroutine<T> result, IEnumerator routine)
	{
		while (true)
		{
			object current;
			try
			{
				if (!routine.MoveNext())
				{
					yield break;
				}
				current = routine.Current;
			}
			catch (Exception e)
			{
				// As an engine coroutine does: the error is logged and the routine stops.
				Debug.LogException(e);
				yield break;
			}
			if (current is T)
			{
				result.Value = (T)current;
			}
			yield return current;
		}
	}
}
