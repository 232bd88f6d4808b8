/// <summary>
/// Tag type: keeps the early ordered update objects and their manager apart from the late ones.
/// </summary>
public class EarlyOrderedUpdateObjectManagerT
{
}
