// Stand-in for Unity: colliders and rigidbodies as plain state. There is no physics simulation.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool isTrigger { get; set; }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
    }

    public static class Physics
    {
        public static void IgnoreCollision(Collider collider1, Collider collider2) { }
    }
}
