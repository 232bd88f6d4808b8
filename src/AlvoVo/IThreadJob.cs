namespace AlvoVo
{
	/// <summary>
	/// Work that a ThreadJobInstance runs on a worker thread.
	/// </summary>
	public interface IThreadJob
	{
		string jobName { get; }
		void ThreadFunc(object jobData);
	}
}
