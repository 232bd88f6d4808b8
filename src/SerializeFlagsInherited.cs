/// <summary>
/// Serialisation flags of Item subclasses, above the bits Item itself uses.
/// </summary>
public enum SerializeFlagsInherited : byte
{
	kGun = 1 << 4
}
