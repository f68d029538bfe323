// The boot scene's part for art: the models', sceneries' and pictures' bundles and the sceneries' scenes are art
// that is not in this repository. The install holds a blank placeholder file for each bundle that the shipped data
// names; an asset asked of a bundle is a blank placeholder that holds only the project's own scripts that the code
// reads there. Also the file dialog's browser.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using weldetro;

public static partial class Boot
{
	// The picture bundles the code opens (LoadingManager, the scene editor).
	static readonly string[] s_PictureBundles = { "thumbs_scenery", "thumbs_models", "thumbs_components", "wallpapers", "editor_thumbs" };

	// The parts' bundles, one per kind of part, that the workbench opens (LoadingManager.LoadAllComponentBundles, as
	// components_<kind>.<platform>); the parts' meshes are art.
	static readonly string[] s_ComponentBundles = { "Batteries", "Blades", "Bodyshells", "Boom", "Canopies", "Engines", "ESC", "Fuselages",
		"Glowschemes", "Governor", "Gyros", "Horns", "Lipos", "Motors", "Mufflers", "Nimh", "Paddles", "Props", "rx", "Servos", "Skids",
		"Spinners", "TailBlades", "TailFin", "Weights" };

	// The Heli's tail rig: a blank node for each actor and anchor of its joints (its shipped object_attributes; the
	// servo is its part's node), which the model tools' rig finds by name (ModelRig).
	static readonly string[] s_HeliTailRig = { "TailLink", "ServoHornAnchor", "TailLinkAnchor", "TailGrip", "GripAnchor0", "GripAnchor1",
		"TailSlider", "TailFork", "ForkLink0Anchor0", "ForkLink0Anchor1", "ForkLink1Anchor0", "ForkLink1Anchor1", "HolderLink1Anchor0",
		"HolderLink1Anchor1", "HolderLink0Anchor0", "HolderLink0Anchor1" };

	// The placeholders that the scene's parts hand in, by bundle and asset name ("editor_data/Gate").
	static Dictionary<string, UnityEngine.Object> s_BundleAssets;

	static void Art()
	{
		List<string> bundles = new List<string>(s_PictureBundles);
		// The shaders' bundle, opened at start (LoadingManager.LoadShadersBundle); its shaders are art.
		bundles.Add("shaders");
		foreach (string kind in s_ComponentBundles)
			bundles.Add("components_" + kind.ToLower() + "." + Util.GetBundleExtension());
		// A fuel part's bundle, which a part change opens by its kind (Model.GetBundleType) and the workbench does not.
		bundles.Add("components_fueltank." + Util.GetBundleExtension());
		foreach (string key in s_BundleAssets.Keys)
			bundles.Add(key.Substring(0, key.IndexOf('/')));
		foreach (string name in s_App.modelsSetupData)
			bundles.Add(ModelPrefabName(Resources.Load<ModelSetupData>("data/Model/" + name)).ToLower() + "." + Util.GetBundleExtension());
		SceneryManager scenery = BootManager<SceneryManager>();
		List<SceneSetup> sceneries = (List<SceneSetup>)Field(scenery, "m_Sceneries").GetValue(scenery);
		foreach (SceneSetup setup in sceneries)
			if (!string.IsNullOrEmpty(setup.assetBundle))
				bundles.Add(setup.assetBundle);
		foreach (string bundle in bundles)
			File.WriteAllBytes(Path.Combine(Application.streamingAssetsPath, bundle), new byte[0]);

		AssetBundle.placeholder = Asset;
		SceneManager.content = scene =>
		{
			SceneSetup setup = sceneries.Find(s => s.sceneName == scene.name);
			if (setup != null)
				SceneryContent(setup);
		};
		s_UI.fileBrowser.gameObject.AddComponent<uFileBrowser.FileBrowser>();
	}

	// A model's prefab is named as its resource (Models/Heli: Heli.prefab in the bundle heli.<platform>).
	static string ModelPrefabName(ModelSetupData setup)
	{
		return Path.GetFileNameWithoutExtension(setup.resourceName);
	}

	static UnityEngine.Object Asset(string bundle, string name, Type type)
	{
		UnityEngine.Object asset;
		if (s_BundleAssets.TryGetValue(bundle + "/" + name, out asset))
			return asset;
		if (type == typeof(Sprite))
			return new Sprite { name = name };
		if (type == typeof(Texture2D))
			return new Texture2D(1, 1) { name = name };
		if (type == typeof(Shader))
			return new Shader { name = name };
		if (type == typeof(GameObject))
			return ModelPrefab(name);
		return null;
	}

	// A shipped model's prefab: the model's own scripts as the editor makes the prefab, its Model with the model's
	// set-up and with its parts made from the model's reference rows (Model.SetupComponentsFromDB), each on a blank
	// node with the Selectable that the editor adds. Made once.
	static GameObject ModelPrefab(string assetName)
	{
		foreach (string name in s_App.modelsSetupData)
		{
			ModelSetupData setup = Resources.Load<ModelSetupData>("data/Model/" + name);
			string prefabName = ModelPrefabName(setup);
			if (!string.Equals(prefabName + ".prefab", assetName, StringComparison.OrdinalIgnoreCase))
				continue;
			Transform made = s_Prefabs.transform.Find(prefabName);
			if (made)
				return made.gameObject;
			GameObject prefab = Child(s_Prefabs, prefabName);
			Model model = Serialized(prefab.AddComponent<Model>());
			// Unity's serializer makes the canopy, a serializable class, an empty one; a canopy row replaces it.
			model.canopy = new CanopyComponent();
			prefab.AddComponent<Selectable>();
			model.modelId = setup.referenceId;
			model.referenceModelSetupData = setup;
			model.modelType = setup.modelType;
			model.SetupComponentsFromDB();
			// A helicopter's turning bodies, which its model finds by name and poses from the core (the main rotor's
			// head, which carries its sound).
			if (model.modelType == Model.ModelType.E_MODEL_TYPE_HELICOPTER)
				foreach (string node in new[] { "RotatingGraphics", "TailRotor" })
					Child(prefab, node, typeof(Selectable));
			// A blank node for each part, where its mesh would be, which the part then finds; a plane's stand under its
			// Model node, where the model tools' plane rig reads them by name (ModelRig.CreateRig).
			GameObject parts = model.modelType == Model.ModelType.E_MODEL_TYPE_PLANE ? Child(prefab, "Model", typeof(Selectable)) : prefab;
			foreach (ModelComponent part in model.GetComponents())
				if (part != null && !string.IsNullOrEmpty(part.gameObjectName) && !parts.transform.Find(part.gameObjectName))
				{
					Child(parts, part.gameObjectName, typeof(Selectable));
					part.Setup();
				}
			// The nodes that a hue preset colours (a heli's canopy and boom), each with a blank renderer and material.
			foreach (GameObject node in model.GetHueObjects())
				node.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = node.name };
			if (model.modelType == Model.ModelType.E_MODEL_TYPE_CAR)
				CarParts(model);
			// A multirotor's controller, which the editor's set-up of its prefab adds (it plays the drone's sound).
			if (model.modelType == Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR)
			{
				model.multiRotorCtrl = new MultiRotorCtrl();
				model.multiRotorCtrl.owner = model;
				model.multiRotorCtrl.Setup();
			}
			// A rotor's spinning disc: the node its rotor finds by name.
			foreach (RotorComponent rotor in model.rotors)
			{
				foreach (string node in rotor.m_DynamicObjectReferences)
					Child(prefab, node, typeof(Selectable));
				rotor.Setup();
			}
			if (prefabName == "Heli")
				foreach (string node in s_HeliTailRig)
					Child(prefab, node, typeof(Selectable));
			// Its sound emitters (a car's engine, the crash sound), as the prefab's editor set-up makes them.
			model.SetupSound();
			// Each part's Selectable names the part and its row, as the prefab holds it (as a part put in is labelled).
			foreach (ModelComponent part in model.GetComponents())
			{
				GameObject node = part != null ? part.GetGameObject() : null;
				Selectable selectable = node ? node.GetComponent<Selectable>() : null;
				if (selectable)
				{
					selectable.objectReference = node.name;
					selectable.componentConfigId = part.configId;
				}
			}
			return prefab;
		}
		return null;
	}

	// A scenery's scene: its Scenery with the scenery's set-up, where the model starts, and a race track's circuit.
	static void SceneryContent(SceneSetup setup)
	{
		Scenery scenery = Serialized(new GameObject("Scenery").AddComponent<Scenery>());
		scenery.m_Data = setup;
		scenery.m_Is3d = setup.sceneType == Scenery.ESceneType.ESCENE_TYPE_3D;
		ModelStart start = Serialized(new GameObject("ModelStart").AddComponent<ModelStart>());
		start.m_DefaultStartPosition = Child(start.gameObject, "StartPosition");
		start.m_StartPositions = new[] { start.m_DefaultStartPosition };
		if (setup.isRaceTrack)
			RaceCircuit();
	}

	// A component as a scene or prefab holds it: Unity's serializer leaves no serialized array or list null.
	static T Serialized<T>(T component) where T : Component
	{
		for (Type t = component.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (f.GetValue(component) == null && (f.FieldType.IsArray || f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)))
					f.SetValue(component, Activator.CreateInstance(f.FieldType, 0));
		return component;
	}
}
