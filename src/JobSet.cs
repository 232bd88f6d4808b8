/// <summary>
/// One player's optional jobs for the current mission.
/// </summary>
public class JobSet
{
	public Undertaking[] m_jobs;

	public JobSet(Undertaking[] jobs)
	{
		m_jobs = jobs;
	}
}
