/// <summary>
/// Marks the component of a template prefab that exposes its parts to UI_IPrefabInterfaceConfigured.
/// </summary>
public interface UI_IPrefabInterface
{
}
