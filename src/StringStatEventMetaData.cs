/// <summary>
/// Event metadata that carries a single string, stored as given.
/// </summary>
public class StringStatEventMetaData : StatEventMetaData
{
	public string m_string;

	public StringStatEventMetaData(string value)
	{
		m_string = value;
	}
}
