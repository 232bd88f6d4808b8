/*
 * Recycles instances of the derived type T through StaticObjectPool: GetInstance pops or creates
 * one and marks it live, and Dispose atomically flips the flag so only the first call returns it
 * to the pool.
 */
using System.Threading;

public class PooledObject<T> : System.IDisposable where T : PooledObject<T>, new()
{
	private const int disposedFalse = 1;
	/// <summary>
	/// The field starts at 0, which equals this value, so an object made with plain new is treated
	/// as disposed and Dispose never pools it.
	/// </summary>
	private const int disposedTrue = 0;

	private int disposed;

	public static T GetInstance()
	{
		var obj = StaticObjectPool.PopOrNew<T>();

		obj.disposed = disposedFalse;

		return obj;
	}

	public PooledObject()
	{
	}

	public virtual void Dispose()
	{
		if (Interlocked.Exchange(ref disposed, disposedTrue) == disposedTrue)
			return;

		StaticObjectPool.Push((T)this);
	}

	~PooledObject()
	{
		Dispose();
	}
}
