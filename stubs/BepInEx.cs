// Stand-in for BepInEx, the host that loads the plug-in: its attribute, base class, settings file and log.
namespace BepInEx
{
using System;
using BepInEx.Configuration;

/// <summary>
/// The name and version arguments are dropped here, whereas BepInEx keeps them on the attribute.
/// </summary>
public sealed class BepInPlugin : Attribute { public readonly string GUID; public BepInPlugin(string guid, string name, string version) => GUID = guid; }
public class BaseUnityPlugin : UnityEngine.MonoBehaviour
{
    public ConfigFile Config { get; }
    public LogSource Logger { get; } = new();
    protected BaseUnityPlugin() => Config = new ConfigFile(System.IO.Path.Combine("BepInEx", "config", ((BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin))).GUID + ".cfg"));
}
public sealed class LogSource { public void LogInfo(object message) => Console.WriteLine("[Info] " + message); public void LogError(object message) => Console.WriteLine("[Error] " + message); }
}
namespace BepInEx.Configuration
{
using System;
using System.Collections.Generic;
using System.Linq;

public sealed class ConfigFile
{
    readonly Dictionary<string, string> values = new();
    public ConfigFile(string path)
    {
        string section = "";
        if (System.IO.File.Exists(path)) foreach (string line in System.IO.File.ReadAllLines(path).Select(x => x.Trim()))
        {
            int eq = line.IndexOf('=');
            if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1].Trim();
            else if (eq > 0 && !line.StartsWith('#')) values[section + "." + line[..eq].Trim()] = line[(eq + 1)..].Trim();
        }
    }
    public ConfigEntry<T> Bind<T>(string section, string key, T value, string description) => Bind(section, key, value, new ConfigDescription(description));
    /// <summary>
    /// This stub only reads the file and never writes it, whereas BepInEx saves a newly bound
    /// entry's default to the file.
    /// </summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T value, ConfigDescription description)
    {
        if (values.TryGetValue(section + "." + key, out string text)) try { value = (T)Convert.ChangeType(text, typeof(T), System.Globalization.CultureInfo.InvariantCulture); } catch (SystemException) { }
        if (description.AcceptableValues is AcceptableValueRange<T> range) value = range.Clamp(value);
        return new ConfigEntry<T> { Value = value };
    }
}
public sealed class ConfigEntry<T> { public T Value; }
public sealed class ConfigDescription { public readonly object AcceptableValues; public ConfigDescription(string description, object acceptableValues = null) => AcceptableValues = acceptableValues; }
public sealed class AcceptableValueRange<T>
{
    readonly T min, max;
    public AcceptableValueRange(T min, T max) { this.min = min; this.max = max; }
    public T Clamp(T value) => Comparer<T>.Default.Compare(value, min) < 0 ? min : Comparer<T>.Default.Compare(value, max) > 0 ? max : value;
}
}
