/*
 * Turns a component into a text identifier of the form "<guid>|<type>", using the GuidComponent on
 * the same GameObject, and turns such an identifier back into a live component. FindComponent
 * parses the format that GenerateComponentIdentifier writes, and it resolves a component only when
 * exactly one GuidComponent carries the GUID; in every other case it returns null.
 */
using System;
using System.Linq;
using ExtensionMethods;
using UnityEngine;

public static class ComponentIdentifier
{
    public static bool GenerateComponentIdentifier(Component component, out string id)
    {
        // A component gets no identifier if its hideFlags have the HideInHierarchy bit set or if
        // its GameObject has no GuidComponent.
        if ((component != null) && (((int)component.hideFlags & 1) != 1)) {
            GuidComponent component2 = component.GetComponent<GuidComponent>();
            if (component2 != null) {
                id = component2.GuidString + '|' + component.GetType().ToString();
                return true;
            }
        }
        // On failure the out value is the empty string rather than null.
        id = string.Empty;
        return false;
    }

    public static Component FindComponent(string identifier, bool onlyActive, bool suppressErrors = false)
    {
        try {
            // The split is at the first '|', so the GUID part cannot contain '|' and everything
            // after it is taken as the type name.
            int index = identifier.IndexOf('|');
            if (index >= 0) {
                string guid = identifier.Substring(0, index);
                GuidComponent[] components = GuidComponent.FindGuidComponents(guid, onlyActive).ToArray<GuidComponent>();
                if (components.Length == 1) {
                    string str2 = identifier.Substring(index + 1);
                    if (!string.IsNullOrEmpty(str2)) {
                        return components[0].GetComponent(str2);
                    }
                    if (!suppressErrors) {
                        Debug.LogErrorFormat("ComponentIdentifier.FindComponent - invalid identifier {0}, missing component type", new object[] { identifier });
                    }
                } else if (!suppressErrors) {
                    if (components.Length == 0) {
                        Debug.LogErrorFormat("ComponentIdentifier.FindComponent - no components found for identifier {0}", new object[] { identifier });
                    } else {
                        Debug.LogErrorFormat("ComponentIdentifier.FindComponent - multiple components found for identifier {0}", new object[] { identifier });
                        foreach (GuidComponent component in components) {
                            Debug.LogErrorFormat(component, "Found {0}", new object[] { component.GetComponentPath('|', false) });
                        }
                    }
                }
            } else if (!suppressErrors) {
                Debug.LogErrorFormat("ComponentIdentifier.FindComponent - invalid identifier {0}, missing '|' character", new object[] { identifier });
            }
        } catch (Exception exception) {
            // A null identifier throws inside the try and ends up here; exceptions are logged even
            // when suppressErrors is true.
            Debug.LogException(exception);
        }
        return null;
    }
}
