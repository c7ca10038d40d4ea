// Stand-in for the game's RoR2 types that the plug-in uses.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
  public enum BodyIndex {}

  public class ResourceAvailability
  {
    bool available;
    Action onAvailable;

    public void CallWhenAvailable(Action callback)
    {
      if (available)
        callback();
      else
        onAvailable += callback;
    }

    public void MakeAvailable()
    {
      available = true;
      onAvailable?.Invoke();
      onAvailable = null;
    }
  }

  public static class BodyCatalog
  {
    public static readonly ResourceAvailability availability = new ResourceAvailability();
    public static SkinDef[][] skins;
    static GameObject[] bodyPrefabs;

    // The game loads its body prefabs with this, taking each body's skins from its model.
    public static void SetBodyPrefabs(GameObject[] newBodyPrefabs)
    {
      bodyPrefabs = newBodyPrefabs;
      skins = bodyPrefabs.Select(body => body.GetComponent<ModelLocator>()?.modelTransform.gameObject.GetComponent<ModelSkinController>()?.skins ?? Array.Empty<SkinDef>()).ToArray();
      availability.MakeAvailable();
    }

    public static GameObject FindBodyPrefab(string bodyName) => bodyPrefabs.FirstOrDefault(body => body.name == bodyName);

    public static BodyIndex FindBodyIndex(GameObject bodyPrefab) => (BodyIndex)Array.IndexOf(bodyPrefabs, bodyPrefab);
  }

  public class ModelLocator : Component
  {
    public Transform modelTransform;
  }

  public class ModelSkinController : Component
  {
    public SkinDef[] skins;
  }

  public class CharacterModel
  {
    public struct RendererInfo
    {
      public Material defaultMaterial;
      public UnityEngine.Rendering.ShadowCastingMode defaultShadowCastingMode;
      public bool ignoreOverlays;
      public Renderer renderer;
    }
  }

  public class UnlockableDef : ScriptableObject {}

  public class SkinDef : ScriptableObject
  {
    /// <summary>
    /// These three structs are empty in this stub; the game's carry fields for what each one
    /// replaces or activates.
    /// </summary>
    public struct GameObjectActivation {}
    public struct MinionSkinReplacement {}
    public struct ProjectileGhostReplacement {}
    public struct MeshReplacement
    {
      public Mesh mesh;
      public Renderer renderer;
    }

    public Sprite icon;
    public string nameToken;
    public GameObject rootObject;
    public SkinDef[] baseSkins;
    public UnlockableDef unlockableDef;
    public GameObjectActivation[] gameObjectActivations;
    public CharacterModel.RendererInfo[] rendererInfos;
    public MeshReplacement[] meshReplacements;
    public MinionSkinReplacement[] minionSkinReplacements;
    public ProjectileGhostReplacement[] projectileGhostReplacements;
    int bakedCount;

    // Bakes the skin from its fields, so it throws on an instance whose fields are not filled yet.
    void Awake() => bakedCount = rendererInfos.Length + meshReplacements.Length;
  }

  public class Language
  {
    readonly Dictionary<string, string> fileStrings;
    readonly Dictionary<string, string> strings = new Dictionary<string, string>();

    public Language(Dictionary<string, string> fileStrings) => this.fileStrings = fileStrings;

    public void LoadStrings()
    {
      foreach (KeyValuePair<string, string> fileString in fileStrings)
        strings[fileString.Key] = fileString.Value;
    }

    public void SetStringByToken(string token, string localizedString) => strings[token] = localizedString;

    /// <summary>
    /// An unknown token throws KeyNotFoundException in this stub, unlike the game, which falls back
    /// to returning the token itself.
    /// </summary>
    public string GetLocalizedStringByToken(string token) => strings[token];
  }
}
