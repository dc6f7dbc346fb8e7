/*
 * Stand-in for the Unity engine's core (UnityEngine), written from what the plug-in calls. There is
 * no physics, rendering or layout: objects, components and the transform tree behave as the engine
 * runs them (Awake on activation, SendMessage, Destroy with OnDestroy), beside the math types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    internal bool destroyed;
    public string name { get; set; } = "";

    // A destroyed object tests false and compares equal to null, as in the engine.
    public static implicit operator bool(Object o) => o is not null && !o.destroyed;
    public static bool operator ==(Object a, Object b) => !a ? !b : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object other) => ReferenceEquals(this, other);
    public override int GetHashCode() => base.GetHashCode();

    /// <summary>Destroys at once; the engine would wait for the frame's end.</summary>
    public static void Destroy(Object target)
    {
        // The object also leaves its parent here, so Find stops seeing it, where Unity keeps it in
        // the hierarchy until the frame ends; OnDestroy runs even on behaviours that never woke,
        // which Unity skips.
        if (!target) return;
        if (target is GameObject gameObject)
        {
            gameObject.transform.SetParent(null, false);
            gameObject.Kill();
        }
        else if (target is Component component)
        {
            component.gameObject.components.Remove(component);
            component.Kill();
        }
        else target.destroyed = true;
    }
}

public sealed class GameObject : Object
{
    internal readonly List<Component> components = new();
    private bool active = true;
    public Transform transform { get; }
    public int layer { get; set; }

    /// <summary>typeof(RectTransform) among the types makes the transform a RectTransform.</summary>
    public GameObject(string name, params Type[] types)
    {
        this.name = name;
        transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
        transform.gameObject = this;
        components.Add(transform);
        foreach (var type in types.Where(t => t != typeof(RectTransform))) AddComponent(type);
    }

    public bool activeSelf => active;
    public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

    /// <summary>
    /// Only Awake runs on activation; OnEnable, OnDisable and Start, which Unity calls as objects
    /// turn on and off, never run in this stub.
    /// </summary>
    public void SetActive(bool value)
    {
        active = value;
        if (activeInHierarchy) Wake();
    }

    // Components added while the object was inactive get their Awake when it becomes active.
    private void Wake()
    {
        foreach (var component in components.ToArray()) component.Wake();
        foreach (var child in transform.children.ToArray())
            if (child.gameObject.activeSelf) child.gameObject.Wake();
    }

    public Component AddComponent(Type type)
    {
        var component = (Component)Activator.CreateInstance(type, true);
        component.gameObject = this;
        components.Add(component);
        if (activeInHierarchy) component.Wake();
        return component;
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    internal void Kill()
    {
        foreach (var child in transform.children.ToArray()) child.gameObject.Kill();
        foreach (var component in components.ToArray()) component.Kill();
        destroyed = true;
    }
}

public class Component : Object
{
    private bool awake;
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>(bool includeInactive) => Search<T>(transform, includeInactive);

    /// <summary>
    /// Inactive ancestors are searched too, where Unity's parameterless GetComponentInParent skips
    /// inactive objects.
    /// </summary>
    public T GetComponentInParent<T>()
    {
        for (var t = transform; t is not null; t = t.parent)
            if (t.gameObject.GetComponent<T>() is T found) return found;
        return default;
    }

    private static T Search<T>(Transform at, bool includeInactive)
    {
        if ((includeInactive || at.gameObject.activeInHierarchy) && at.gameObject.GetComponent<T>() is T found) return found;
        foreach (var child in at.children)
            if (Search<T>(child, includeInactive) is T inChild) return inChild;
        return default;
    }

    /// <summary>Calls the named method, private too, on each MonoBehaviour of the object.</summary>
    public void SendMessage(string methodName)
    {
        // A message that no behaviour takes passes silently, where Unity by default logs an error,
        // and inactive objects still get it, which Unity does not do.
        foreach (var behaviour in gameObject.components.OfType<MonoBehaviour>().ToArray()) behaviour.Call(methodName);
    }

    internal void Call(string methodName) =>
        GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
            ?.Invoke(this, null);

    internal void Wake()
    {
        if (awake) return;
        awake = true;
        if (this is MonoBehaviour) Call("Awake");
    }

    internal void Kill()
    {
        destroyed = true;
        if (this is MonoBehaviour) Call("OnDestroy");
    }
}

public class Behaviour : Component
{
    public bool enabled { get; set; } = true;
    public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
}

public class MonoBehaviour : Behaviour { }
public class ScriptableObject : Object { }

public class Transform : Component
{
    internal readonly List<Transform> children = new();
    public Transform parent { get; private set; }
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];

    /// <summary>With no layout engine every transform sits at the origin, unscaled.</summary>
    public Matrix4x4 localToWorldMatrix => Matrix4x4.identity;

    public void SetParent(Transform newParent, bool worldPositionStays)
    {
        // worldPositionStays is ignored, as no positions are kept; Unity would adjust the local
        // pose to hold the world pose when it is true.
        parent?.children.Remove(this);
        parent = newParent;
        newParent?.children.Add(this);
    }

    /// <summary>Finds a descendant by a '/'-separated path of names.</summary>
    public Transform Find(string path)
    {
        var at = this;
        foreach (var part in path.Split('/'))
            if ((at = at.children.Find(child => child.gameObject.name == part)) is null) return null;
        return at;
    }
}

public class RectTransform : Transform
{
    /// <summary>
    /// These are stored apart, where Unity derives offsetMin and offsetMax from the anchors,
    /// anchoredPosition, sizeDelta and pivot, so setting one moves the others.
    /// </summary>
    public Vector2 anchorMin { get; set; }
    public Vector2 anchorMax { get; set; }
    public Vector2 anchoredPosition { get; set; }
    public Vector2 sizeDelta { get; set; }
    public Vector2 offsetMin { get; set; }
    public Vector2 offsetMax { get; set; }
    public Vector2 pivot { get; set; }
}

/// <summary>
/// Equality here is exact, where Unity's == on vectors and colours allows a tiny difference.
/// </summary>
public record struct Vector2(float x, float y)
{
    public static Vector2 zero => new(0f, 0f);
    public static Vector2 one => new(1f, 1f);
    public float magnitude => MathF.Sqrt(x * x + y * y);
    public static Vector2 Scale(Vector2 a, Vector2 b) => new(a.x * b.x, a.y * b.y);
    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
    public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
}

public record struct Vector3(float x, float y, float z);
public record struct Vector4(float x, float y, float z, float w);

public record struct Color(float r, float g, float b, float a)
{
    public static Color white => new(1f, 1f, 1f, 1f);
    public static implicit operator Color32(Color c) =>
        new(Byte(c.r), Byte(c.g), Byte(c.b), Byte(c.a));
    private static byte Byte(float value) => (byte)MathF.Round(Math.Clamp(value, 0f, 1f) * 255f);
}

public record struct Color32(byte r, byte g, byte b, byte a)
{
    public static implicit operator Color(Color32 c) => new(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
}

/// <summary>Column-vector matrix kept as its transpose in System.Numerics, which does the math.</summary>
public readonly record struct Matrix4x4(System.Numerics.Matrix4x4 transposed)
{
    public static Matrix4x4 identity => new(System.Numerics.Matrix4x4.Identity);
    public Matrix4x4 inverse => System.Numerics.Matrix4x4.Invert(transposed, out var inverted) ? new(inverted) : default;

    /// <summary>
    /// The x and y rows match Unity's Ortho, but depth follows System.Numerics, mapping near to far
    /// onto 0 to 1 where Unity maps it onto -1 to 1.
    /// </summary>
    public static Matrix4x4 Ortho(float left, float right, float bottom, float top, float zNear, float zFar) =>
        new(System.Numerics.Matrix4x4.CreateOrthographicOffCenter(left, right, bottom, top, zNear, zFar));

    public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new(b.transposed * a.transposed);

    public static Vector4 operator *(Matrix4x4 m, Vector4 v)
    {
        var r = System.Numerics.Vector4.Transform(new System.Numerics.Vector4(v.x, v.y, v.z, v.w), m.transposed);
        return new(r.X, r.Y, r.Z, r.W);
    }
}

public static class Mathf
{
    public const float PI = MathF.PI;
    public const float Deg2Rad = PI / 180f;
    public static float Min(float a, float b) => MathF.Min(a, b);
    public static float Max(float a, float b) => MathF.Max(a, b);
    public static float Abs(float f) => MathF.Abs(f);
    public static float Tan(float f) => MathF.Tan(f);
    public static float Atan(float f) => MathF.Atan(f);
    public static float Sin(float f) => MathF.Sin(f);
    public static float Pow(float f, float p) => MathF.Pow(f, p);
    public static float Clamp01(float f) => Math.Clamp(f, 0f, 1f);
    public static int RoundToInt(float f) => (int)MathF.Round(f);
    public static bool Approximately(float a, float b) =>
        MathF.Abs(b - a) < MathF.Max(1e-6f * MathF.Max(MathF.Abs(a), MathF.Abs(b)), float.Epsilon * 8f);
    public static float MoveTowards(float current, float target, float maxDelta) =>
        MathF.Abs(target - current) <= maxDelta ? target : current + MathF.Sign(target - current) * maxDelta;
}

/// <summary>Set by the host's part each frame.</summary>
public static class Time
{
    public static float unscaledTime;
    public static float unscaledDeltaTime;
    public static float timeScale = 1f;
}

public static class Application
{
    /// <summary>Prints the address instead of opening a browser.</summary>
    public static void OpenURL(string url) => Console.WriteLine($"OpenURL {url}");
}

public static class Debug
{
    public static void LogError(object message) => Console.WriteLine($"[Error] {message}");
}

public sealed class Camera : Behaviour
{
    public bool stereoEnabled { get; set; }
    /// <summary>
    /// Both stay identity unless set, where Unity derives them from the camera's field of view,
    /// size and aspect.
    /// </summary>
    public Matrix4x4 projectionMatrix { get; set; } = Matrix4x4.identity;
    public Matrix4x4 worldToCameraMatrix { get; set; } = Matrix4x4.identity;
}

/// <summary>
/// There are no shaders: a material's properties are the names it was made with, and a copy
/// takes them over with their values and keywords.
/// </summary>
public sealed class Material : Object
{
    private readonly Dictionary<string, object> properties;
    private readonly HashSet<string> keywords;

    public Material(params string[] shaderProperties)
    {
        properties = shaderProperties.ToDictionary(p => p, p => (object)null);
        keywords = new();
    }

    public Material(Material source)
    {
        properties = new(source.properties);
        keywords = new(source.keywords);
    }

    public bool HasProperty(string property) => properties.ContainsKey(property);
    public void EnableKeyword(string keyword) => keywords.Add(keyword);
    public void SetColor(string property, Color value) => Set(property, value);
    public void SetFloat(string property, float value) => Set(property, value);
    private void Set(string property, object value)
    {
        if (HasProperty(property)) properties[property] = value;
    }
}

public sealed class Sprite : Object { }

public sealed class Rigidbody : Component
{
    public float mass { get; set; } = 1f;
}

public sealed class CanvasGroup : Behaviour
{
    public float alpha { get; set; } = 1f;
    public bool interactable { get; set; } = true;
    public bool blocksRaycasts { get; set; } = true;
}

public enum TextAnchor { UpperRight }
