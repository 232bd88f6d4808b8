// Stand-in for A* Pathfinding Project's object pools (ListPool, ObjectPool, StackPool, PathPool) and their warm-up flags.
using System.Collections.Generic;

namespace Pathfinding
{
	public static class PathPool
	{
		static readonly Dictionary<System.Type, Stack<Path>> s_Pool = new Dictionary<System.Type, Stack<Path>>();

		public static void Warmup<T>(int count, int length) where T : Path, new()
		{
			if (!s_Pool.TryGetValue(typeof(T), out var stack))
			{
				s_Pool[typeof(T)] = stack = new Stack<Path>();
			}
			for (int i = 0; i < count; i++)
			{
				stack.Push(new T());
			}
		}
	}

	public static class PathPoolStaticData
	{
		public static bool allWarmedUp { get; private set; }

		public static void SetAllWarmedUp()
		{
			allWarmedUp = true;
		}
	}

	// The search never runs out of these: the funnel's state is local, so the type only gives the pool its name.
	public class RichFunnel
	{
	}
}

namespace Pathfinding.Util
{
	public static class ListPool<T>
	{
		static readonly Stack<List<T>> s_Pool = new Stack<List<T>>();

		public static void Warmup(int count, int size)
		{
			for (int i = 0; i < count; i++)
			{
				s_Pool.Push(new List<T>(size));
			}
		}
	}

	public static class ObjectPool<T> where T : class, new()
	{
		static readonly Stack<T> s_Pool = new Stack<T>();

		public static void Warmup(int count)
		{
			for (int i = 0; i < count; i++)
			{
				s_Pool.Push(new T());
			}
		}
	}

	public static class StackPool<T>
	{
		static readonly Stack<Stack<T>> s_Pool = new Stack<Stack<T>>();

		public static void Warmup(int count)
		{
			for (int i = 0; i < count; i++)
			{
				s_Pool.Push(new Stack<T>());
			}
		}
	}

	public static class ListPoolStaticData
	{
		public static bool allWarmedUp { get; private set; }

		public static void SetAllWarmedUp()
		{
			allWarmedUp = true;
		}
	}

	public static class ObjectPoolStaticData
	{
		public static bool allWarmedUp { get; private set; }

		public static void SetAllWarmedUp()
		{
			allWarmedUp = true;
		}
	}

	public static class StackPoolStaticData
	{
		public static bool allWarmedUp { get; private set; }

		public static void SetAllWarmedUp()
		{
			allWarmedUp = true;
		}
	}
}
