// Stand-in for the Unity engine; its assets are blank, named by their path or key.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
  public class Object
  {
    public virtual string name { get; set; }

    /// <summary>
    /// Only a null reference is false here, unlike Unity, where a destroyed object is false too.
    /// </summary>
    public static implicit operator bool(Object obj) => obj != null;

    // The engine calls Awake and Start by name, private ones too.
    internal static void SendMessage(object target, string method)
    {
      target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(target, null);
    }
  }

  public class GameObject : Object
  {
    readonly List<Component> components = new List<Component>();
    readonly GameObject[] children;
    public readonly Transform transform;

    /// <summary>
    /// The rest parameter takes child objects here; Unity's constructor takes component types to
    /// add.
    /// </summary>
    public GameObject(string name, params GameObject[] children)
    {
      this.name = name;
      this.children = children;
      transform = AddComponent<Transform>();
    }

    public T AddComponent<T>() where T : Component, new()
    {
      T component = new T { gameObject = this };
      components.Add(component);
      // Start runs at once here; Unity calls Awake inside AddComponent and Start later.
      SendMessage(component, "Start");
      return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public T[] GetComponentsInChildren<T>(bool includeInactive)
    {
      return components.OfType<T>().Concat(children.SelectMany(child => child.GetComponentsInChildren<T>(includeInactive))).ToArray();
    }
  }

  public class Component : Object
  {
    public GameObject gameObject { get; internal set; }
    public override string name => gameObject.name;
  }

  public class Transform : Component {}
  public class MonoBehaviour : Component {}
  public class Renderer : Component {}
  public class Material : Object
  {
    public Shader shader;
  }
  public class Shader : Object {}
  public class Mesh : Object {}
  public class Sprite : Object {}

  public class ScriptableObject : Object
  {
    public static T CreateInstance<T>() where T : ScriptableObject, new()
    {
      T instance = new T();
      SendMessage(instance, "Awake");
      return instance;
    }
  }

  // The bundle's file lists its asset paths; each asset is made on its first load.
  public class AssetBundle
  {
    readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

    public static AssetBundle LoadFromStream(Stream stream)
    {
      AssetBundle bundle = new AssetBundle();
      foreach (string path in new StreamReader(stream).ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        bundle.assets[path] = null;
      return bundle;
    }

    public T LoadAsset<T>(string path) where T : Object, new()
    {
      return assets.ContainsKey(path) ? (T)(assets[path] ??= new T { name = path }) : null;
    }
  }
}

namespace UnityEngine.Rendering
{
  public enum ShadowCastingMode { On }
}

namespace UnityEngine.AddressableAssets
{
  public static class Addressables
  {
    static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

    public static AsyncOperationHandle<T> LoadAssetAsync<T>(string key) where T : Object, new()
    {
      // An unknown key makes a new asset here; Addressables fails on it.
      return new AsyncOperationHandle<T> { result = (T)(assets.TryGetValue(key, out Object asset) ? asset : assets[key] = new T { name = key }) };
    }
  }

  public struct AsyncOperationHandle<T>
  {
    internal T result;

    public T WaitForCompletion() => result;
  }
}
