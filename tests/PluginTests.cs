/*
 * xUnit tests of the plug-in: PluginHost starts it once and loads one CrocoBody, and all
 * PluginTests cases share that host as their class fixture. The skin checks read the controller
 * and skins array the host captured, not BodyCatalog.skins. ReportsWhyTheSkinIsNotAdded replaces
 * BodyCatalog.skins with broken bodies, reruns the plug-in's catalog callback and reads its log
 * from Console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace AcridDigimon.Tests
{
  // Starts the plug-in once, as BepInEx does, since its hooks are process-wide; then loads CrocoBody.
  public class PluginHost
  {
    public readonly ModelSkinController skinController;
    public readonly SkinDef[] catalogSkins;

    public PluginHost()
    {
      new GameObject("BepInEx_Manager").AddComponent<AcridDigimonPlugin>();
      GameObject body = Body("CrocoBody", true, "CrocoMesh", "CrocoSpineMesh");
      skinController = body.GetComponent<ModelLocator>().modelTransform.gameObject.GetComponent<ModelSkinController>();
      BodyCatalog.SetBodyPrefabs(new[] { body });
      catalogSkins = BodyCatalog.skins[0];
    }

    public static GameObject Body(string name, bool withSkinController, params string[] rendererNames)
    {
      // Each renderer name becomes a child object holding a Renderer, so the model's
      // GetComponentsInChildren<Renderer> yields them in the given order.
      GameObject model = new GameObject("mdlCroco", rendererNames.Select(rendererName => new GameObject(rendererName).AddComponent<Renderer>().gameObject).ToArray());
      if (withSkinController)
        model.AddComponent<ModelSkinController>().skins = new[] { new SkinDef { name = "skinCrocoDefault" } };
      GameObject body = new GameObject(name);
      body.AddComponent<ModelLocator>().modelTransform = model.transform;
      return body;
    }
  }

  public class PluginTests : IClassFixture<PluginHost>
  {
    readonly PluginHost host;

    public PluginTests(PluginHost host) => this.host = host;

    [Fact]
    public void AddsAcridSkinOnceTheCatalogIsReady()
    {
      SkinDef skin = host.skinController.skins.Last();
      Assert.Equal("AcridSkin", skin.name);
      Assert.Same(skin, host.catalogSkins.Last());
      Assert.Equal("GALNERIX_SKIN_ACRIDSKIN_NAME", skin.nameToken);
      Assert.Same(host.skinController.gameObject, skin.rootObject);
      Assert.Equal(@"Assets\SkinMods\AcridDigimon\Icons\AcridSkinIcon.png", skin.icon.name);
      Assert.Equal(new[] { "CrocoSpineMesh: Assets/Resources/Acrid/Armour.mat", "CrocoMesh: Assets/Resources/Acrid/Base.mat" },
        skin.rendererInfos.Select(info => $"{info.renderer.name}: {info.defaultMaterial.name}"));
      Assert.Equal(new[] { @"CrocoMesh: Assets\SkinMods\AcridDigimon\Meshes\CrocoMesh.mesh", @"CrocoSpineMesh: Assets\SkinMods\AcridDigimon\Meshes\Armour.mesh" },
        skin.meshReplacements.Select(replacement => $"{replacement.renderer.name}: {replacement.mesh.name}"));
      // Awake reads rendererInfos.Length on an unfilled SkinDef, so a bare CreateInstance still
      // throws once the plug-in is running.
      Assert.ThrowsAny<Exception>(() => ScriptableObject.CreateInstance<SkinDef>());
    }

    [Fact]
    public void BundleMaterialsGetTheGamesShader()
    {
      Shader shader = Addressables.LoadAssetAsync<Shader>("RoR2/Base/Shaders/HGStandard.shader").WaitForCompletion();
      // Addressables here returns one object per key, so Same holds only if the plug-in loaded the
      // shader by this key.
      Assert.All(host.skinController.skins.Last().rendererInfos, info => Assert.Same(shader, info.defaultMaterial.shader));
    }

    [Fact]
    public void NamesTheSkinWargreymonOverTheLanguageFile()
    {
      // A language built after the plug-in started: its own file says Acrid, yet the skin token
      // must read Wargreymon while other tokens keep the file's value.
      Language language = new Language(new Dictionary<string, string> { ["GALNERIX_SKIN_ACRIDSKIN_NAME"] = "Acrid", ["CROCO_BODY_NAME"] = "Acrid" });
      language.LoadStrings();
      Assert.Equal("Wargreymon", language.GetLocalizedStringByToken("GALNERIX_SKIN_ACRIDSKIN_NAME"));
      Assert.Equal("Acrid", language.GetLocalizedStringByToken("CROCO_BODY_NAME"));
    }

    [Fact]
    public void ReportsWhyTheSkinIsNotAdded()
    {
      Assert.Contains("because \"CrocoBody\" doesn't exist", LoadCatalog(PluginHost.Body("CommandoBody", true, "CrocoMesh", "CrocoSpineMesh")));
      Assert.Contains("doesn't have \"ModelSkinController\" component", LoadCatalog(PluginHost.Body("CrocoBody", false, "CrocoMesh", "CrocoSpineMesh")));
      // With only CrocoMesh, the model has one renderer, and the skin's renderer infos are what
      // the warning blames.
      Assert.Contains("Field causing issue: Renderer Infos", LoadCatalog(PluginHost.Body("CrocoBody", true, "CrocoMesh")));
      // The last reload's body had a controller with only its default skin, and it still holds one
      // skin, so nothing was added.
      Assert.Single(BodyCatalog.skins[0]);
    }

    // The catalog is made available once, so the plug-in's callback is run again by hand.
    static string LoadCatalog(GameObject body)
    {
      StringWriter log = new StringWriter();
      // The stub logger writes with Console.WriteLine, so redirecting Console captures the
      // plug-in's warnings and errors.
      Console.SetOut(log);
      BodyCatalog.SetBodyPrefabs(new[] { body });
      typeof(AcridDigimonPlugin).GetMethod("BodyCatalogInit", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
      return log.ToString();
    }
  }
}
