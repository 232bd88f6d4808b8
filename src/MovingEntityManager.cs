/*
 * Drives deterministic updates for moving entities only while time advances and gameplay is in the
 * execution phase. It also owns a random source that seeds a separate random generator for each
 * entity as it is added.
 */
using UnityEngine;

[RequireComponent(typeof(GuidComponent))]
public class MovingEntityManager : DeterministicUpdateObjectManager<MovingEntity>, IRandContainer
{
	private Rand m_random;

	void IRandContainer.InitialiseRand()
	{
		if (m_random == null)
		{
			m_random = new Rand();
			m_random.Init(this);
		}
	}

	void IRandContainer.DestroyRand()
	{
		if (m_random != null)
		{
			m_random.Dispose();
			m_random = null;
		}
	}

	protected virtual void Awake()
	{
		((IRandContainer)this).InitialiseRand();
	}

	protected virtual void OnDestroy()
	{
		((IRandContainer)this).DestroyRand();
	}

	public override void Add(DeterministicUpdateObject<MovingEntity> o)
	{
		base.Add(o);

		if (m_random == null)
		{
			Debug.LogError("Bug to Dana please: Spawning before initialising rand");
			((IRandContainer)this).InitialiseRand();
		}

		// Each entity gets its own generator seeded from the shared one, so the seeds depend on
		// the order in which entities are added.
		BasicRand baseRand = new BasicRand();
		baseRand.Init(m_random.Range(0, int.MaxValue));
		o.DUOGetObject().SetBaseRand(baseRand);
	}

	public override void DUOUpdate()
	{
		if (Time.deltaTime == 0.0f)
		{
			return;
		}
		if (GameLogic.GameplayPhase != GameLogic.Phase.Execution)
		{
			return;
		}
		base.DUOUpdate();
	}
}
