// Stand-in for A* Pathfinding Project's integer coordinates (Int3, Int2, IntRect, ClipperLib.IntPoint).
using UnityEngine;

namespace Pathfinding
{
	// A position in millimetres (world units times Precision), as the graphs store their vertices.
	public struct Int3 : System.IEquatable<Int3>
	{
		public const int Precision = 1000;
		public const float PrecisionFactor = 0.001f;
		public int x;
		public int y;
		public int z;

		public Int3(int x, int y, int z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static explicit operator Int3(Vector3 v)
		{
			return new Int3(Mathf.RoundToInt(v.x * Precision), Mathf.RoundToInt(v.y * Precision), Mathf.RoundToInt(v.z * Precision));
		}

		public static explicit operator Vector3(Int3 v)
		{
			return new Vector3(v.x * PrecisionFactor, v.y * PrecisionFactor, v.z * PrecisionFactor);
		}

		public static Int3 operator -(Int3 a, Int3 b)
		{
			return new Int3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static bool operator ==(Int3 a, Int3 b)
		{
			return a.x == b.x && a.y == b.y && a.z == b.z;
		}

		public static bool operator !=(Int3 a, Int3 b)
		{
			return !(a == b);
		}

		public bool Equals(Int3 other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return obj is Int3 other && this == other;
		}

		public override int GetHashCode()
		{
			return x * 73856093 ^ y * 19349663 ^ z * 83492791;
		}

		public override string ToString()
		{
			return "( " + x + ", " + y + ", " + z + ")";
		}
	}

	public struct Int2
	{
		public int x;
		public int y;
	}

	public struct IntRect
	{
		public int xmin;
		public int ymin;
		public int xmax;
		public int ymax;
	}
}

namespace Pathfinding.ClipperLib
{
	public struct IntPoint
	{
		public long X;
		public long Y;
	}
}
