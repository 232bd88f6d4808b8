/*
 * Holds a normal and a selected material for each of four states, exposed as serialized fields for
 * assignment in the editor.
 */
using UnityEngine;

public class PlanningMaterialDirectory : MonoBehaviour {

	public Material m_incidentalMaterial;
	public Material m_selectedIncidentalMaterial;
    public Material m_availableMaterial;
    public Material m_selectedAvailableMaterial;
	public Material m_purchasedMaterial;
	public Material m_selectedPurchasedMaterial;
    public Material m_objectiveMaterial;
    public Material m_selectedObjectiveMaterial;
}
