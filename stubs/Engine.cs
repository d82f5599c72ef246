// Stand-in for the Unity engine's frame loop: what a Unity player does each frame for the objects of the scene.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.AI;

namespace UnityEngine
{
    public static class Engine
    {
        public static readonly List<GameObject> Objects = new List<GameObject>();

        private static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
        private static List<(MonoBehaviour owner, IEnumerator routine, float wakeTime)> coroutines = new List<(MonoBehaviour, IEnumerator, float)>();
        private static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;

            var behaviours = Live<MonoBehaviour>();
            foreach (var behaviour in behaviours)
            {
                if (started.Add(behaviour))
                {
                    Send(behaviour, "Start");
                }
            }

            Touch();

            var waiting = coroutines;
            coroutines = new List<(MonoBehaviour, IEnumerator, float)>();
            foreach (var (owner, routine, wakeTime) in waiting)
            {
                if (!IsLive(owner)) continue;
                if (Time.time < wakeTime)
                {
                    coroutines.Add((owner, routine, wakeTime));
                }
                else
                {
                    Resume(owner, routine);
                }
            }

            foreach (var behaviour in behaviours)
            {
                if (IsLive(behaviour))
                {
                    Send(behaviour, "Update");
                }
            }

            foreach (var agent in Live<NavMeshAgent>())
            {
                agent.Move(deltaTime);
            }
        }

        public static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }

        // Runs the coroutine to its next yield, then keeps it until the frame it waits for.
        internal static void Resume(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                float wait = routine.Current is WaitForSeconds delay ? delay.seconds : 0f;
                coroutines.Add((owner, routine, Time.time + wait));
            }
        }

        // Sends OnTriggerEnter / OnTriggerExit to both objects when two colliders start or stop touching.
        private static void Touch()
        {
            var colliders = Live<Collider>();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    var (a, b) = (colliders[i], colliders[j]);
                    if (Vector3.Distance(a.transform.position, b.transform.position) < a.radius + b.radius)
                    {
                        now.Add((a, b));
                        if (!touching.Contains((a, b)))
                        {
                            SendBoth(a, b, "OnTriggerEnter");
                        }
                    }
                }
            }
            foreach (var (a, b) in touching)
            {
                if (!now.Contains((a, b)) && IsLive(a) && IsLive(b))
                {
                    SendBoth(a, b, "OnTriggerExit");
                }
            }
            touching = now;
        }

        private static void SendBoth(Collider a, Collider b, string message)
        {
            foreach (var behaviour in a.gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                Send(behaviour, message, b);
            }
            foreach (var behaviour in b.gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                Send(behaviour, message, a);
            }
        }

        private static void Send(MonoBehaviour behaviour, string message, params object[] arguments)
        {
            var method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, arguments, null);
        }

        private static List<T> Live<T>()
        {
            return Objects.Where(obj => obj.activeSelf).SelectMany(obj => obj.components.OfType<T>()).ToList();
        }

        private static bool IsLive(Component component)
        {
            return component.gameObject.activeSelf && Objects.Contains(component.gameObject);
        }
    }
}
