using System.Collections.Generic;

public static class EnumeratorExtensions
{
	/// <summary>
	/// Lets foreach walk an enumerator handed out by a method (UserManager.GetPlayerEnumerator).
	/// </summary>
	public static IEnumerator<T> GetEnumerator<T>(this IEnumerator<T> enumerator)
	{
		return enumerator;
	}
}
