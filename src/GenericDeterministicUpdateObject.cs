/*
 * Base for objects on the generic deterministic update path. In Awake each instance gets an id
 * hashed from its ToString text plus a static counter that grows with every instance.
 */
using UnityEngine;

public abstract class GenericDeterministicUpdateObject : DeterministicUpdateObject<GenericDeterministicUpdateObject> 
{
	private static int m_nextUniqueId = 0;
	private string m_uniqueName;
	private DUOUniqueId m_uniqueId;

	public override GenericDeterministicUpdateObject DUOGetObject()
	{
		return this;
	}

	protected override void Awake()
	{
		this.SetName();
		this.m_uniqueName = this.ToString() + GenericDeterministicUpdateObject.m_nextUniqueId++;
		this.m_uniqueId = new DUOUniqueId(Animator.StringToHash(this.m_uniqueName));
		base.Awake();
	}

	public override DUOUniqueId DUOGetUniqueId()
	{
		return this.m_uniqueId;
	}
}
