// Stand-in for the BepInEx loader: the plug-in attribute, the plug-in base class and its logger.
using System;
using System.Reflection;

namespace BepInEx
{
  public class BepInPlugin : Attribute
  {
    public string Name { get; }

    /// <summary>
    /// GUID and Version are dropped in this stub, unlike BepInEx, which keeps all three.
    /// </summary>
    public BepInPlugin(string GUID, string Name, string Version) => this.Name = Name;
  }

  public class BaseUnityPlugin : UnityEngine.MonoBehaviour
  {
    protected Logging.ManualLogSource Logger { get; }

    protected BaseUnityPlugin() => Logger = new Logging.ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
  }
}

namespace BepInEx.Logging
{
  public class ManualLogSource
  {
    readonly string sourceName;

    public ManualLogSource(string sourceName) => this.sourceName = sourceName;

    public void LogWarning(object data) => Console.WriteLine($"[Warning:{sourceName}] {data}");

    public void LogError(object data) => Console.WriteLine($"[Error:{sourceName}] {data}");
  }
}
