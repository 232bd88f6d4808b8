/*
 * Creates a UI prefab in two stages. First it instantiates a copy and lets every
 * UI_IPrefabInterfaceConfigured found under m_parentScreen configure its UI_IPrefabInterface. Then
 * it clones that configured copy under the parent screen and gives the same configurators the
 * clone's interface. Both objects live until this component is destroyed.
 */
using UnityEngine;
using ExtensionMethods;

public class UI_PrefabInstantiator : MonoBehaviour
{
    public GameObject m_prefab;

    public GameObject m_parentScreen;

    private GameObject m_instantiatedPrefab;
    private GameObject m_instance;

	private void Awake ()
    {
        m_instantiatedPrefab = Instantiate(m_prefab);

        // The configured copy is a template: changes made through ConfigureInterface carry into
        // the clone created below, since Instantiate copies the object.
        var interf = m_instantiatedPrefab.GetInterfaceInChildren<UI_IPrefabInterface>(true);
        if (interf != null)
        {
            var configs = m_parentScreen.GetInterfacesInChildren<UI_IPrefabInterfaceConfigured>(false);
            foreach (var config in configs)
            {
                config.ConfigureInterface(interf);
            }
        }

        m_instance = Instantiate(m_instantiatedPrefab);
        // Passing false keeps the clone's local position, rotation and scale relative to the new
        // parent rather than its world placement.
        m_instance.transform.SetParent(m_parentScreen.transform, false);

        interf = m_instance.GetInterfaceInChildren<UI_IPrefabInterface>(true);
        if (interf != null)
        {
            var configs = m_parentScreen.GetInterfacesInChildren<UI_IPrefabInterfaceConfigured>(false);
            foreach (var config in configs)
            {
                config.ConfigureFromInstantiatedInterface(interf);
            }
        }
    }

    private void OnDestroy()
    {
        if (m_instance)
        {
            Destroy(m_instance);
        }
        if (m_instantiatedPrefab)
        {
            Destroy(m_instantiatedPrefab);
        }
    }
}
