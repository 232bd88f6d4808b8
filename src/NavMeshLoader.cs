/*
 * Loads a level's pathfinding graph from a baked file, or bakes and saves one when none exists,
 * then prepares the data that the AI code reads. LoadOrCreate is a coroutine that drives the whole
 * sequence. It instantiates the NavMesh prefab, tries Load, and if that fails it disables the
 * dynamic cuts, touches meshes, snaps the recast bounds and calls Create. It then instantiates the
 * extras prefab, culls nodes that no seed can reach, builds the "AI" level edges, loads or
 * rebuilds the zones, and culls the nodes under dynamic cuts. Several values are static and shared
 * across instances: the cached prefabs, the published edge collection and RVOSimulator, m_loading,
 * and the m_onNavMeshChanged listeners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Pathfinding;
using Pathfinding.RVO;
using Pathfinding.Serialization;
using UnityEngine;

public class NavMeshLoader : ScriptableObject
{
    /// <summary>
    /// Default nearest-node constraint, used to find the graph nodes under seed positions and under
    /// the corners of each dynamic cut.
    /// </summary>
    private NNConstraint m_astarPathConstraint = NNConstraint.Default;
    private NNConstraint m_cullingNodesConstraint = new NNConstraint();

    /// <summary>
    /// LoadOrCreate resets this to an empty collection when it starts. When it finishes, it fills
    /// the collection with every LevelEdges in the scene whose description is "AI".
    /// </summary>
    public static ReadOnlyCollection<LevelEdges> AILevelEdgesCollection { get; private set; }

    /// <summary>
    /// Returns the first entry, or null when the collection is null or empty, so callers need a
    /// null check.
    /// </summary>
    public static LevelEdges AILevelEdges
    {
        get
        {
            return (AILevelEdgesCollection != null && AILevelEdgesCollection.Count > 0) ? AILevelEdgesCollection[0] : null;
        }
    }

    /// <summary>
    /// LoadOrCreate sets this to null when it starts and looks it up in the scene at its end, so it
    /// is only meaningful once loading has finished.
    /// </summary>
    public static RVOSimulator RVOSimulator { get; private set; }

    private const string kNavMeshPrefabName = "NavMesh";
    private const string kNavMeshExtrasPrefabName = "NavMeshExtras";
    /// <summary>
    /// Combined with the names above to give Resources paths such as
    /// "Prefabs/AI/PathFinding/NavMesh". kNavMeshPrefabName is also reused as the scene object name
    /// that is checked and as the Resources folder for baked graph files.
    /// </summary>
    private const string kNavMeshPrefabPath = "Prefabs/AI/PathFinding/";

    /// <summary>
    /// Must be run as a coroutine, because each yield null waits one frame. For level "Town", the
    /// graph is read from Resources path "NavMesh/Town_AI", and a bake writes it to
    /// Assets/Resources/NavMesh/Town_AI.bytes.
    /// </summary>
    public IEnumerator LoadOrCreate(string name)
    {
        // The prefabs are static, so they are loaded once and reused by every later call on any
        // instance.
        if (m_navMeshPrefab == null)
        {
            m_navMeshPrefab = Resources.Load(kNavMeshPrefabPath+kNavMeshPrefabName);
            m_navMeshExtrasPrefab = Resources.Load(kNavMeshPrefabPath + kNavMeshExtrasPrefabName);
        }

        // Cleared first so that code reading the collection during loading gets an empty list
        // instead of the previous level's edges.
        AILevelEdgesCollection = Array.AsReadOnly(new LevelEdges[0]);
        RVOSimulator = null;

        m_loading = true;

        bool baking = false;

        // If a NavMesh object is already in the scene, the whole block below is skipped. Only the
        // edge lookup, the RVOSimulator lookup and the pool warmup still run.
        if (GameObject.Find(kNavMeshPrefabName) != null)
        {
            Debug.LogError("NavMesh prefab already in scene. This should now be created from code");
        }
        else
        {
            //  Unity-side initialisation 
            DeterministicUpdateObjectData.SetNextName(kNavMeshPrefabName);
            GameObject navMeshObject = Instantiate(m_navMeshPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            DeterministicUpdateObjectData.ValidateNameUsed();

            AstarPath path = navMeshObject.GetComponent<AstarPath>();

            GameObject navMeshEdgeDataGO = new GameObject("NavMeshEdgeData");
            navMeshEdgeDataGO.transform.position = Vector3.zero;
            navMeshEdgeDataGO.transform.rotation = Quaternion.identity;

            // Gathered once, so the same array is used to switch the cuts off before baking and
            // later to cull the nodes under them.
            DynamicNavmeshCut[] dynamicNavmeshCuts = FindObjectsOfType(typeof(DynamicNavmeshCut)) as DynamicNavmeshCut[];
            int numDynamicCuts = dynamicNavmeshCuts.Length;

            string filename = AIFilename(name);

            bool navMeshSaved = false;
            // Load returns false when the asset is missing or has no bytes, and that is the only
            // case that triggers a bake.
            if (!Load(path, filename))
            {
                Debug.LogWarning("No nav mesh data found at " + filename + " therefore it will be generated now...");

                baking = true;

                yield return null;//make sure dynamic occluders are initialised

                //turn off all the cuts, and wait for them to switch off
                if (numDynamicCuts > 0)
                {
                    for (int i = 0; i < numDynamicCuts; ++i)
                    {
                        dynamicNavmeshCuts[i].m_navMeshCut.enabled = false;
                    }
                    yield return null;
                    yield return null;
                }
                // The order is: touch the meshes, wait a frame, snap the bounds, wait a frame,
                // then scan. If snapping fails, nothing is scanned or saved and navMeshSaved stays
                // false.
                PreSnapToBounds();
                yield return null;
                bool ok = SnapToBounds(path);
                yield return null;
                if (ok)
                {
                    // navMeshSaved becomes true only when the serialized graph was actually
                    // written to disk.
                    navMeshSaved = Create(path, filename);
                    yield return null;
                }
                else
                {
                    Debug.LogError("Failed to generate ai nav mesh");
                }
            }

            DeterministicUpdateObjectData.SetNextName(kNavMeshExtrasPrefabName);
            GameObject navMeshExtrasObject = Instantiate(m_navMeshExtrasPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            DeterministicUpdateObjectData.ValidateNameUsed();

            // Two frames pass so the cuts in the extras prefab are set up before any culling reads
            // the graph.
            yield return null;//make sure NavmeshCuts are initialised        
            yield return null;

            // Runs before edge generation and zone creation, so both steps see the graph with
            // unreachable nodes already marked unwalkable.
            CullUnusedNavMeshes();

            LevelEdges levelEdges = CreateLevelEdgeData("AI", navMeshEdgeDataGO.transform);

            GameObject zoneParent = new GameObject("Zones");
            zoneParent.transform.position = Vector3.zero;
            zoneParent.transform.rotation = Quaternion.identity;
            ZoneManager zoneManager = zoneParent.AddComponent<ZoneManager>();

            // The || short-circuits. After a bake, LoadZones is never called and the zones are
            // always rebuilt. Otherwise they are rebuilt only when loading fails or the stored
            // version is not 14.
            if (baking || !LoadZones(ref zoneManager, name))
            {
                if (baking)
                {
                    Debug.LogWarning("Creating zones as we have just baked a new nav mesh for level " + name);
                }
                else
                {
                    Debug.LogWarning("Creating zones as we have failed to load them for level " + name);
                }
                zoneManager.ClearData();
                zoneManager.CreateZones(levelEdges);
                // CreateZones can leave asynchronous work running, so this loop waits one frame at
                // a time until the counter reaches zero, and only then checks numErrors.
                while (zoneManager.numInFlightAsyncOperations > 0)
                {
                    yield return null;
                }

                bool zonesSaved = false;
                if (zoneManager.numErrors == 0)
                {
                    zonesSaved = SaveZones(zoneManager, name);
                }
                else
                {
                    Debug.LogError("There were errors while creating zones, they have NOT been saved");
                }

                // Applies when a new graph file was written but the zones were not saved.
                // DeleteFilesForLevel is then called with the level name.
                if (navMeshSaved && !zonesSaved)
                {
                    //dont keep the nav mesh without zones
                    DeleteFilesForLevel(name);
                }
            }

            // Runs after the zones are loaded or created, and it uses the cut array collected
            // before any baking.
            CullCutNavMeshes(dynamicNavmeshCuts);


            m_tileHandlerHelper = navMeshExtrasObject.GetComponent<TileHandlerHelper>();
            if (m_tileHandlerHelper != null)
            {
                // The handler is removed again in OnDestroy, and it forwards to the static
                // m_onNavMeshChanged listeners.
                m_tileHandlerHelper.m_onNavMeshChanged += OnNavMeshChanged; //only care about the last nav mesh
            }
        }

        //setup AILevelEdgesCollection
        AILevelEdgesCollection = Array.AsReadOnly(FindObjectsOfType<LevelEdges>().Where(l => l.description == "AI").ToArray());

        RVOSimulator = FindObjectOfType(typeof(RVOSimulator)) as RVOSimulator;

        WarmupPathfinding();

        m_loading = false;
    }

    /// <summary>
    /// Warms the path pools only once per process. PathPoolStaticData.allWarmedUp is the guard, so
    /// later scenes skip this block.
    /// </summary>
    public void WarmupPathfinding()
    {
        //The warmups can only be done once, so don't do them in later scenes, e.g. the demo level
        if ( !  PathPoolStaticData.allWarmedUp )
        {
            WarmupSafely(() => Pathfinding.Util.ListPool<Pathfinding.GraphNode>.Warmup(2048, 1024));
            WarmupSafely(() => Pathfinding.Util.ListPool<Vector3>.Warmup(2048, 1024));
            WarmupSafely(() => Pathfinding.Util.ListPool<Int3>.Warmup(32, 8192));
            WarmupSafely(() => Pathfinding.Util.ListPool<int>.Warmup(32, 8192));
            WarmupSafely(() => Pathfinding.Util.ListPool<uint>.Warmup(32, 8192));
            WarmupSafely(() => Pathfinding.Util.ListPool<Pathfinding.ClipperLib.IntPoint>.Warmup(64, 128));
            WarmupSafely(() => Pathfinding.Util.ListPool<Int2>.Warmup(32, 128));
            WarmupSafely(() => Pathfinding.Util.ListPool<IntRect>.Warmup(32, 128));
            WarmupSafely(() => Pathfinding.Util.ListPool<MeshNode>.Warmup(32, 128));
            WarmupSafely(() => Pathfinding.Util.ListPool<NavmeshAdd>.Warmup(32, 128));
            WarmupSafely(() => Pathfinding.Util.ListPool<NavmeshCut>.Warmup(32, 128));
            WarmupSafely(() => Pathfinding.Util.ListPool<bool>.Warmup(32, 128));
            WarmupSafely(() => Pathfinding.Util.ObjectPool<RichFunnel>.Warmup(64));
            WarmupSafely(() => Pathfinding.PathPool.Warmup<MultiTargetPath>(32, 128));
            WarmupSafely(() => Pathfinding.PathPool.Warmup<ABPath>(128, 128));
            WarmupSafely(() => Pathfinding.Util.StackPool<GraphNode>.Warmup(32));

            // The four flags are set even if some warmups threw, because WarmupSafely discards
            // those exceptions.
            PathPoolStaticData.SetAllWarmedUp();
            Pathfinding.Util.ListPoolStaticData.SetAllWarmedUp();
            Pathfinding.Util.ObjectPoolStaticData.SetAllWarmedUp();
            Pathfinding.Util.StackPoolStaticData.SetAllWarmedUp();
        }
    }

    //a failing warmup must not stop the others
    private static void WarmupSafely(Action warmup)
    {
        try
        {
            // Any exception thrown here is swallowed without logging, and the next warmup still
            // runs.
            warmup();
        }
        catch (Exception)
        {
        }
    }

    //////////////////////////////////////////////////
    private void OnNavMeshChanged()
    {
        // Relays the helper's change event to the static listeners, and does nothing when there
        // are none.
        if (m_onNavMeshChanged != null)
        {
            m_onNavMeshChanged(); //notify lisnters
        }
    }

    private void OnDestroy()
    {
        // Unsubscribes the handler that LoadOrCreate attached to the extras prefab's
        // TileHandlerHelper.
        if (m_tileHandlerHelper != null)
        {
            m_tileHandlerHelper.m_onNavMeshChanged -= OnNavMeshChanged;
        }
    }

    /// <summary>
    /// Collects the nodes under each cut by linecasting along two edges of its rectangle. A cut at
    /// the origin with rectangleSize (4,2) and no rotation gives offsetX (2,0,0) and offsetZ
    /// (0,0,1). That makes TL (2,0,1), BL (2,0,-1), TR (-2,0,1) and BR (-2,0,-1). One cast runs
    /// from the node nearest TL towards BL, the other from the node nearest TR towards BR.
    /// </summary>
    private void FindNodesForDynamicCuts(DynamicNavmeshCut[] dynamicCuts)
    {
        int dynamicCutsLength = dynamicCuts.Length;

        //no constraints - so we get ok nodes that are inside mesh
        m_cullingNodesConstraint.constrainWalkability = false;

        for (int i = 0; i < dynamicCutsLength; ++i)
        {
            DynamicNavmeshCut cut = dynamicCuts[i];

            //get the nodes overlapped by the corners of the cut
            List<GraphNode> nodes = new List<GraphNode>();
            Vector3 position = cut.transform.position;
            Vector3 offsetX = cut.transform.right * cut.m_navMeshCut.rectangleSize.x * 0.5f;
            Vector3 offsetZ = cut.transform.forward * cut.m_navMeshCut.rectangleSize.y * 0.5f;
            Vector3 TL = position + offsetZ + offsetX;
            Vector3 BL = position - offsetZ + offsetX;
            Vector3 TR = position + offsetZ - offsetX;
            Vector3 BR = position - offsetZ - offsetX;
            AstarPath path = AstarPath.active;
            // Without an active AstarPath, the cut receives an empty list.
            if (path != null)
            {
                NNInfo left = path.GetNearest(TL, m_astarPathConstraint);
                NNInfo right = path.GetNearest(TR, m_astarPathConstraint);

                for (int t = 0; t < path.graphs.Length; t++)
                {
                    // Graphs that are not RecastGraph are skipped, and every recast graph appends
                    // its hits to the same nodes list.
                    RecastGraph graph = path.graphs[t] as RecastGraph;
                    if (graph != null)
                    {
                        GraphNode start = left.node;
                        GraphNode end = right.node;
                        GraphHitInfo hit;
                        // A cast is skipped if no node was found near its starting corner.
                        if (start != null)
                        {
                            graph.Linecast((Vector3)start.position, BL, start, out hit, nodes);
                        }
                        if (end != null)
                        {
                            graph.Linecast((Vector3)end.position, BR, end, out hit, nodes);
                        }
                    }
                }
            }

            //updates the navnodes that are flagged by this navmesh cut
            cut.SetNodes(nodes);
        }
    }

    /// <summary>
    /// The order matters. First the nodes under each cut are found, then every cut marks its nodes
    /// as culled, and then FloodFill recomputes the graph's connected areas so they reflect the
    /// walkability change.
    /// </summary>
    private void CullCutNavMeshes(DynamicNavmeshCut[] dynamicCuts)
    {
        FindNodesForDynamicCuts(dynamicCuts);

        AstarPath path = AstarPath.active;
        if (path != null)
        {
            for (int i = 0, len = dynamicCuts.Length; i < len; ++i)
            {
                dynamicCuts[i].SetNodesCulled(true);
            }
            path.FloodFill();
        }
    }

    /// <summary>
    /// Adds every node reachable from the node nearest to position. Returns true when PathUtilities
    /// returned any nodes, even if all of them were already in the set.
    /// </summary>
    private bool AddOKNodes(Vector3 position, HashSet<GraphNode> okNodes)
    {
        bool added = false;
        NNInfo nearestNode = AstarPath.active.GetNearest(position, m_astarPathConstraint);
        if (nearestNode.node != null)
        {
            List<GraphNode> newNodes = PathUtilities.GetReachableNodes(nearestNode.node);
            foreach (GraphNode node in newNodes)
            {
                okNodes.Add(node);
                added = true;
            }
        }
        return added;
    }

    /// <summary>
    /// Marks as unwalkable every node that cannot be reached from a seed. The seeds are the active
    /// NavMeshSeed positions, or, if there are none, the player 1 location of the first active
    /// SpawnPoint. For example, with two disconnected islands and a seed on one of them, every node
    /// on the other island is culled.
    /// </summary>
    private void CullUnusedNavMeshes()
    {
        // if theres a navmeshcull, then cull the valid nodes from that position instead
        AstarPath path = AstarPath.active;
        if (path != null)
        {
            List<Vector3> seedPositions = new List<Vector3>();
            NavMeshSeed[] cullSeeds = FindObjectsOfType(typeof(NavMeshSeed)) as NavMeshSeed[];
            foreach (NavMeshSeed cullSeed in cullSeeds)
            {
                if (cullSeed.gameObject.activeInHierarchy)
                {
                    seedPositions.Add(cullSeed.transform.position);
                }
            }

            if (seedPositions.Count == 0)
            {
                //fallback if theres no nav mesh seed is to use the player spawn position so we dont cull away the entire nav mesh
                SpawnPoint[] spawns = FindObjectsOfType(typeof(SpawnPoint)) as SpawnPoint[];
                foreach (SpawnPoint spawn in spawns)
                {
                    if (spawn.gameObject.activeInHierarchy)
                    {
                        Debug.Log("No nav mesh seeds in the scene so falling back to using a player spawn point");
                        seedPositions.Add(spawn.m_player1SpawnLocation.transform.position);
                        // Only the first active spawn point is used as a fallback seed.
                        break; //only need the one
                    }
                }
            }

            if (seedPositions.Count == 0)
            {
                Debug.LogWarning("No nav mesh seeds or active player spawn points so nav mesh will not be culled");
            }

            //"ok" nodes are any nodes reachable from any of the seed positions
            //eveything else gets culled from use
            HashSet<GraphNode> okNodes = new HashSet<GraphNode>();

            foreach (Vector3 currentPos in seedPositions)
            {
                AddOKNodes(currentPos, okNodes);
            }

            // okNodes is empty both when there are no seeds and when no seed has a node near it.
            // In either case nothing is culled, rather than the whole graph.
            if (okNodes.Count > 0)
            {
                for (int t = 0; t < path.graphs.Length; t++)
                {
                    NavGraph graph = path.graphs[t];
                    if (graph != null)
                    {
                        // Visits every node of every graph. Nodes outside okNodes get the
                        // CulledAtLevelLoad walkable flag cleared, and returning true keeps the
                        // iteration going over the remaining nodes.
                        graph.GetNodes(
                            delegate(GraphNode node)
                            {
                                if (!okNodes.Contains(node))
                                {
                                    node.SetWalkable(GraphNode.WalkableFlags.CulledAtLevelLoad, false);
                                }
                                return true;
                            }
						);
                    }
                }

                // Recomputes the connected areas after the walkability changes.
                path.FloodFill();
            }
            else
            {
                Debug.LogWarning("No valid nodes found so none of the nav mesh will be culled");
            }
        }
    }

    private LevelEdges CreateLevelEdgeData(string description, Transform parent)
    { //create the level edge data
        // Creates a child GameObject named after the description, at the origin and under the
        // given parent. The LevelEdges component on it generates its own data.
        GameObject levelEdgeDataGO = new GameObject(description);
        levelEdgeDataGO.transform.position = Vector3.zero;
        levelEdgeDataGO.transform.rotation = Quaternion.identity;
        levelEdgeDataGO.transform.parent = parent;
        LevelEdges levelEdges = levelEdgeDataGO.AddComponent<LevelEdges>();

        levelEdges.GenerateLevelEdgeData(description);

        return levelEdges;
    }

    /// <summary>
    /// Restricts Unity Vector2, Vector3 and Vector4 to their x, y, z and w components. Without
    /// this, the default resolver would also write their public computed properties, such as
    /// magnitude and normalized. All other types keep their default properties.
    /// </summary>
    public class VectorContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// Shared instance, although SaveZones builds its own resolver.
        /// </summary>
        public static readonly VectorContractResolver Instance = new VectorContractResolver();

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            IList<JsonProperty> properties = base.CreateProperties(type, memberSerialization);
            if (object.Equals(type, typeof(Vector2)))
            {
                properties = properties.Where(p => p.PropertyName == "x" || p.PropertyName == "y").ToList();
            }
            else if (object.Equals(type, typeof(Vector3)))
            {
                properties = properties.Where(p => p.PropertyName == "x" || p.PropertyName == "y" || p.PropertyName == "z").ToList();
            }
            else if (object.Equals(type, typeof(Vector4)))
            {
                properties = properties.Where(p => p.PropertyName == "x" || p.PropertyName == "y" || p.PropertyName == "z" || p.PropertyName == "w").ToList();
            }

            return properties;
        }
    }

    private bool LoadZones(ref ZoneManager zoneManager, string name)
    {
        bool result = false;
        try
        {
            // Resources paths carry no extension, so this reads "Zones/<name>". If the asset is
            // missing, text is null, and reading text.text throws into the catch below, which
            // returns false.
            TextAsset text = Resources.Load(ZonesFilenameWithPath(ZonesResourcesPath(), name, false)) as TextAsset;
            using (StringReader sr = new StringReader(text.text))
            {
                JsonSerializer serializer = new JsonSerializer();
                // zoneManager.data is replaced as soon as parsing succeeds, even when the version
                // check below then rejects it.
                zoneManager.data = (ZoneManager.Data)serializer.Deserialize(sr, typeof(ZoneManager.Data));
                result = true;
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarning(string.Format("Failed to load zones\n{0}", ex.ToString()));
        }

        // A parsed file still counts as a failure unless m_versionNumber is exactly 14. The caller
        // then clears the data and rebuilds the zones.
        return result ? zoneManager.data.m_versionNumber == 14 : false;
    }

    /// <summary>
    /// Writes compact JSON to Assets/Resources/Zones/&lt;name&gt;.json, using the vector resolver.
    /// Any exception is logged and turned into false, which makes LoadOrCreate call
    /// DeleteFilesForLevel when a graph was just baked.
    /// </summary>
    private bool SaveZones(ZoneManager zoneManager, string name)
    {
        try
        {
            Directory.CreateDirectory(ZonesFullPath());
            using (StreamWriter outputFile = File.CreateText(ZonesFilenameWithPath(ZonesFullPath(), name, true)))
            {
                JsonTextWriter jsonLevelWriter = new JsonTextWriter(outputFile);
                jsonLevelWriter.Formatting = Formatting.None;
                JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
                {
                    ContractResolver = new VectorContractResolver(),
                });
                serializer.Serialize(jsonLevelWriter, zoneManager.data);
                Debug.LogWarning("New zones created and saved for level " + name);
                return true;
            }
        }
        catch (Exception ex)
        {
            Debug.LogError(string.Format("Failed to save zones\n{0}", ex.ToString()));
        }

        return false;
    }

    private bool Load(AstarPath path, string filename)
    {
        // A missing asset returns false with no log entry. An asset with zero bytes logs an error
        // and also returns false. Exceptions from DeserializeGraphs are not caught here.
        TextAsset data = Resources.Load(NavMeshFilenameWithPath(NavMeshResourcesPath(), filename, false)) as TextAsset;
        if (data != null)
        {
            if (data.bytes.Length > 0)
            {
                path.astarData.DeserializeGraphs(data.bytes);
                return true;
            }
            else
            {
                Debug.LogError(string.Format("No data in nav mesh file"));
            }
        }

        return false;
    }

    /// <summary>
    /// Reads MeshFilter.mesh on every mesh filter in the scene. The counter only exists so those
    /// reads are kept and reported.
    /// </summary>
    private void PreSnapToBounds()
    {
        Debug.Log("Touching all meshes so that dynamic batching is stopped...");

        MeshFilter[] meshFilters = FindObjectsOfType(typeof(MeshFilter)) as MeshFilter[];
        int numMeshFilters = 0;
        foreach (MeshFilter meshFilter in meshFilters)
        {
            Mesh mesh = meshFilter.mesh;
            if (mesh != null)
            {
                ++numMeshFilters; //this is done so it doesnt get optimised away
            }
        }
        Debug.Log("Touched " + numMeshFilters + " meshes");
    }

    private bool SnapToBounds(AstarPath path)
    {
        Debug.Log("Snapping bounds to scene...");

        // A failed bounds snap stops the bake, and LoadOrCreate then logs its own error.
        if (!path.astarData.recastGraph.SnapForceBoundsToScene())
        {
            Debug.LogError("Failed to snap the bounds for nav mesh generation. Is static batching enabled in \"Edit->Project Settings->Player\"? It needs to be disabled while doing nav mesh baking.");
            return false;
        }

        return true;
    }

    private bool Create(AstarPath path, string filename)
    {
        Debug.Log("Creating nav mesh...");

        // Scan must stay between Activate and Restore.
        NavMeshTurnOnObject.Activate();

        //generate the mesh bit for ai
        path.Scan();

        NavMeshTurnOnObject.Restore();

        Debug.Log("Nav mesh generated, now saving...");

// Serializes all graph data. Creating the directory before writing lets a first bake succeed in a
// project that has no Resources/NavMesh folder yet.
byte[] data = path.astarData.SerializeGraphs(Pathfinding.Serialization.SerializeSettings.All);

        // Returns true only when a non-empty byte array was written. Empty output and IO
        // exceptions are both logged and return false.
        if (data.Length > 0)
        {
            try
            {
                Directory.CreateDirectory(NavMeshFullPath());
                File.WriteAllBytes(NavMeshFilenameWithPath(NavMeshFullPath(), filename, true), data);
                Debug.Log("Nav mesh saved to " + filename);
                return true;
            }
            catch (Exception ex)
            {
                Debug.LogError(string.Format("Nav mesh failed saving.\n{0}", ex.ToString()));
            }
        }
        else
        {
            Debug.LogError("Failed to serialize nav mesh");
        }

        return false;
    }

    /// <summary>
    /// Resources paths have no extension and are used with Resources.Load, while full paths add the
    /// extension and are used for file IO. For example, "Town_AI" becomes "NavMesh/Town_AI" for
    /// loading and Application.dataPath + "/Resources/NavMesh/Town_AI.bytes" for saving.
    /// </summary>
    private static string NavMeshResourcesPath()
    {
        return kNavMeshPrefabName;
    }

    private static string NavMeshFullPath()
    {
        return Application.dataPath + "/Resources/" + NavMeshResourcesPath();
    }

    private static string NavMeshFilenameWithPath(string path, string name, bool addExtension)
    {
        return addExtension ? path + "/" + name + ".bytes" : path + "/" + name;
    }

    private static string VisionConeFilename(string name)
    {
        return name + "_VisionCone";
    }

    private static string AIFilename(string name)
    {
        return name + "_AI";
    }

    private static string ZonesResourcesPath()
    {
        return "Zones";
    }

    private static string ZonesFullPath()
    {
        return Application.dataPath + "/Resources/" + ZonesResourcesPath();
    }

    private static string ZonesFilenameWithPath(string path, string name, bool addExtension)
    {
        return addExtension ? path + "/" + name + ".json" : path + "/" + name;
    }

    /// <summary>
    /// Builds the full .bytes paths of the level's vision-cone file and AI file. For each one that
    /// exists, it logs a warning that the file cannot be deleted, and it does not call any file
    /// delete.
    /// </summary>
    public static void DeleteFilesForLevel(string name)
    {
        string[] filenames =
        {
            NavMeshFilenameWithPath(NavMeshFullPath(), VisionConeFilename(name), true),
            NavMeshFilenameWithPath(NavMeshFullPath(), AIFilename(name), true),
        };

        foreach (string filename in filenames)
        {
            if (File.Exists(filename))
            {
                Debug.LogWarning("Cannot delete file as not in editor: " + filename);
            }
        }
    }

    //////////////////////////////////////////////////////

    static UnityEngine.Object m_navMeshPrefab = null;
    /// <summary>
    /// Static, so both prefabs survive across loader instances and are loaded at most once.
    /// </summary>
    static UnityEngine.Object m_navMeshExtrasPrefab = null;

    /// <summary>
    /// Static listeners that are invoked whenever the extras prefab's tile helper reports a change.
    /// </summary>
    public static TileHandlerHelper.NavMeshChanged m_onNavMeshChanged;
    /// <summary>
    /// True from the start of LoadOrCreate until it finishes all its steps.
    /// </summary>
    public static bool m_loading;

    /// <summary>
    /// Kept only so OnDestroy can unsubscribe from the helper.
    /// </summary>
    private TileHandlerHelper m_tileHandlerHelper;
}
