// Stand-in for the Unity engine (UnityEngine): only the members the plug-in, its example and tests call.
namespace UnityEngine.Rendering { public enum GraphicsDeviceType { Vulkan, Null } }
namespace UnityEngine
{
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

public class Object
{
    bool dead;
    public virtual string name { get; set; }
    static Object Live(Object o) => o is { dead: false } ? o : null;
    public static implicit operator bool(Object o) => Live(o) is not null;
    public static bool operator ==(Object a, Object b) => ReferenceEquals(Live(a), Live(b));
    public static bool operator !=(Object a, Object b) => !(a == b);
    internal Object Copy() => (Object)MemberwiseClone();
    /// <summary>
    /// Unlike Unity, the copy keeps the original name without "(Clone)", shares reference fields
    /// with the original's components and never has Awake called on them.
    /// </summary>
    public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays) => original.Clone(parent);
    /// <summary>
    /// Marks the object dead at once, where Unity waits until the end of the frame.
    /// </summary>
    public static void Destroy(Object o) => o.dead = true;
    public static void DontDestroyOnLoad(Object o) { }
}
public class GameObject : Object
{
    readonly List<Component> components = new(), asleep = new(); bool active = true;
    public Transform transform { get; }
    public GameObject(string name) { this.name = name; transform = new Transform { gameObject = this }; }
    public void SetActive(bool value) { active = value; if (!value) return; Component[] waking = asleep.ToArray(); asleep.Clear(); foreach (Component c in waking) Wake(c); }
    public T AddComponent<T>() where T : Component, new() { T c = new T { gameObject = this }; components.Add(c); if (active) Wake(c); else asleep.Add(c); return c; }
    static void Wake(Component c) => c.GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null);
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    /// <summary>
    /// includeInactive is ignored, so inactive children are always searched.
    /// </summary>
    public T[] GetComponentsInChildren<T>(bool includeInactive) => components.OfType<T>().Concat(transform.children.SelectMany(t => t.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
    internal GameObject Clone(Transform parent)
    {
        GameObject g = new GameObject(name) { active = active }; g.transform.parent = parent;
        foreach (Component c in components) { Component k = (Component)c.Copy(); k.gameObject = g; g.components.Add(k); }
        foreach (Transform t in transform.children.ToArray()) t.gameObject.Clone(g.transform);
        return g;
    }
}
public class Component : Object { public GameObject gameObject { get; internal set; } public override string name { get => gameObject.name; set => gameObject.name = value; } }
public class Transform : Component
{
    Transform up; internal readonly List<Transform> children = new();
    /// <summary>
    /// Setting the parent does not remove this transform from the old parent's children, and null
    /// throws here, although Unity allows it.
    /// </summary>
    public Transform parent { get => up; set { up = value; value.children.Add(this); } }
}
public class MonoBehaviour : Component { }
public class ScriptableObject : Object { public static T CreateInstance<T>() where T : ScriptableObject, new() => new T(); }
public class Renderer : Component { Material[] materials = new Material[0]; public Material[] sharedMaterials { get => (Material[])materials.Clone(); set => materials = (Material[])value.Clone(); } }
public class ParticleSystemRenderer : Renderer { }
public class Material : Object
{
    readonly Dictionary<string, Color> colours = new();
    public Material(Material source = null) { if (source) colours = new(source.colours); }
    public bool HasProperty(string property) => colours.ContainsKey(property);
    public void SetColor(string property, Color value) => colours[property] = value;
    public Color GetColor(string property) => colours[property];
}
public record struct Color(float r, float g, float b, float a = 1) { public float grayscale => .299f * r + .587f * g + .114f * b; public float maxColorComponent => Math.Max(r, Math.Max(g, b)); }
public static class ColorUtility
{
    public static bool TryParseHtmlString(string html, out Color colour)
    {
        colour = default;
        // Accepts only #RRGGBB and #RRGGBBAA, while Unity also reads #RGB, #RGBA and colour names
        // such as red.
        if (html is not { Length: 7 or 9 } || html[0] != '#' || !uint.TryParse(html[1..], System.Globalization.NumberStyles.AllowHexSpecifier, null, out uint v)) return false;
        if (html.Length == 7) v = v << 8 | 255;
        colour = new Color((v >> 24) / 255f, (v >> 16 & 255) / 255f, (v >> 8 & 255) / 255f, (v & 255) / 255f); return true;
    }
}
public record struct Vector2(float x, float y) { public static Vector2 operator *(Vector2 v, float f) => new(v.x * f, v.y * f); public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y); }
public struct Vector3 { }
public record struct Rect(float x, float y, float width, float height);
public static class Mathf { public static int RoundToInt(float f) => (int)Math.Round(f); }
public enum TextureFormat { RGBA32 }
public enum RenderTextureFormat { ARGB32 }
public enum TextureWrapMode { Clamp }
public class Texture : Object { public int width, height; public TextureWrapMode wrapMode; internal Color[] pixels; }
public class Texture2D : Texture
{
    public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; pixels = new Color[width * height]; }
    public Color[] GetPixels() => (Color[])pixels.Clone();
    public void SetPixels(Color[] colours) => pixels = (Color[])colours.Clone();
    public void Apply() { }
    public void ReadPixels(Rect source, int x, int y)
    { RenderTexture a = RenderTexture.active; for (int j = 0; j < (int)source.height; j++) for (int i = 0; i < (int)source.width; i++) pixels[(y + j) * width + x + i] = a.pixels[((int)source.y + j) * a.width + (int)source.x + i]; }
}
public class RenderTexture : Texture
{
    public static RenderTexture active;
    public static RenderTexture GetTemporary(int width, int height, int depth, RenderTextureFormat format) => new RenderTexture { width = width, height = height, pixels = new Color[width * height] };
    public static void ReleaseTemporary(RenderTexture t) => Destroy(t);
}
/// <summary>
/// Replaces dest's pixels with the source's without scaling and leaves dest's width and height as
/// they were, while Unity scales the image to the destination.
/// </summary>
public static class Graphics { public static void Blit(Texture source, RenderTexture dest) => dest.pixels = (Color[])source.pixels.Clone(); }
public static class SystemInfo { public static Rendering.GraphicsDeviceType graphicsDeviceType; }
public class Sprite : Object
{
    public Texture2D texture; public Rect rect; public Vector2 pivot; public float pixelsPerUnit; public Vector2[] vertices = new Vector2[4], uv = new Vector2[4]; public ushort[] triangles = { 0, 1, 2, 2, 1, 3 };
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
    {
        Sprite s = new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
        for (int i = 0; i < 4; i++)
        {
            float x = i % 2 * rect.width, y = i / 2 * rect.height;
            s.vertices[i] = new Vector2((x - s.pivot.x) / pixelsPerUnit, (y - s.pivot.y) / pixelsPerUnit); s.uv[i] = new Vector2((rect.x + x) / texture.width, (rect.y + y) / texture.height);
        }
        return s;
    }
}
}
