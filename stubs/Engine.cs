// Stand-in for the Unity engine's frame loop: what a Unity player does each frame for the objects of the scene.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.AI;

namespace UnityEngine;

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
        foreach (var behaviour in behaviours.Where(started.Add))
        {
            // Invoke's result is dropped, so a Start that returns IEnumerator is not run as a
            // coroutine, unlike in Unity.
            Send(behaviour, "Start");
        }

        // Triggers: enter when two colliders start touching, exit when they stop.
        var colliders = Live<Collider>();
        // Any two active colliders closer than their summed radii touch, and unlike Unity neither
        // needs to be a trigger or carry a Rigidbody.
        var now = colliders.SelectMany((a, i) => colliders.Skip(i + 1)
            .Where(b => Vector3.Distance(a.transform.position, b.transform.position) < a.radius + b.radius)
            .Select(b => (a, b))).ToHashSet();
        foreach (var pair in now.Except(touching))
        {
            SendBoth(pair, "OnTriggerEnter");
        }
        foreach (var pair in touching.Except(now).Where(pair => IsLive(pair.Item1) && IsLive(pair.Item2)))
        {
            SendBoth(pair, "OnTriggerExit");
        }
        touching = now;

        // Coroutines: each one whose wait is over runs to its next yield.
        var waiting = coroutines.Where(coroutine => IsLive(coroutine.owner)).ToList();
        coroutines = waiting.Where(coroutine => Time.time < coroutine.wakeTime).ToList();
        // These resume before Update, whereas Unity resumes a waiting coroutine after Update.
        foreach (var (owner, routine, _) in waiting.Except(coroutines))
        {
            Resume(owner, routine);
        }

        foreach (var behaviour in behaviours.Where(IsLive))
        {
            Send(behaviour, "Update");
        }

        foreach (var agent in Live<NavMeshAgent>())
        {
            agent.Move(deltaTime);
        }
    }

    public static void SetField(object target, string name, object value) =>
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

    // Runs the coroutine to its next yield, then keeps it until the time it waits for.
    internal static void Resume(MonoBehaviour owner, IEnumerator routine)
    {
        if (routine.MoveNext())
        {
            coroutines.Add((owner, routine, Time.time + (routine.Current is WaitForSeconds wait ? wait.seconds : 0f)));
        }
    }

    private static void SendBoth((Collider, Collider) pair, string message)
    {
        foreach (var (self, other) in new[] { pair, (pair.Item2, pair.Item1) })
        {
            foreach (var behaviour in self.gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                Send(behaviour, message, other);
            }
        }
    }

    private static void Send(MonoBehaviour behaviour, string message, params object[] arguments) =>
        behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, arguments, null);

    private static List<T> Live<T>() => Objects.Where(obj => obj.activeSelf).SelectMany(obj => obj.components.OfType<T>()).ToList();

    private static bool IsLive(Component component) => component.gameObject.activeSelf && Objects.Contains(component.gameObject);
}
