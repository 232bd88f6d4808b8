/// <summary>
/// Converts an object's level data to a JSON string and restores it from one.
/// </summary>
public interface ILevelDataSerializable {
    string SerializeToJson();
    void SerializeFromJson(string json);
}
