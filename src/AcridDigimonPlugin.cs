/*
 * Adds a "Wargreymon" skin for the CrocoBody survivor using meshes, materials and an icon from an
 * asset bundle embedded in the assembly. Start loads the bundle, hooks Language.LoadStrings to
 * register the skin's name token, and gives the two bundle materials the game's HGStandard shader.
 * Once the body catalog is available, a SkinDef is built with SkinDef.Awake suppressed, appended
 * to the body model's ModelSkinController, and the body's entry in BodyCatalog.skins is replaced
 * with the new array. Start must assign the bundle before either of these steps reads it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;

using MonoMod.RuntimeDetour;
using MonoMod.RuntimeDetour.HookGen;

using BepInEx;

using RoR2;

using UnityEngine;
using UnityEngine.AddressableAssets;


namespace AcridDigimon
{
  [BepInPlugin("com.GalneRix.AcridDigimon", "AcridDigimon", "1.0.0")]
  public class AcridDigimonPlugin : BaseUnityPlugin
  {
    /// <summary>
    /// Collects each bundle material that LoadMaterialsWithReplacedShader gave the game shader.
    /// </summary>
    readonly static List<Material> materialsWithRoRShader = new List<Material>();
    /// <summary>
    /// Assigned once in Start, before ReplaceShaders and the catalog callback read it.
    /// </summary>
    static AssetBundle assetBundle = null;

    internal static AcridDigimonPlugin Instance
    {
      get;
      private set;
    }

    internal static BepInEx.Logging.ManualLogSource InstanceLogger
    {
      // Yields null until Start has set Instance, so logging through it only works after that.
      get => Instance?.Logger;
    }

    void Start()
    {
      Instance = this;

      // The stream is disposed as soon as the bundle is loaded from it.
      using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("AcridDigimon.galnerixacriddigimon"))
      {
        assetBundle = AssetBundle.LoadFromStream(stream);
      }

      // Body prefabs and the skins table are only read after the catalog is available, so the skin
      // is added in this callback rather than here.
      BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);

      HookEndpointManager.Add(typeof(Language).GetMethod("LoadStrings"), (Action<Action<Language>, Language>)LanguageLoadStrings);

      ReplaceShaders();
    }

    static void ReplaceShaders()
    {
      LoadMaterialsWithReplacedShader("RoR2/Base/Shaders/HGStandard.shader", 
        "Assets/Resources/Acrid/Armour.mat", 
        "Assets/Resources/Acrid/Base.mat"
      );
    }

    static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths)
    {
      // WaitForCompletion blocks until the shader has loaded, so each material below gets a loaded
      // shader.
      Shader shader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();

      foreach (string materialPath in materialPaths)
      {
        Material material = assetBundle.LoadAsset<Material>(materialPath);
        // LoadAsset returns null for a path not in the bundle, so a wrong path makes this line
        // throw.
        material.shader = shader;

        materialsWithRoRShader.Add(material);
      }
    }

    static void LanguageLoadStrings(Action<Language> orig, Language self)
    {
      // The original runs first so that the token set below is not overwritten by the loaded
      // strings.
      orig(self);

      self.SetStringByToken("GALNERIX_SKIN_ACRIDSKIN_NAME", "Wargreymon");
    }

    /// <summary>
    /// Never calls orig, so while this hook is installed the body of SkinDef.Awake is skipped.
    /// </summary>
    static void Nothing(Action<SkinDef> orig, SkinDef self) {}

    static void BodyCatalogInit()
    {
      //Disable SkinDef.Awake()
      MethodInfo minfo = typeof(SkinDef).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance);
      // The hook covers only CreateInstance in the method below; AddCrocoBodyAcridSkinSkin catches
      // its own exceptions, so the Remove after it is still reached.
      HookEndpointManager.Add(minfo, (Action<Action<SkinDef>, SkinDef>)Nothing);

      AddCrocoBodyAcridSkinSkin();

      HookEndpointManager.Remove(minfo, (Action<Action<SkinDef>, SkinDef>)Nothing);
    }

    static void AddCrocoBodyAcridSkinSkin()
    {
      const string bodyName = "CrocoBody";
      const string skinName = "AcridSkin";

      try
      {
        GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
        // Unity's bool conversion also treats a destroyed object as missing.
        if (!bodyPrefab)
        {
          InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin because \"{bodyName}\" doesn't exist");
          return;
        }

        ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
        if (!modelLocator)
        {
          InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"ModelLocator\" component");
          return;
        }

        GameObject modelObject = modelLocator.modelTransform.gameObject;
        ModelSkinController skinController = modelObject ? modelObject.GetComponent<ModelSkinController>() : null;
        if (!skinController)
        {
          InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"ModelSkinController\" component");
          return;
        }

        // Passing true also collects renderers on inactive children.
        Renderer[] renderers = modelObject.GetComponentsInChildren<Renderer>(true);
        SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();

        // Each field is set through TryCatchThrow so a failure is reported with that field's
        // label.
        TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\AcridDigimon\\Icons\\AcridSkinIcon.png"));
        
        skin.name = skinName;
        skin.nameToken = "GALNERIX_SKIN_ACRIDSKIN_NAME";
        skin.rootObject = modelObject;

        TryCatchThrow("Base Skins", () => skin.baseSkins = Array.Empty<SkinDef>());
        TryCatchThrow("Unlockable Name", () => skin.unlockableDef = null);
        TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>());

        TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new CharacterModel.RendererInfo[]
        {
          new CharacterModel.RendererInfo()
          {
            // First throws if no renderer has the given name; TryCatchThrow turns that into a
            // FieldException labelled "Renderer Infos".
            defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/Acrid/Armour.mat"),
            defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
            ignoreOverlays = false,
            renderer = renderers.First(r => r.name == "CrocoSpineMesh")
          },
          new CharacterModel.RendererInfo()
          {
            defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/Acrid/Base.mat"),
            defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
            ignoreOverlays = false,
            renderer = renderers.First(r => r.name == "CrocoMesh")
          }
        });

        TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new SkinDef.MeshReplacement[]
        {
          new SkinDef.MeshReplacement()
          {
            mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\AcridDigimon\\Meshes\\CrocoMesh.mesh"),
            renderer = renderers.First(r => r.name == "CrocoMesh")
          },
          new SkinDef.MeshReplacement()
          {
            mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\AcridDigimon\\Meshes\\Armour.mesh"),
            renderer = renderers.First(r => r.name == "CrocoSpineMesh")
          }
        });

        TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>());
        TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>());

        //Add the skin to skin controller
        Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
        // Resize copies the array, e.g. 3 skins become 4 and the new skin goes to index 3; the
        // grown array is then stored as this body's entry in BodyCatalog.skins.
        skinController.skins[skinController.skins.Length - 1] = skin;

        //Set skin controller's skins as new skins
        BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = skinController.skins;
      }
      catch(FieldException ex)
      {
        // Logs the failing field's label, then the exception that field raised.
        InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
        InstanceLogger.LogWarning($"Field causing issue: {ex.Message}");
        InstanceLogger.LogError(ex.InnerException);
      }
      catch(Exception ex)
      {
        // Catches failures outside TryCatchThrow, such as a missing modelTransform or the resize.
        InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
        InstanceLogger.LogError(ex);
      }
    }

    /// <summary>
    /// Marks a failure with the label of the field being set, kept in Message.
    /// </summary>
    class FieldException : Exception
    {
      public FieldException(string message, Exception innerException) : base(message, innerException)
      {
        
      }
    }

    /// <summary>
    /// Runs action and rethrows any exception as a FieldException labelled with message; a null
    /// action does nothing.
    /// </summary>
    static void TryCatchThrow(string message, Action action)
    {
      try
      {
        if(action != null)
          action.Invoke();
      }
      catch (Exception ex)
      {
        throw new FieldException(message, ex);
      }
    }
  }
}
