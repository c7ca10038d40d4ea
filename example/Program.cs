// The host's part: BepInEx starts the plug-in; the game loads CrocoBody and a language.
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

// Started before any body is loaded, so whatever it waits on is in place when SetBodyPrefabs makes
// the catalog available.
new GameObject("BepInEx_Manager").AddComponent<AcridDigimon.AcridDigimonPlugin>();

GameObject model = new GameObject("mdlCroco",
  new GameObject("CrocoMesh").AddComponent<Renderer>().gameObject,
  new GameObject("CrocoSpineMesh").AddComponent<Renderer>().gameObject);
// The default skin is the game's asset, not made through CreateInstance.
model.AddComponent<ModelSkinController>().skins = new[] { new SkinDef { name = "skinCrocoDefault", nameToken = "CROCO_SKIN_DEFAULT_NAME" } };
GameObject body = new GameObject("CrocoBody");
// SetBodyPrefabs reaches the skins only through this locator's model and its ModelSkinController.
body.AddComponent<ModelLocator>().modelTransform = model.transform;
BodyCatalog.SetBodyPrefabs(new[] { body });

Language language = new Language(new Dictionary<string, string> { ["CROCO_SKIN_DEFAULT_NAME"] = "Default", ["GALNERIX_SKIN_ACRIDSKIN_NAME"] = "Acrid" });
language.LoadStrings();

// FindBodyIndex is the body's position in the prefab array, 0 here, so this walks the one body's
// skins, default first.
foreach (SkinDef skin in BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(body)])
{
  Console.WriteLine($"{skin.name}: \"{language.GetLocalizedStringByToken(skin.nameToken)}\"");
  // The default skin sets neither array, so both are null and the ?? [] makes its loops empty.
  foreach (CharacterModel.RendererInfo info in skin.rendererInfos ?? [])
    Console.WriteLine($"  {info.renderer.name} on {info.defaultMaterial.name}, shader {info.defaultMaterial.shader.name}");
  foreach (SkinDef.MeshReplacement replacement in skin.meshReplacements ?? [])
    Console.WriteLine($"  {replacement.renderer.name} mesh replaced by {replacement.mesh.name}");
}
