// Stand-in for the Unity engine's navigation: an agent walks straight to its destination, and no nav mesh is baked.
using System.Linq;
using UnityEngine;

namespace UnityEngine.AI
{
    public class NavMeshAgent : Component
    {
        public float speed = 3.5f;
        public bool isStopped;
        public bool updateRotation = true;
        public Vector3 destination { get; private set; }
        private bool hasPath;

        public void SetDestination(Vector3 target)
        {
            destination = target;
            hasPath = true;
        }

        internal void Move(float deltaTime)
        {
            if (isStopped || !hasPath) return;
            float distance = Vector3.Distance(transform.position, destination);
            float step = speed * deltaTime;
            // Only the position changes: rotation stays put even with updateRotation set, unlike
            // Unity's agent.
            transform.position = distance <= step ? destination : transform.position + (destination - transform.position) * (step / distance);
        }
    }
}

namespace Unity.AI.Navigation
{
    public class NavMeshSurface : Component
    {
        public GameObject[] bakedTiles;

        // Bakes nothing: notes the tiles laid under this object when it was built.
        public void BuildNavMesh()
        {
            bakedTiles = Engine.Objects.Where(obj => obj.transform.parent == transform).ToArray();
        }
    }
}
