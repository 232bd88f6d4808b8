namespace AlvoVo
{
	/// <summary>
	/// A worker that runs one ThreadJobInstance at a time for the ThreadingSystem.
	/// </summary>
	public interface IThreadWorker
	{
		void DisposeThreadWorker();
		void SetJob(ThreadJobInstance job, bool block);
		bool SetJobReadyToStart();
	}
}
