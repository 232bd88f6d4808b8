using UnityEngine;

/// <summary>
/// Handles to the components that live for the whole run on the persistent object Bootstrap
/// creates (kept across scene loads). Each handle is filled as its component is added.
/// </summary>
public static class PersistentScripts
{
	/// <summary>
	/// One persistent component; the same shape as GameLogic.GameLogicComponent, and usable
	/// directly where its component is expected.
	/// </summary>
	public class PersistentComponent<T> where T : Component
	{
		T m_value;

		public PersistentComponent()
		{
		}

		public void Awake(Component parent)
		{
			m_value = parent.GetComponent<T>();
		}

		public void OnDestroy()
		{
			m_value = null;
		}

		public T value(bool silentFail = false)
		{
			// No error while quitting: the persistent object may already be gone.
			if (m_value == null && !silentFail && !IsApplicationQuitting)
			{
				Debug.LogErrorFormat("PersistentScripts.{0} - value is null", typeof(T).Name);
			}
			return m_value;
		}

		public static implicit operator T(PersistentComponent<T> pc)
		{
			return pc.value(false);
		}
	}

	private static PersistentComponent<LooseAssets> LooseAssets = new PersistentComponent<LooseAssets>();
	public static PersistentComponent<PrimitiveDrawer> PrimitiveDrawer = new PersistentComponent<PrimitiveDrawer>();
	public static PersistentComponent<UI_ButtonIcons> UIButtonIcons = new PersistentComponent<UI_ButtonIcons>();
	public static PersistentComponent<AIManager> AIManager = new PersistentComponent<AIManager>();
	public static PersistentComponent<AudioManager> AudioManager = new PersistentComponent<AudioManager>();
	public static PersistentComponent<SimpleMusicManager> SimpleMusicManager = new PersistentComponent<SimpleMusicManager>();
	public static PersistentComponent<ProfilePersistence> ProfilePersistence = new PersistentComponent<ProfilePersistence>();
	public static PersistentComponent<LevelData> LevelData = new PersistentComponent<LevelData>();
	public static PersistentComponent<PlanDetails> PlanDetails = new PersistentComponent<PlanDetails>();
	public static PersistentComponent<PlayerScoreTracking> PlayerScoreTracking = new PersistentComponent<PlayerScoreTracking>();
	public static PersistentComponent<GameAnalyticsStatsEventListener> GameAnalyticsStatsEventListener = new PersistentComponent<GameAnalyticsStatsEventListener>();
	public static PersistentComponent<FadeinOut> FadeinOut = new PersistentComponent<FadeinOut>();

	/// <summary>
	/// The parent given to objects that must not be parented (a named null).
	/// </summary>
	public static readonly Transform nullTransform = null;

	/// <summary>
	/// Set by Bootstrap when the application starts to quit.
	/// </summary>
	public static bool IsApplicationQuitting { get; set; }

	/// <summary>
	/// Adds the persistent components to the object in an order their Awake and Start need (the
	/// update-object managers must already exist), filling each handle as it goes.
	/// </summary>
	public static void Create(GameObject root)
	{
		Add(root, LooseAssets);
		Add(root, PrimitiveDrawer);
		Add(root, UIButtonIcons);
		Add(root, AIManager);
		Add(root, AudioManager);
		Add(root, SimpleMusicManager);
		Add(root, ProfilePersistence);
		Add(root, LevelData);
		root.AddComponent<PhotonView>();
		root.AddComponent<NetShowInfoOfPlayer>();
		root.AddComponent<NetView>().netViewID = NetConfig.GetReservedNetID(NetConfig.ReservedNetID.PersistentScripts);
		Add(root, PlanDetails);
		Add(root, PlayerScoreTracking);
		Add(root, GameAnalyticsStatsEventListener);
		Add(root, FadeinOut);
		// The loading screen the fader shows (a reference the persistent prefab holds).
		FadeinOut.value(false).m_UIPrefab = Resources.Load<GameObject>("Prefabs/UI/LoadingScreen");
	}

	private static void Add<T>(GameObject root, PersistentComponent<T> handle) where T : Component
	{
		if (root.GetComponent<T>() == null)
		{
			root.AddComponent<T>();
		}
		handle.Awake(root.transform);
	}

	public static LooseAssets GetLooseAssets()
	{
		return LooseAssets.value(false);
	}

	public static void PlanReset()
	{
		PlanDetails planDetails = PlanDetails.value(true);
		if (planDetails != null)
		{
			planDetails.ResetPlan();
		}
	}
}
