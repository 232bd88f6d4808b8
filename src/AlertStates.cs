/// <summary>
/// Alert colours of the threat level; from orange up, tannoy announcements may play.
/// </summary>
public static class AlertStates
{
	public static AIDirector.ThreatLevel m_orange = AIDirector.ThreatLevel.Threat3;
}
