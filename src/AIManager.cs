/*
 * Manages AI for a level: it keeps static arrays of AI entities and reads per-level tuneables when
 * LevelData raises OnTuneablesLoaded. Those tuneables give per-class weapon info, locomotion
 * speeds, enemy model type and class 5 flags. Start subscribes to that event and OnDestroy
 * unsubscribes, while OnEnable and OnDisable register the manager with OnGUIOverlord, which drives
 * DoSomeGUI to draw off-screen indicators for AINormal entities in each local player's view. Other
 * code asks it for the nearest suitable AI by path length or straight-line distance, and for
 * hidden pistol and radio instances that are built lazily or when a level reaches
 * SpawningProxyItems. LightReporter tracks Light components and, per camera, leaves only the
 * kMaxRealtimeLights nearest visible lights on until RestoreLights undoes that.
 */
using System;
using System.Collections.Generic;
using ExtensionMethods;
using Rewired;
using UnityEngine;


/// <summary>
/// AIManager - Script the is attached to AIManagers (found in each level) to manage AI, UserManager and other things relating to levels etc.
/// </summary>
public class AIManager : MonoBehaviour, ILevelState, IOnGUIUnderling
{
    // Arrays of our entities
    [HideInInspector]
    public static AI[] all_AI = new AI[0];
    [HideInInspector]
    public static AINormal[] all_Guards = new AINormal[0];
    [HideInInspector]
    public static AINPC[] all_NPCs = new AINPC[0];
    [HideInInspector]
    public static AI[] AllDisabledAI = new AI[0];

    /// <summary>
    /// Static defaults for the class 5 flags; ParseClass5Tuneables writes both through out
    /// parameters each time tuneables load, so every instance sees the values from the most recent
    /// load.
    /// </summary>
    public static bool m_class5HealthComponentInvincible = true;
    public static bool m_class5CanBeKilledByDeathVolumes = false;

    /// <summary>
    /// Cached from UserManager.Instance in Start; DoSomeGUI draws nothing while this is null.
    /// </summary>
    private UserManager m_userManager = null;

    /// <summary>
    /// One entry per weapon name, filled by ClassInfo from tuneable keys whose names differ from
    /// the fields: AccuracyAtMaxDamageRange comes from "Accuracy", FireTime from "FiringTime", the
    /// cooldowns from Max/MinFiringTimeCooldown and the drops from AmmoDropAmount and
    /// BulletPoolDropAmount.
    /// </summary>
    public struct WeaponInfomation
    {
        public float AccuracyAtMaxDamageRange;
        public float StationaryTimeIncreaseAccuracyTimeBegin;
        public float StationaryTimeIncreaseAccuracyTimeEnd;
        public float FireTime;
        public float MaxFireCooldown;
        public float MinFireCooldown;
        public int AmmoDrop;
        public int BulletPoolDrop;
    }

    public class ClassInfo
    {
        /// <summary>
        /// Walks every value of one class's dictionary; only values that are List&lt;object&gt; are
        /// used, each element being an entry with a "name" string and a "value" dictionary of
        /// settings, and any other value is skipped. Each entry is added under its name, so
        /// Dictionary.Add throws if two entries share a name.
        /// </summary>
        public ClassInfo(Dictionary<string, object> dic)
        {
            Dictionary<string, object>.Enumerator enumerator = dic.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var list = enumerator.Current.Value as List<object>;
                if (null != list)
                {
                    for (int i = 0, iMax = list.Count; i < iMax; ++i)
                    {
                        var dic2 = list[i] as Dictionary<string, object>;
                        // Each numeric read below falls back to 0 when its key is missing or will
                        // not convert, e.g. "Accuracy" stored as the double 0.75 becomes 0.75f,
                        // while a non-numeric string becomes 0.
                        var wi = GetValueOrDefault<Dictionary<string, object>>(dic2, "value");
                        var info = new AIManager.WeaponInfomation();
                        info.AccuracyAtMaxDamageRange = GetValueOrDefault<float>(wi, "Accuracy");
                        info.StationaryTimeIncreaseAccuracyTimeBegin = GetValueOrDefault<float>(wi, "StationaryTimeIncreaseAccuracyTimeBegin");
                        info.StationaryTimeIncreaseAccuracyTimeEnd = GetValueOrDefault<float>(wi, "StationaryTimeIncreaseAccuracyTimeEnd");
                        info.FireTime = GetValueOrDefault<float>(wi, "FiringTime");
                        info.MaxFireCooldown = GetValueOrDefault<float>(wi, "MaxFiringTimeCooldown");
                        info.MinFireCooldown = GetValueOrDefault<float>(wi, "MinFiringTimeCooldown");
                        info.AmmoDrop = GetValueOrDefault<int>(wi, "AmmoDropAmount");
                        info.BulletPoolDrop = GetValueOrDefault<int>(wi, "BulletPoolDropAmount");
                        m_WeaponInfomation.Add(GetValueOrDefault<string>(dic2, "name"), info);
                    }
                }
            }
        }

        Dictionary<string, AIManager.WeaponInfomation> m_WeaponInfomation = new Dictionary<string, AIManager.WeaponInfomation>(StringComparer.Ordinal);
        public Dictionary<string, AIManager.WeaponInfomation> WeaponInfomation { get { return m_WeaponInfomation; } }

        /// <summary>
        /// Looks up the key and converts with Convert.ChangeType; a missing key or any conversion
        /// exception (null into a value type, "abc" into float, overflow) returns _default instead
        /// of throwing. Example: a long 3 read as int gives 3.
        /// </summary>
        private TValue GetValueOrDefault<TValue>(Dictionary<string, object> dic, string key, TValue _default)
        {
            TValue result;
            object value;
            if (dic.TryGetValue(key, out value))
            {
                try
                {
                    result = (TValue)Convert.ChangeType(value, typeof(TValue));
                }
                catch (Exception)
                {
                    result = _default;
                }
            }
            else
            {
                result = _default;
            }
            return result;
        }

        /// <summary>
        /// Uses default(TValue) as the fallback, which is 0 for the numeric fields and null for the
        /// name and nested dictionary.
        /// </summary>
        private TValue GetValueOrDefault<TValue>(Dictionary<string, object> dic, string key)
        {
            return GetValueOrDefault<TValue>(dic, key, default(TValue));
        }
    }

    /// <summary>
    /// Lazily filled caches keyed by indicator value, one for body sprites and one for arrows;
    /// being static they are shared by every manager and kept across level loads.
    /// </summary>
    private static Dictionary<AIBehaviour.eBehaviourIndicator, Sprite> m_offscreenIndicatorSprites =
        new Dictionary<AIBehaviour.eBehaviourIndicator, Sprite>(AIBehaviour.eBehaviourIndicatorEqualityComparer.Default);
    private static Dictionary<AIBehaviour.eBehaviourIndicator, Sprite> m_offscreenIndicatorArrowSprites =
        new Dictionary<AIBehaviour.eBehaviourIndicator, Sprite>(AIBehaviour.eBehaviourIndicatorEqualityComparer.Default);

    /// <summary>
    /// Keys are "Class1", "Class2" and so on, taken from position in the AIInfo list; the setter
    /// lets callers replace the whole map.
    /// </summary>
    private Dictionary<string, ClassInfo> m_AIClassInfo = new Dictionary<string, ClassInfo>(StringComparer.Ordinal);
    public Dictionary<string, ClassInfo> AIClassInfo { get { return m_AIClassInfo; } set { m_AIClassInfo = value; } }

    /// <summary>
    /// Emptied when a level enters LoadingData, so entries from the previous level do not carry
    /// over.
    /// </summary>
    public List<Collider> m_collidersAIShouldIgnore = new List<Collider>();
    public GameObject CoverRaycastBenderPrefab { get; private set; }

    private Texture m_offscreenIndicatorArrowTex;

    /// <summary>
    /// Builds the pistol on first use if the level-load step has not; Unity's == treats a destroyed
    /// object as null, so a destroyed instance is rebuilt. It can still return null when the
    /// resource fails to load.
    /// </summary>
    public GameObject InterrogatePistolPrefab
    {
        get
        {
            if (m_interrogatePistolPrefab == null)
            {
                SetupFakeAIItemPrefabs();
            }
            return m_interrogatePistolPrefab;
        }
    }

    public GameObject RadioPrefab
    {
        get
        {
            if (m_radioPrefab == null)
            {
                SetupFakeAIItemPrefabs();
            }
            return m_radioPrefab;
        }
    }

    private GameObject m_interrogatePistolPrefab;
    private GameObject m_radioPrefab;

    /// <summary>
    /// Only two load states matter here: LoadingData clears the ignore list, and SpawningProxyItems
    /// builds the item instances, but only in a gameplay scene.
    /// </summary>
    void ILevelState.LevelLoadStateChanged(LevelData.LevelLoadState state)
    {
        switch (state)
        {
            case LevelData.LevelLoadState.LoadingData:
                m_collidersAIShouldIgnore.Clear(); // Clear out the list of colliders unreity raycasts would hit everytime we load a new level        
                break;
            case LevelData.LevelLoadState.SpawningProxyItems:
                if (Helpers.IsInGameplayScene())
                {
                    SetupFakeAIItemPrefabs();
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Each instance is created only while its field is null, so repeated calls from the getters
    /// and the load-state hook never make duplicates. The stored object is a scene instance, not
    /// the loaded asset, and is deactivated so it stays inert. The pistol copy is renamed and its
    /// Rigidbody set kinematic with collisions and gravity off, so it neither falls nor collides if
    /// later activated; the radio copy is only deactivated.
    /// </summary>
    private void SetupFakeAIItemPrefabs()
    {
        if (m_interrogatePistolPrefab == null)
        {
            var loadedAsset = Resources.Load<GameObject>("Prefabs/Items/LoudPistol");
            if (loadedAsset != null)
            {
                m_interrogatePistolPrefab = GameObject.Instantiate(loadedAsset);
                if (m_interrogatePistolPrefab != null)
                {
                    m_interrogatePistolPrefab.name = "AIInterrogatePistolPrefab";

                    var rb = m_interrogatePistolPrefab.GetComponent<Rigidbody>();
                    if (rb != null)
                    {
                        rb.isKinematic = true;
                        rb.detectCollisions = false;
                        rb.useGravity = false;
                    }

                    m_interrogatePistolPrefab.SetActive(false);
                }
            }
        }

        if (m_radioPrefab == null)
        {
            var loadedAsset = Resources.Load<GameObject>("Prefabs/Items/Radio");
            if (loadedAsset != null)
            {
                m_radioPrefab = GameObject.Instantiate(loadedAsset);
                if (m_radioPrefab != null)
                {
                    m_radioPrefab.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Police is set first, so a null levelData or a missing "LevelModelType/ModelType" key leaves
    /// Police in place. The parse writes straight into the static field, so after a failed parse it
    /// is reset to Police and a warning is logged.
    /// </summary>
    private static void ParseEnemyModelTypes(LevelData levelData)
    {
        EnemySpawn.EnemyModelTypes = EnemySpawn.ModelType.Police; // fallback terrorist/police/mix
        if (levelData != null)
        {
            string str = string.Empty;
            if (levelData.TryGetValue("LevelModelType/ModelType", out str))
            {
                if (!EnumExtensions.TryParse(EnemySpawn.EnemyModelTypes, str, out EnemySpawn.EnemyModelTypes))
                {
                    EnemySpawn.EnemyModelTypes = EnemySpawn.ModelType.Police; // fallback terrorist/police/mix
                    Debug.LogWarningFormat("AIManager.ParseEnemyModelTypes - failed to parse \"LevelModelType/ModelType\" ('{0}') for a EnemySpawn.ModelType. Defaulting to {1}", str, EnemySpawn.EnemyModelTypes);
                }
            }
        }
    }

    /// <summary>
    /// Path-length search and processing happen in Helpers.ProcessClosestObjectsByPathLength; this
    /// method supplies the candidate filter. An AI passes only if it is non-null, is not the
    /// querying object, is active in the hierarchy, is conscious and not stunned, meets the
    /// optional requirement and, last, is accepted by the optional acceptFn.
    /// </summary>
    internal void ProcessClosestAIsByPathLength(
        GameObject gameObject,
        bool invalidPathsOK,
        AIRequirement requirement,
        Helpers.ByPathLengthProcessObjects<AI> processFn,
        Predicate<AI> acceptFn = null)
    {
        Helpers.ProcessClosestObjectsByPathLength(
            gameObject.transform.position,
            AIManager.all_AI,
            Helpers.GetPosition,
            invalidPathsOK,
            (AI ai)
            =>
            {
                bool bAccept = false;        // default

                if (ai != null &&
                    ai.gameObject != gameObject &&
                    ai.gameObject.activeInHierarchy &&
                    ai.IsConsciousNotStunned())
                {
                    // match any requirements
                    if (requirement == null || requirement.MeetsRequirement(ai))
                    {
                        // calling code gets last say on yay/nay match
                        if (acceptFn == null || acceptFn(ai))
                        {
                            bAccept = true;
                        }
                    }
                }
                return bAccept;
            },
            processFn);
    }

    /// <summary>
    /// Unlike the plural version, this filter has no null, self, active or consciousness checks;
    /// only requirement and acceptFn can reject an AI, and with both null every entry of all_AI is
    /// a candidate.
    /// </summary>
    internal void ProcessClosestAIByPathLength(
        GameObject gameObject,
        AIRequirement requirement,
        Helpers.ByPathLengthProcessObject<AI> processFn,
        Predicate<AI> acceptFn = null)
    {
        Helpers.ProcessClosestObjectByPathLength(
            gameObject.transform.position,
            AIManager.all_AI,
            Helpers.GetPosition,
            (AI ai)
            =>
            {
                bool bAccept = false;        // default

                // match any requirements
                if (requirement == null || requirement.MeetsRequirement(ai))
                {
                    // calling code gets last say on yay/nay match
                    if (acceptFn == null || acceptFn(ai))
                    {
                        bAccept = true;
                    }
                }
                return bAccept;
            },
            processFn);
    }

    /// <summary>
    /// Straight-line version of the search; it uses the same filter as
    /// ProcessClosestAIsByPathLength but takes no acceptFn, and the list comes back from
    /// Helpers.GetClosestObjectsAsTheCrowFlies.
    /// </summary>
    internal List<AI> GetClosestAIsAsTheCrowFlies(GameObject gameObject, AIRequirement requirement = null)
    {
        return Helpers.GetClosestObjectsAsTheCrowFlies(
            gameObject.transform.position,
            AIManager.all_AI,
            (ai) =>
            {
                bool bAccept = false;        // default

                if (ai != null &&
                    ai.gameObject != gameObject &&
                    ai.gameObject.activeInHierarchy &&
                    ai.IsConsciousNotStunned())
                {
                    // match any requirements
                    if (requirement == null || requirement.MeetsRequirement(ai))
                    {
                        bAccept = true;
                    }
                }
                return bAccept;
            });
    }

    /// <summary>
    /// Returns the first entry of GetClosestAIsAsTheCrowFlies, or null when no AI passes the
    /// filter.
    /// </summary>
    internal AI GetClosestAIAsTheCrowFlies(GameObject gameObject, AIRequirement requirement = null)
    {
        AI aiClosest = null;
        var allClosestAIs = GetClosestAIsAsTheCrowFlies(gameObject, requirement);
        if (allClosestAIs.Count > 0)
        {
            aiClosest = allClosestAIs[0];
        }
        return aiClosest;
    }

    /// <summary>
    /// The white arrow texture loaded here is the fallback arrow in DoSomeGUI for indicators whose
    /// own arrow sprite is null; if the sprite is missing the fallback stays null.
    /// </summary>
    void Start()
    {
        m_userManager = UserManager.Instance;

        var sprite = Resources.Load<Sprite>("OffscreenIndicator/Arrow_White");
        if (sprite != null)
        {
            m_offscreenIndicatorArrowTex = sprite.texture;
        }

        // The handler is attached in Start and removed in OnDestroy.
        LevelData.OnTuneablesLoaded += OnTuneablesLoaded;
    }

    /// <summary>
    /// Runs the four parsers in this order on every tuneables load. ParseClass5Tuneables is the
    /// only one without a null check, so it relies on a non-null levelData.
    /// </summary>
    private void OnTuneablesLoaded(LevelData levelData)
    {
        ParseClassInfo(levelData);
        ParseSpeedInfo(levelData);
        ParseEnemyModelTypes(levelData);
        ParseClass5Tuneables(levelData);
    }

    void OnDestroy()
    {
        LevelData.OnTuneablesLoaded -= OnTuneablesLoaded;
    }

    /// <summary>
    /// The `as` cast leaves the property null when the resource is missing or is not a GameObject.
    /// </summary>
    public void Awake()
    {
        CoverRaycastBenderPrefab = Resources.Load("Prefabs/AI/CoverRaycastBenders") as GameObject;
    }

    /// <summary>
    /// Registration follows the enabled state, so the GUI callback is only wired up while this
    /// component is enabled.
    /// </summary>
    void OnEnable()
    {
        OnGUIOverlord.RegisterOnGUIUnderling(this);
    }

    void OnDisable()
    {
        OnGUIOverlord.UnRegisterOnGUIUnderling(this);
    }

    /// <summary>
    /// Holds speed percentages per class (indices 0 to 4), per variant (0 to 1) and per
    /// MovementSpeed value, plus the absolute maximum that the percentages scale. A value of -1
    /// marks a missing tuneable.
    /// </summary>
    public class AIClassSpeeds
    {
        private const int numClassTypes = 5;
        private const int numClassVariants = 2;
        private const float stationary = 0.0f;
        private float maxSpeed = 0.0f;
        /// <summary>
        /// The third dimension has one slot per MovementSpeed member: 12 today, so 5×2×12 = 120
        /// floats.
        /// </summary>
        private float[,,] speeds = new float[numClassTypes, numClassVariants, System.Enum.GetValues(typeof(MovementSpeed)).Length];

        /// <summary>
        /// Builds one key per class, variant and non-stationary speed, e.g. i=0, j=1,
        /// k=RunningSpeed gives "AISpeeds/Class1Variant2RunningSpeed". Stationary is stored as 0
        /// and never looked up. Each missing key stores -1 and logs an error.
        /// </summary>
        internal void ParseSpeedInfo(LevelData levelData)
        {
            // A missing maximum is stored as -1, which makes GetMovementSpeed fail for every
            // non-stationary speed.
            if (!levelData.TryGetValue("AISpeeds/LocomotionMaxSpeed", out maxSpeed))
            {
                maxSpeed = -1.0f;
                Debug.LogError("AIClassSpeeds.ParseSpeedInfo -  Missing AISpeeds/LocomotionMaxSpeed");
            }

            var mspeedNames = System.Enum.GetNames(typeof(MovementSpeed));
            for (int i = 0; i < numClassTypes; ++i)
            {
                for (int j = 0; j < numClassVariants; ++j)
                {
                    for (int k = 0; k < mspeedNames.Length; ++k)
                    {
                        if (k == (int)MovementSpeed.Stationary)
                        {
                            speeds[i, j, k] = stationary;
                        }
                        else
                        {
                            var speedExpr = string.Format("AISpeeds/Class{0}Variant{1}{2}", i + 1, j + 1, mspeedNames[k]);
                            if (!levelData.TryGetValue(speedExpr, out speeds[i, j, k]))
                            {
                                speeds[i, j, k] = -1.0f;
                                Debug.LogErrorFormat("AIClassSpeeds.ParseSpeedInfo -  Missing {0}", speedExpr);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stationary always succeeds with 0. Any other speed needs maxSpeed &gt;= 0, class and
        /// variant indices in range and a stored percentage above 0; otherwise it returns false and
        /// leaves speed untouched. Example: maxSpeed 6 and percentage 50 give (6/100)×50 = 3.
        /// Before any parse, maxSpeed and all percentages are 0, so moving speeds fail. The catch
        /// turns an out-of-range movementSpeed index into false.
        /// </summary>
        internal bool GetMovementSpeed(ClassType.type classType, int classVariant, MovementSpeed movementSpeed, ref float speed)
        {
            bool ok = false;
            if (movementSpeed == MovementSpeed.Stationary)
            {
                speed = stationary;
                ok = true;
            }
            else if (maxSpeed >= 0.0f)
            {
                try
                {
                    var classIndex = (int)classType;
                    // Variant 1 maps to index 0 and variant 2 to index 1; variant 0 or 3 fails the
                    // range check below.
                    var classVariantIndex = classVariant - 1;       // 1-based in AI, but 0-based in data
                    if (classIndex >= 0 && classIndex < numClassTypes &&
                        classVariantIndex >= 0 && classVariantIndex < numClassVariants)
                    {
                        var percentage = speeds[classIndex, classVariantIndex, (int)movementSpeed];
                        if (percentage > 0.0f)
                        {
                            speed = (maxSpeed / 100.0f) * percentage;
                            ok = true;
                        }
                    }
                }
                catch (System.Exception)
                {
                    ok = false;
                }
            }
            return ok;
        }
    }
    private AIClassSpeeds m_AIClassSpeeds = new AIClassSpeeds();

    /// <summary>
    /// Member names are used verbatim as tuneable key suffixes and member order sets the third
    /// speed index, so renaming or reordering changes which key feeds which slot.
    /// </summary>
    public enum MovementSpeed
    {
        Stationary,
        WalkingSpeed,
        RunningSpeed,
        InvestigatingSpeed,
        StrafingSpeed,
        GroupSearchSpeed,
        FastInvestigatingSpeed,
        FastWalkingSpeed,
        GuardPointSpeed,
        CoverSpeed,
        CombatSpeed,
        DesperateSpeed,
    }

    private void ParseSpeedInfo(LevelData levelData)
    {
        if (levelData != null)
        {
            m_AIClassSpeeds.ParseSpeedInfo(levelData);
        }
    }

    /// <summary>
    /// Whenever the class speed table cannot give a value, the AI's own EntityMaxSpeed is returned
    /// instead; the ai argument is used only for that fallback.
    /// </summary>
    public float GetMovementSpeed(AI ai, MovementSpeed speedType, ClassType.type classType, int variantNumber)
    {
        if (m_AIClassSpeeds != null)
        {
            float speed = 0.0f;
            if (m_AIClassSpeeds.GetMovementSpeed(classType, variantNumber, speedType, ref speed))
            {
                return speed;
            }
        }
        return ai.EntityMaxSpeed;
    }

    /// <summary>
    /// Replaces the class map only when an "AIInfo" list is present; each element builds one
    /// ClassInfo keyed by its 1-based position, e.g. a 3-element list gives Class1, Class2 and
    /// Class3.
    /// </summary>
    private void ParseClassInfo(LevelData levelData)
    {
        if (levelData != null)
        {
            List<object> list = null;
            levelData.TryGetValue<List<object>>("AIInfo", out list);
            if (null != list)
            {
                m_AIClassInfo.Clear();
                for (int i = 0; i < list.Count; i++)
                {
                    var dic = list[i] as Dictionary<string, object>;
                    m_AIClassInfo.Add(String.Format("Class{0}", i + 1), new ClassInfo(dic));
                }
            }
        }
    }

    /// <summary>
    /// Writes the static class 5 flags directly through the out parameters and logs one error for
    /// each missing key.
    /// </summary>
    private void ParseClass5Tuneables(LevelData levelData)
    {
        if (!levelData.TryGetValue("Class5Tuneables/HealthComponentInvincible", out m_class5HealthComponentInvincible))
        {
            Debug.LogError("AIManager - Missing Class5Tuneables/HealthComponentInvincible");
        }
        if (!levelData.TryGetValue("Class5Tuneables/CanBeKilledByDeathVolumes", out m_class5CanBeKilledByDeathVolumes))
        {
            Debug.LogError("AIManager - Missing Class5Tuneables/CanBeKilledByDeathVolumes");
        }
    }

    /// <summary>
    /// On a cache miss, maps the indicator through BehaviourIndicatorCache, reads the arrow sprite
    /// from its BehaviourIndicatorAttribute and caches the result even when it is null, so the
    /// attribute is read once per value. Any exception from the lookup propagates to the caller.
    /// </summary>
    public static Sprite OffScreenIndicatorArrowSprite(AIBehaviour.eBehaviourIndicator eBehaviourIndicator)
    {
        Sprite result = null;
        if (!m_offscreenIndicatorArrowSprites.TryGetValue(eBehaviourIndicator, out result))
        {
            System.Enum enumValue = AIBehaviour.BehaviourIndicatorCache.Get((byte)eBehaviourIndicator);
            result = EnumHelpers.GetAttribute<AIBehaviour.BehaviourIndicatorAttribute>(ref enumValue).OffscreenIndicatorArrowSprite;
            m_offscreenIndicatorArrowSprites.Add(eBehaviourIndicator, result);
        }
        return result;
    }

    /// <summary>
    /// Same lazy cache as the arrow lookup, but for the main indicator sprite.
    /// </summary>
    public static Sprite OffScreenIndicatorSprite(AIBehaviour.eBehaviourIndicator eBehaviourIndicator)
    {
        Sprite result = null;
        if (!m_offscreenIndicatorSprites.TryGetValue(eBehaviourIndicator, out result))
        {
            System.Enum enumValue = AIBehaviour.BehaviourIndicatorCache.Get((byte)eBehaviourIndicator);
            result = EnumHelpers
                .GetAttribute<AIBehaviour.BehaviourIndicatorAttribute>(ref enumValue).OffscreenIndicatorSprite;
            m_offscreenIndicatorSprites.Add(eBehaviourIndicator, result);
        }
        return result;
    }

    /// <summary>
    /// For each local player with a camera, draws an indicator for every AINormal on the player's
    /// layer that is alive and not carrying collectables with indicators. Stunned AI use the
    /// Neuralised or Stunned sprites; all others use their current behaviourIndicator, with lookup
    /// exceptions logged so one bad value does not stop the loop.
    /// </summary>
    public void DoSomeGUI()
    {
        if (m_userManager != null)
        {
            using (var iter = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Local))
            {
                while (iter.MoveNext())
                {
                    var playerHasBeenShot = iter.Current;
                    if (playerHasBeenShot.PlayerControl.SpectactorModeEnabled)
                    {
                        // While spectating, the spectated player's camera and layer are used; if
                        // there is no spectated player, this player is skipped.
                        playerHasBeenShot = playerHasBeenShot.PlayerControl.SpectatingPlayer;
                    }
                    if (playerHasBeenShot != null)
                    {
                        var cam = playerHasBeenShot.Camera;
                        if (cam)
                        {
                            var playerLayer = playerHasBeenShot.PlayerGO.layer;
                            for (int i = 0, imax = all_AI.Length; i < imax; ++i)
                            {
                                var ai = all_AI[i];
                                if (ai.gameObject.layer == playerLayer &&
                                    ai is AINormal &&
                                    !ai.inventory.CarryingCollectablesWithIndicators)      // never give away our positions for must-get collectables
                                {
                                    var health = ai.GetHealthComponent();
                                    if (health != null && !health.Dead())
                                    {
                                        Sprite spOffScreenIndicator = null;
                                        Sprite spOffScreenIndicatorArrow = null;
                                        if (health.Stunned())
                                        {
                                            if (ai.Neuralised)
                                            {
                                                spOffScreenIndicator = AIManager.OffScreenIndicatorSprite(AIBehaviour.eBehaviourIndicator.Neuralised);
                                                spOffScreenIndicatorArrow = AIManager.OffScreenIndicatorArrowSprite(AIBehaviour.eBehaviourIndicator.Neuralised);
                                            }
                                            else
                                            {
                                                spOffScreenIndicator = AIManager.OffScreenIndicatorSprite(AIBehaviour.eBehaviourIndicator.Stunned);
                                                spOffScreenIndicatorArrow = AIManager.OffScreenIndicatorArrowSprite(AIBehaviour.eBehaviourIndicator.Stunned);
                                            }
                                        }
                                        else
                                        {
                                            var indicatorType = ai.behaviourIndicator;
                                            try
                                            {
                                                spOffScreenIndicator = AIManager.OffScreenIndicatorSprite(indicatorType);
                                                spOffScreenIndicatorArrow = AIManager.OffScreenIndicatorArrowSprite(indicatorType);
                                            }
                                            catch (System.Exception ex)
                                            {
                                                Debug.LogException(ex);
                                            }
                                        }
                                        // Nothing is drawn without a main sprite texture; a
                                        // missing arrow sprite falls back to the white arrow
                                        // loaded in Start.
                                        if (spOffScreenIndicator != null)
                                        {
                                            var tex = spOffScreenIndicator.texture;
                                            if (tex != null)
                                            {
                                                OffScreenIndicator.DrawOffScreenIndicator(
                                                    cam,
                                                    ai.transform.position,
                                                    Vector3.zero,
                                                    tex,
                                                    Color.white,
                                                    spOffScreenIndicatorArrow == null ? m_offscreenIndicatorArrowTex : spOffScreenIndicatorArrow.texture);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}

/// <summary>
/// Each enabled instance registers itself in static tables; EnableLights adjusts the lights for one
/// camera, and RestoreLights puts back the enabled states captured beforehand.
/// </summary>
public class LightReporter : MonoBehaviour
{
    /// <summary>
    /// Upper limit on lights that EnableLights leaves switched on for one camera.
    /// </summary>
    public const int kMaxRealtimeLights = 4;

    /// <summary>
    /// Reporters with this set are skipped by both EnableLights and RestoreLights, so their lights
    /// are never touched.
    /// </summary>
    public bool m_affectAllFloors = false;

    private Light m_light = null;
    /// <summary>
    /// The first SetLightActive after a restore records the light's own enabled state; later calls
    /// keep that record, so a light the override switched off is not then recorded as normally off.
    /// </summary>
    private bool m_overridingEnabled = false;
    private bool m_normallyEnabled = false;

    /// <summary>
    /// The scratch arrays are resized with m_all in OnEnable and OnDisable, so EnableLights can
    /// fill and sort them without allocating, and numEnabled can never exceed their length.
    /// </summary>
    static private LightReporter[] m_all = new LightReporter[0];
    static private LightReporter[] m_scratchPad = new LightReporter[0];
    static private float[] m_floatScratchPad = new float[0];
    static private Dictionary<Light, LightReporter> m_lightToLightReporter = new Dictionary<Light, LightReporter>();

    /// <summary>
    /// Returns null for a light that has no enabled reporter.
    /// </summary>
    static public LightReporter Get(Light l)
    {
        LightReporter tmp = null;
        return m_lightToLightReporter.TryGetValue(l, out tmp) ? tmp : null;
    }

    /// <summary>
    /// Lights on layers the camera culls are switched off; the rest are gathered, and if more than
    /// kMaxRealtimeLights remain they are sorted by squared distance from the camera target, or
    /// from the camera when there is none. Example: six visible lights at 25, 4, 100, 9, 1 and 49
    /// sort to 1, 4, 9, 25, 49, 100, so the first four stay on and the last two go off.
    /// </summary>
    static public void EnableLights(Camera camera, CameraBase cameraBase)
    {
        int numEnabled = 0;
        foreach (var lightReporter in m_all)
        {
            if (!lightReporter.m_affectAllFloors)
            {
                // Tests the layer's bit in the culling mask, e.g. layer 8 checks bit value 256.
                if ((camera.cullingMask & (1 << lightReporter.gameObject.layer)) != 0)
                {
                    m_scratchPad[numEnabled++] = lightReporter;
                }
                else
                {
                    lightReporter.SetLightActive(false);
                }
            }
        }
        if (numEnabled > kMaxRealtimeLights)
        {
            var eyePosition = camera.transform.position;
            if (cameraBase != null)
            {
                var target = cameraBase.GetTarget();
                if (target != null)
                {
                    eyePosition = target.transform.position;
                }
            }
            for (int i = 0; i < numEnabled; ++i)
            {
                m_floatScratchPad[i] = (m_scratchPad[i].transform.position - eyePosition).sqrMagnitude;
            }
            // Sorts the first numEnabled distances and moves the reporters with them, so index
            // order becomes nearest first.
            Array.Sort(m_floatScratchPad, m_scratchPad, 0, numEnabled);
        }
        for (int i = 0; i < numEnabled; ++i)
        {
            // Passing true only switches a light on if it was on before the override began.
            m_scratchPad[i].SetLightActive(i < kMaxRealtimeLights);
        }
    }

    // This function must match EnableLights, above
    static public void RestoreLights()
    {
        foreach (var lightReporter in m_all)
        {
            if (!lightReporter.m_affectAllFloors)
            {
                lightReporter.RestoreLight();
            }
        }
    }

    /// <summary>
    /// A reporter with no Light on its object logs an error and removes itself.
    /// </summary>
    private void Awake()
    {
        m_light = gameObject.GetComponent<Light>();
        if (m_light == null)
        {
            Debug.LogError("No light found [click me]", base.gameObject);
            Destroy(this);
            return;
        }
    }

    /// <summary>
    /// Adds this reporter to m_all and grows the scratch arrays to match. If another reporter
    /// already maps the same light, a warning is logged and the first mapping is kept.
    /// </summary>
    private void OnEnable()
    {
        Helpers.AddToArray(ref m_all, this);
        Array.Resize(ref m_scratchPad, m_all.Length);
        Array.Resize(ref m_floatScratchPad, m_all.Length);
        if (m_light != null)
        {
            if (m_lightToLightReporter.ContainsKey(m_light))
            {
                Debug.LogWarning("Multiple light reporters for a single light. Please fix. [click me]", this);
            }
            else
            {
                m_lightToLightReporter.Add(m_light, this);
            }
        }
    }

    /// <summary>
    /// Removes this reporter from m_all, shrinks the scratch arrays to match and drops the light's
    /// entry from the map.
    /// </summary>
    private void OnDisable()
    {
        Helpers.RemoveFromArrayQuick(ref m_all, this);
        Array.Resize(ref m_scratchPad, m_all.Length);
        Array.Resize(ref m_floatScratchPad, m_all.Length);
        if (m_light != null)
        {
            m_lightToLightReporter.Remove(m_light);
        }
    }

    /// <summary>
    /// Can force a light off, but can only switch it back on if it was on before the override
    /// started.
    /// </summary>
    private void SetLightActive(bool active)
    {
        if (!m_overridingEnabled)
        {
            m_normallyEnabled = m_light.enabled;
        }
        m_overridingEnabled = true;
        if (active && m_normallyEnabled)
        {
            m_light.enabled = true;
        }
        else if (!active)
        {
            m_light.enabled = false;
        }
    }

    /// <summary>
    /// Writes back the recorded state and clears the flag, so the next EnableLights records the
    /// state afresh.
    /// </summary>
    private void RestoreLight()
    {
        if (m_overridingEnabled)
        {
            m_overridingEnabled = false;
            m_light.enabled = m_normallyEnabled;
        }
    }
}
