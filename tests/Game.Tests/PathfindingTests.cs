using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Helpers' path-length searches through the Seeker pool (Helpers.CreateSeekerPool), over a navmesh and without one.
public class PathfindingTests : IDisposable
{
    // A U-shaped corridor of unit cells: along x at z=0 (x 0..4), up at x=4 (z 1), back along x at z=2 (x 0..4),
    // plus one cell far away that nothing joins.
    static readonly (int x, int z)[] s_cells =
    {
        (0, 0), (1, 0), (2, 0), (3, 0), (4, 0), (4, 1), (0, 2), (1, 2), (2, 2), (3, 2), (4, 2), (8, 8),
    };

    /// <summary>
    /// One target across the wall in the corridor's top arm, one along the first arm, one on the
    /// cell nothing joins.
    /// </summary>
    readonly Dictionary<string, Vector3> m_positions = new Dictionary<string, Vector3>
    {
        { "behindWall", new Vector3(0.5f, 0f, 2.5f) },
        { "ahead", new Vector3(3.5f, 0f, 0.5f) },
        { "island", new Vector3(8.5f, 0f, 8.5f) },
    };

    public PathfindingTests()
    {
        EngineLoop.Reset();
        // The pool is a private static; it is cleared by reflection so each test builds its own
        // instead of reusing one from an earlier test.
        ResetSeekerPool();
        Helpers.CreateSeekerPool();
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        ResetSeekerPool();
    }

    static void ResetSeekerPool()
    {
        typeof(Helpers).GetField("m_seekerPool", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    static void LoadCorridor()
    {
        var vertices = new List<int[]>();
        var index = new Dictionary<(int, int), int>();
        int Vertex(int x, int z)
        {
            if (!index.TryGetValue((x, z), out int i))
            {
                // Corners are shared between neighbouring cells so their triangles join; a copy
                // per cell would leave every cell apart.
                index[(x, z)] = i = vertices.Count;
                // Positions in thousandths of a unit: corner (4, 1) is stored as (4000, 0, 1000).
                vertices.Add(new[] { x * 1000, 0, z * 1000 });
            }
            return i;
        }
        var triangles = new List<int[]>();
        foreach (var (x, z) in s_cells)
        {
            int a = Vertex(x, z), b = Vertex(x + 1, z), c = Vertex(x + 1, z + 1), d = Vertex(x, z + 1);
            // Two triangles per cell, both wound the same way, split along the a-c diagonal.
            triangles.Add(new[] { a, d, c });
            triangles.Add(new[] { a, c, b });
        }
        string json = Newtonsoft.Json.JsonConvert.SerializeObject(new { graphs = new[] { new { characterRadius = 0.3f, vertices, triangles } } });
        AstarPath astar = new GameObject("NavMesh").AddComponent<AstarPath>();
        astar.astarData.DeserializeGraphs(System.Text.Encoding.UTF8.GetBytes(json));
    }

    List<Helpers.ProcessObject<string>> ClosestByPath(bool invalidPathsOK = true)
    {
        List<Helpers.ProcessObject<string>> result = null;
        bool called = false;
        // From the centre of cell (0,0), accepting every object.
        Helpers.ProcessClosestObjectsByPathLength(new Vector3(0.5f, 0f, 0.5f), m_positions.Keys.ToArray(), o => m_positions[o], invalidPathsOK, o => true, list =>
        {
            called = true;
            result = list;
        });
        // The callback must already have run by the time the call returns.
        Assert.True(called);
        return result;
    }

    [Fact]
    public void ObjectsAreSortedByWalkedDistanceAroundTheWall()
    {
        LoadCorridor();

        List<Helpers.ProcessObject<string>> result = ClosestByPath();

        // The island is unreachable and left out; the object behind the wall is nearer as the crow flies but
        // farther on foot: (0.5,0.5) -> corner (4,1) -> corner (4,2) -> (0.5,2.5).
        Assert.Equal(new[] { "ahead", "behindWall" }, result.Select(p => p.m_object));
        // (0.5,0.5) to (3.5,0.5) is a straight 3 along the first arm.
        Assert.Equal(3f, result[0].m_distance, 3);
        // Each slanted leg is sqrt(3.5² + 0.5²) ≈ 3.536, so the walk is 2 × 3.536 + 1 ≈ 8.071.
        float around = 2f * Mathf.Sqrt(3.5f * 3.5f + 0.5f * 0.5f) + 1f;
        Assert.Equal(around, result[1].m_distance, 3);
    }

    [Fact]
    public void WithoutANavmeshTheStraightLineCounts()
    {
        // Straight lines: behindWall 2, ahead 3, island sqrt(8² + 8²) ≈ 11.31; with invalid paths
        // allowed the island stays in.
        List<Helpers.ProcessObject<string>> result = ClosestByPath();

        Assert.Equal(new[] { "behindWall", "ahead", "island" }, result.Select(p => p.m_object));
        Assert.Equal(2f, result[0].m_distance, 3);
    }

    [Fact]
    public void ClosestObjectIsTheNearestReachableOnFoot()
    {
        LoadCorridor();
        Helpers.ProcessObject<string> closest = null;

        // The filter rules out "ahead" and the island cannot be reached, so only the object behind
        // the wall is left.
        Helpers.ProcessClosestObjectByPathLength(new Vector3(0.5f, 0f, 0.5f), m_positions.Keys.ToArray(), o => m_positions[o], o => o != "ahead", o => closest = o);

        Assert.Equal("behindWall", closest.m_object);
        // The path bends at the corners around the wall, so it holds more points than its two
        // ends.
        Assert.True(closest.m_path.Count >= 3);
    }
}
