// Stand-in for the Unity engine: what GameObject.CreatePrimitive puts on a new object (mesh, renderer, collider).
namespace UnityEngine
{
    public sealed partial class GameObject
    {
        static partial void AddPrimitiveParts(GameObject go, PrimitiveType type)
        {
            Vector3 size = type == PrimitiveType.Plane ? new Vector3(10f, 0f, 10f) : type == PrimitiveType.Quad ? new Vector3(1f, 1f, 0f)
                : type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder ? new Vector3(1f, 2f, 1f) : Vector3.one;
            // The mesh has bounds but no vertices or triangles, unlike Unity's primitives.
            Mesh mesh = new Mesh { name = type.ToString(), bounds = new Bounds(Vector3.zero, size) };
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>();
            if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
            else if (type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder) go.AddComponent<CapsuleCollider>();
            else if (type == PrimitiveType.Cube) go.AddComponent<BoxCollider>();
            else go.AddComponent<MeshCollider>().sharedMesh = mesh;
        }
    }
}
