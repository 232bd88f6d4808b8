/// <summary>
/// Base of the extra data that goes with a stats event; each event's listeners know which
/// subclass to expect.
/// </summary>
public class StatEventMetaData
{
}
