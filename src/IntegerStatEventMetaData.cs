public class IntegerStatEventMetaData : StatEventMetaData
{
	/// <summary>
	/// The single number the stats event carries.
	/// </summary>
	public int m_integer;

	public IntegerStatEventMetaData(int integer)
	{
		m_integer = integer;
	}
}
