/*
 * Holds a character's rig and appearance references (hands, spine, head, mesh, cloth materials,
 * gender) and answers multi-floor layer queries on its behalf. Awake gathers every child renderer,
 * including inactive ones, into one array. It builds a MultiFloorNoProjector over that array and
 * starts it disabled, and only Detached and Attached switch it on and off. Three of the four
 * IMultiFloorLayer methods dereference the moving entity, so SetMovingEntity must be called before
 * they are used.
 */
using System;
using UnityEngine;

public class CharacterDetails : MonoBehaviour, IMultiFloorLayer
{
	[Serializable]
	public class MaterialSet
	{
		public Material m_clothMaterial;
	}

	public enum Gender
	{
		Male,
		Female
	}

	public RuntimeAnimatorController animationController;

	public Avatar animationAvatar;

	public GameObject RightHandPosition;

	public GameObject LeftHandPosition;

	public Transform lowerSpine;

	public Transform head;

	public GameObject characterMesh;

	public MaterialSet[] m_materialSets;

	public Gender m_CharacterGender;

	private MovingEntity m_movingEntity;

	private Renderer[] m_allRenderersIncludingInactive;

	private MultiFloorNoProjector m_multiFloorNoProjector;

	int IMultiFloorLayer.GetObjectLayer()
	{
		return base.gameObject.layer;
	}

	int IMultiFloorLayer.GetFloorLayer()
	{
		// Casts m_movingEntity, so this needs SetMovingEntity to have run first.
		return ((IMultiFloorLayer)m_movingEntity).GetFloorLayer();
	}

	int IMultiFloorLayer.GetCachedObjectLayer()
	{
		return ((IMultiFloorLayer)m_movingEntity).GetCachedObjectLayer();
	}

	int IMultiFloorLayer.GetCachedFloorLayer()
	{
		return ((IMultiFloorLayer)m_movingEntity).GetCachedFloorLayer();
	}

	private void Awake()
	{
		Helpers.GetComponentsInChildrenUsingStopLayer(ref m_allRenderersIncludingInactive, base.transform, true);
		// The projector is built over the same renderer array gathered above, so Awake must gather
		// before it creates.
		m_multiFloorNoProjector = MultiFloorNoProjector.Create(this, m_allRenderersIncludingInactive, base.transform);
		m_multiFloorNoProjector.enabled = false;
	}

	public void SetMovingEntity(MovingEntity movingEntity)
	{
		m_movingEntity = movingEntity;
	}

	public void Detached()
	{
		if (!m_multiFloorNoProjector.enabled)
		{
			m_multiFloorNoProjector.enabled = true;
		}
	}

	public void Attached()
	{
		if (m_multiFloorNoProjector.enabled)
		{
			m_multiFloorNoProjector.enabled = false;
		}
	}
}
