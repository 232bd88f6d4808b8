/// <summary>
/// Sets up a template instantiated by UI_PrefabInstantiator: first the template, then its clone.
/// </summary>
public interface UI_IPrefabInterfaceConfigured
{
	void ConfigureInterface(UI_IPrefabInterface prefabInterface);

	void ConfigureFromInstantiatedInterface(UI_IPrefabInterface prefabInterface);
}
