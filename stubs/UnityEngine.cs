// Stand-in for the Unity engine: only the members that the game's scripts call, with plain maths and no rendering.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class HeaderAttribute : System.Attribute
{
    public HeaderAttribute(string header) { }
}

public class SerializeFieldAttribute : System.Attribute { }

public class Object
{
    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
    {
        // The copy is always active, even from an inactive original, whereas Unity keeps the
        // original's active state.
        var copy = new GameObject { tag = original.tag };
        copy.transform.position = position;
        copy.transform.rotation = rotation;
        copy.transform.localScale = original.transform.localScale;
        copy.components.AddRange(original.components.Select(component => component.CopyTo(copy)));
        return copy;
    }

    /// <summary>
    /// Removes the object at once, whereas Unity destroys it only after the current Update loop.
    /// </summary>
    public static void Destroy(GameObject obj) => Engine.Objects.Remove(obj);
}

public class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    public readonly Transform transform = new Transform();
    public string tag = "Untagged";
    public bool activeSelf { get; private set; } = true;

    public GameObject() => Engine.Objects.Add(this);

    public void SetActive(bool value) => activeSelf = value;

    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        components.Add(component);
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    /// <summary>
    /// An undefined tag gives null here, like a tag no object has, whereas Unity throws for it.
    /// </summary>
    public static GameObject FindGameObjectWithTag(string tag) => Engine.Objects.FirstOrDefault(obj => obj.activeSelf && obj.tag == tag);
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    public bool CompareTag(string tag) => gameObject.tag == tag;

    internal Component CopyTo(GameObject owner)
    {
        var copy = (Component)MemberwiseClone();
        copy.gameObject = owner;
        return copy;
    }
}

public class MonoBehaviour : Component
{
    /// <summary>
    /// Returns nothing where Unity returns a Coroutine, and the routine runs to its first yield at
    /// once, as in Unity.
    /// </summary>
    public void StartCoroutine(IEnumerator routine) => Engine.Resume(this, routine);
}

public class WaitForSeconds
{
    internal readonly float seconds;

    public WaitForSeconds(float seconds) => this.seconds = seconds;
}

public class Transform
{
    public Vector3 position;
    public Quaternion rotation = Quaternion.identity;
    public Vector3 localScale = new Vector3(1f, 1f, 1f);
    /// <summary>
    /// Only a link, so moving the parent leaves the child's position as it is, unlike Unity.
    /// </summary>
    public Transform parent;

    public void LookAt(Vector3 worldPosition, Vector3 worldUp)
    {
        var forward = (worldPosition - position).normalized;
        var right = Vector3.Cross(worldUp, forward).normalized;
        rotation = new Quaternion(right, Vector3.Cross(forward, right), forward);
    }
}

public struct Vector2
{
    public float x, y;

    public Vector2(float x, float y) => (this.x, this.y) = (x, y);
}

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

    public static Vector3 zero => new Vector3(0f, 0f, 0f);
    public static Vector3 forward => new Vector3(0f, 0f, 1f);
    public static Vector3 up => new Vector3(0f, 1f, 0f);
    public Vector3 normalized => this * (1f / Distance(this, zero));

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

    public static float Distance(Vector3 a, Vector3 b)
    {
        var d = a - b;
        return (float)System.Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
    }

    public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

    public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
}

// A rotation, kept as the rotated right, up and forward axes rather than as Unity's four numbers.
public struct Quaternion
{
    private readonly Vector3 right, up, forward;

    internal Quaternion(Vector3 right, Vector3 up, Vector3 forward) => (this.right, this.up, this.forward) = (right, up, forward);

    public static Quaternion identity => new Quaternion(new Vector3(1f, 0f, 0f), Vector3.up, Vector3.forward);

    public static Vector3 operator *(Quaternion rotation, Vector3 point) =>
        rotation.right * point.x + rotation.up * point.y + rotation.forward * point.z;
}

public struct Color
{
    public float r, g, b;

    public static Color white => new Color { r = 1f, g = 1f, b = 1f };
    public static Color red => new Color { r = 1f };
}

public static class Mathf
{
    public static float Lerp(float a, float b, float t) => a + (b - a) * System.Math.Clamp(t, 0f, 1f);
}

public static class Random
{
    private static System.Random random = new System.Random();

    /// <summary>
    /// Uses System.Random, so a seed gives other numbers than Unity's generator does for it.
    /// </summary>
    public static void InitState(int seed) => random = new System.Random(seed);

    public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);

    public static float Range(float minInclusive, float maxInclusive) =>
        minInclusive + (maxInclusive - minInclusive) * (float)(random.Next() / (double)(int.MaxValue - 1));
}

public static class Time
{
    public static float time { get; internal set; }
    public static float deltaTime { get; internal set; }
}

public static class Debug
{
    public static void Log(object message) => System.Console.WriteLine(message);
}

public class Camera : Component
{
    public float fieldOfView = 60f;
    public float aspect = 16f / 9f;

    public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();

    public Vector3 ViewportToWorldPoint(Vector3 position)
    {
        float height = 2f * position.z * (float)System.Math.Tan(fieldOfView * System.Math.PI / 360.0);
        var local = new Vector3((position.x - 0.5f) * height * aspect, (position.y - 0.5f) * height, position.z);
        return transform.position + transform.rotation * local;
    }
}

public static class Shader
{
    public static int PropertyToID(string name) => name.GetHashCode();
}

// A material with the shader properties that it is made with.
public class Material
{
    private readonly Dictionary<int, object> values;
    public Color color = Color.white;

    public Material(params string[] propertyNames) => values = propertyNames.ToDictionary(Shader.PropertyToID, name => (object)0f);

    public Material(Material source) => (values, color) = (new Dictionary<int, object>(source.values), source.color);

    public bool HasProperty(string name) => values.ContainsKey(Shader.PropertyToID(name));
    public void SetColor(int nameID, Color value) => values[nameID] = value;
    public void SetFloat(int nameID, float value) => values[nameID] = value;
    public float GetFloat(int nameID) => values.TryGetValue(nameID, out var value) ? (float)value : 0f;
}

public class SpriteRenderer : Component
{
    private Material sharedMaterial, ownMaterial;
    public Color color = Color.white;

    // Like Unity, the first read gives this renderer its own copy of the material.
    public Material material
    {
        get => ownMaterial ??= new Material(sharedMaterial);
        set => (sharedMaterial, ownMaterial) = (value, null);
    }
}

public class Collider : Component
{
    public float radius = 0.5f;
}
