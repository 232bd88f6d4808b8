/// <summary>
/// Tag type: keeps the late ordered update objects and their manager apart from the early ones.
/// </summary>
public class LateOrderedUpdateObjectManagerT
{
}
