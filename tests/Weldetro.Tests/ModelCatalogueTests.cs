using System.Collections.Generic;
using System.IO;
using NativeCore;
using UnityEngine;
using UnityEngine.UI;
using weldetro;
using Xunit;
using AppState = WeldetroTypes.ApplicationState;

namespace Weldetro.Tests
{
	// Job 21: pick a model from the hangar or My Models, delete it, export and import it. Each test starts the
	// program afresh (new databases).
	public class ModelCatalogueTests : System.IDisposable
	{
		public ModelCatalogueTests() { Booted.For(GetType()); }

		public void Dispose()
		{
			FrameLoop.Reset();
		}

		static ApplicationManager app { get { return Booted.app; } }

		static void Set(object target, string name, object value)
		{
			Boot.Field(target, name).SetValue(target, value);
		}

		static T Make<T>(string name, GameObject parent) where T : Component
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			return go.AddComponent<T>();
		}

		static string Value(string query)
		{
			weldetro.json.query q = app.ExecuteQuery(query);
			return q.rows.Count == 0 ? null : q.rows[0].fieldPairs[0].value;
		}

		/// <summary>
		/// A hangar panel as the scene holds it (icon prefab, scroll content, buttons, name field), made inactive and
		/// shown, so that it lists its models as it does when opened.
		/// </summary>
		static T Panel<T>(string name) where T : ModelHangerPanel
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			T panel = go.AddComponent<T>();
			GameObject prefab = new GameObject("ModelIcon");
			prefab.SetActive(false);
			prefab.transform.SetParent(go.transform, false);
			ModelIcon icon = prefab.AddComponent<ModelIcon>();
			Set(icon, "m_HighlightImage", prefab.AddComponent<Image>());
			Set(icon, "m_SceneNameText", Make<Text>("Name", prefab));
			Set(panel, "m_ItemPrefab", prefab);
			Set(panel, "m_ScrollContent", new GameObject("Content"));
			Set(panel, "m_ModelNameText", Make<InputField>("ModelName", go));
			Set(panel, "m_WorkbenchButton", Make<Button>("Workbench", go));
			Set(panel, "m_FlyButton", Make<Button>("Fly", go));
			if (panel is MyModelsPanel)
				Set(panel, "m_DeleteButton", Make<Button>("Delete", go));
			Set(panel, "m_FlyText", Make<Text>("Fly", go));
			Set(panel, "m_DriveText", Make<Text>("Drive", go));
			go.SetActive(true);
			return panel;
		}

		static List<ModelIcon> Icons(ModelHangerPanel panel)
		{
			return (List<ModelIcon>)Boot.Field(panel, "m_ModelIcons").GetValue(panel);
		}

		/// <summary>
		/// From the start menu, the hangar's Heli (reference 50, here with a pinion part) is picked under the given
		/// name and the workbench is opened with it. Returns the id of the user's copy.
		/// </summary>
		static int PickHangarHeli(string name)
		{
			ApplicationManager a = app;
			a.ExecuteQuery("UPDATE refdb.configured_models SET rght = 4 WHERE id = 50");
			a.ExecuteQuery("INSERT INTO refdb.configured_models (id, parent_id, lft, rght, name, config_type, ref_component_id, scenenode) VALUES (51, 50, 2, 3, 'Pinion', 'WBpinion', '7001', 'Pinion')");
			a.ExecuteQuery("INSERT INTO refdb.attribs (title, value, ref_component_id, model_id, configured_model_id, applied) VALUES ('FlEqPinionGearTeeth', '13', '7001', 50, 51, 'true')");

			ModelSelectPanel models = Panel<ModelSelectPanel>("ModelSelectPanel");
			ModelHangerDialog hangar = UIManager.instance.modelHanger;
			InputField nameField = Make<InputField>("ModelName", hangar.gameObject);
			Set(hangar, "m_ModelNameText", nameField);
			Icons(models)[0].ClickIcon();
			nameField.text = name;
			hangar.ClickSelectModelWB();
			Assert.True(Booted.RunUntil(() => a.applicationState == AppState.WELDETRO_STATE_WORK_BENCH && a.isSceneReady
				&& LoadingManager.instance.loadingState == LoadingManager.LoadingState.None, 1200));
			Object.Destroy(models.gameObject);
			return int.Parse(Value("SELECT id FROM configured_models WHERE ref_model_row_id = 50 AND name = '" + name + "'"));
		}

		// A model's parts as the user's tables hold them: each part's reference row, type and applied attribs.
		static string Parts(int modelId)
		{
			return string.Join("; ", app.ExecuteQuery("SELECT cm.ref_model_row_id, cm.config_type, cm.scenenode, a.title, a.value FROM configured_models cm "
				+ "LEFT JOIN attribs a ON a.configured_model_id = cm.id AND a.model_id = " + modelId + " WHERE cm.lft BETWEEN (SELECT lft FROM configured_models WHERE id = "
				+ modelId + ") AND (SELECT rght FROM configured_models WHERE id = " + modelId + ") ORDER BY cm.lft").rows.ConvertAll(r => string.Join(",", r.fieldPairs.ConvertAll(f => f.value))));
		}

		// Job 21: the hangar's Heli picked from the start menu is copied into the user's models and the workbench
		// loads the copy; My Models exports the copy and imports the file as a second model with the same parts.
		[Fact]
		public void HangarModelIsCopiedAndLoadedAndMyModelsExportImportCopiesItsParts()
		{
			int copy = PickHangarHeli("My Heli");
			Assert.Equal(copy, app.modelConfigId);
			Assert.Equal(50, app.modelReferenceId);
			Assert.Equal(copy.ToString(), Value("SELECT value FROM sim_states WHERE param = 'model_id'"));
			Assert.Equal("50,,,hue_data,{\"hueObjectData\":[]}; 51,WBpinion,Pinion,FlEqPinionGearTeeth,13", Parts(copy));

			MyModelsPanel myModels = Panel<MyModelsPanel>("MyModelsPanel");
			ModelIcon icon = Assert.Single(Icons(myModels));
			Assert.Equal(copy, icon.configModelId);
			icon.ClickIcon();
			myModels.ClickModelIcon(icon); // as the hangar hands the click on
			myModels.ClickExport();
			string file = Path.GetFullPath(Path.Combine(CoreDatabase.userDataFolder, "Exports", "My Heli.mxp"));
			Assert.True(File.Exists(file));

			myModels.ClickFileDialogSubmit(file);
			Assert.Equal(2, Icons(myModels).Count);
			int imported = int.Parse(Value("SELECT max(id) FROM configured_models WHERE parent_id = 217"));
			Assert.NotEqual(copy, imported);
			Assert.Equal("My Heli", Value("SELECT name FROM configured_models WHERE id = " + imported));
			Assert.Equal(Parts(copy), Parts(imported));
			Object.Destroy(myModels.gameObject);
		}

		// In the workbench the hangar's select adds a copy that the core loads at once; My Models then won't delete
		// the model in use, and deleting the other one takes its parts and attribs with it.
		[Fact]
		public void WorkbenchHangarLoadsNewCopyAndMyModelsDeletesOnlyTheModelNotInUse()
		{
			int old = PickHangarHeli("Old Heli");
			ModelSelectPanel models = Panel<ModelSelectPanel>("ModelSelectPanel");
			Icons(models)[0].ClickIcon();
			((InputField)Boot.Field(models, "m_ModelNameText").GetValue(models)).text = "New Heli";
			models.ClickSelectModel();
			int added = int.Parse(Value("SELECT id FROM configured_models WHERE name = 'New Heli'"));
			Assert.True(Booted.RunUntil(() => app.modelConfigId == added, 10));

			MyModelsPanel myModels = Panel<MyModelsPanel>("MyModelsPanel");
			Button delete = (Button)Boot.Field(myModels, "m_DeleteButton").GetValue(myModels);
			ModelIcon inUse = Icons(myModels).Find(i => i.configModelId == added), other = Icons(myModels).Find(i => i.configModelId == old);
			myModels.ClickModelIcon(inUse);
			Assert.False(delete.interactable);
			myModels.ClickModelIcon(other);
			Assert.True(delete.interactable);
			myModels.ClickDelete();

			Assert.Equal(added, Assert.Single(Icons(myModels)).configModelId);
			Assert.Equal("0", Value("SELECT count(*) FROM configured_models WHERE ref_model_row_id = 51 AND parent_id = " + old));
			Assert.Equal("0", Value("SELECT count(*) FROM attribs WHERE model_id = " + old));
			Assert.Equal("50,,,,; 51,WBpinion,Pinion,FlEqPinionGearTeeth,13", Parts(added));
			Object.Destroy(models.gameObject);
			Object.Destroy(myModels.gameObject);
		}
	}
}
