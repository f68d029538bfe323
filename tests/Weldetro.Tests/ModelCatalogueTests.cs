using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using weldetro;
using Xunit;
using AppState = WeldetroTypes.ApplicationState;

namespace Weldetro.Tests
{
	// Pick a model from the hangar or My Models, delete it, export and import it. Each test starts the
	// program afresh (new databases).
	public class ModelCatalogueTests : System.IDisposable
	{
		public ModelCatalogueTests() { Booted.For(GetType()); }

		public void Dispose()
		{
			FrameLoop.Reset();
		}

		static ApplicationManager app { get { return Booted.app; } }

		// A model's parts as the user's tables hold them (not the slots they sit in): each part's reference row and type,
		// and the count of its applied attribs.
		static string Parts(int modelId)
		{
			string query = "SELECT cm.ref_model_row_id, cm.config_type, (SELECT count(*) FROM attribs a WHERE a.configured_model_id = cm.id AND a.model_id = $id"
				+ " AND a.applied = 'true') FROM configured_models cm WHERE cm.lft BETWEEN (SELECT lft FROM configured_models WHERE id = $id) + 1"
				+ " AND (SELECT rght FROM configured_models WHERE id = $id) AND cm.config_type IS NOT NULL ORDER BY cm.lft";
			weldetro.json.query parts = NativeCore.CoreDatabase.Execute(query, new Dictionary<string, object> { { "$id", modelId } });
			return string.Join("; ", parts.rows.ConvertAll(r => string.Join(",", r.fieldPairs.ConvertAll(f => f.value))));
		}

		// The Heli's parts: its pinion, servo (with its horn), governor, gyro, weight, battery, motor mount, main blades,
		// canopy and boom.
		const string HeliParts = "3913,WBpinion,5; 3914,WBservo,7; 3918,WBservohorn,2; 3915,WBgovernor,6; 3916,WBflybarless,15; 3917,WBweight,3; "
			+ "3919,WBbattery,4; 3920,WBMotorMount,3; 3921,WBmainblades,3; 3922,WBcanopy,4; 3923,WBboom,3";

		// The hangar's Heli picked from the start menu is copied into the user's models and the workbench
		// loads the copy; My Models exports the copy, and its import opens the folder of the exports, where the file
		// is picked and imported as a second model with the same parts and virtual transmitter settings; a file that
		// is not a model adds nothing.
		[Fact]
		public void HangarModelIsCopiedAndLoadedAndMyModelsExportImportCopiesItsParts()
		{
			int copy = Booted.PickModel("Heli", "My Heli");
			Assert.Equal(copy, app.modelConfigId);
			Assert.Equal(Resources.Load<ModelSetupData>("data/Model/Heli").referenceId, app.modelReferenceId);
			Assert.Equal(copy.ToString(), Booted.Value("SELECT value FROM sim_states WHERE param = 'model_id'"));
			Assert.Equal(HeliParts, Parts(copy));

			ModelHangerDialog hangar = Booted.Hangar(1);
			MyModelsPanel myModels = Booted.Get<MyModelsPanel>(hangar, "m_MyModelsPanel");
			Assert.True(myModels.gameObject.activeInHierarchy);
			// The copy, beside the first run's model, each with its model's thumbnail.
			Assert.Equal(2, Booted.Icons(myModels).Count);
			Assert.All(Booted.Icons(myModels), i => Assert.Equal("Heli", i.thumb.sprite.name));
			// The type filters list only that type's models; All lists them again.
			Booted.Click(hangar, "Planes");
			Assert.Empty(Booted.Icons(myModels));
			Booted.Click(hangar, "All");
			Assert.Equal(2, Booted.Icons(myModels).Count);
			ModelIcon icon = Booted.Icons(myModels).Find(i => i.configModelId == copy);
			Booted.Click(icon);
			Booted.Click(myModels, "Export");

			Booted.Click(myModels, "Import");
			FileBrowserDialog files = UIManager.instance.fileBrowser;
			Assert.True(files.dialog.visible);
			uFileBrowser.FileBrowser browser = files.GetComponent<uFileBrowser.FileBrowser>();
			Assert.True(File.Exists(browser.AddressPath + "My Heli.mxp"));
			browser.FileName = "My Heli.mxp"; // the user's pick in the list
			Booted.Click(files, "OpenButtons/Open");
			Assert.Equal(3, Booted.Icons(myModels).Count);
			int imported = int.Parse(Booted.Value("SELECT max(id) FROM configured_models WHERE parent_id = 217"));
			Assert.NotEqual(copy, imported);
			Assert.Equal("My Heli", Booted.Value("SELECT name FROM configured_models WHERE id = $0", imported));
			Assert.Equal(Parts(copy), Parts(imported));
			string tx = "SELECT group_concat(param || '=' || value) FROM (SELECT * FROM virtual_tx WHERE model_id = $0 ORDER BY param)";
			Assert.Equal(95, Booted.Value(tx, copy).Split(',').Length);
			Assert.Equal(Booted.Value(tx, copy), Booted.Value(tx, imported));
			File.WriteAllText(browser.AddressPath + "Not a model.mxp", "Not a model");
			Booted.Click(myModels, "Import");
			browser.FileName = "Not a model.mxp";
			Booted.Click(files, "OpenButtons/Open");
			// Refused without a throw: no model is added.
			Assert.Equal(imported.ToString(), Booted.Value("SELECT max(id) FROM configured_models WHERE parent_id = 217"));
			Booted.Click(hangar, "Close");
			Assert.True(Booted.RunUntil(() => !hangar.dialog.visible, 10));
		}

		// At the workbench the hangar's pick adds a copy that the core loads; My Models then won't delete the model
		// in use, and deleting the other one takes its parts and attribs with it.
		[Fact]
		public void WorkbenchHangarLoadsNewCopyAndMyModelsDeletesOnlyTheModelNotInUse()
		{
			int old = Booted.PickModel("Heli", "Old Heli");
			int added = Booted.PickModel("Heli", "New Heli");
			Assert.Equal(added, app.modelConfigId);

			MyModelsPanel myModels = Booted.Get<MyModelsPanel>(Booted.Hangar(1), "m_MyModelsPanel");
			Button delete = Booted.Get<Button>(myModels, "m_DeleteButton");
			Booted.Click(Booted.Icons(myModels).Find(i => i.configModelId == added));
			Assert.False(delete.interactable);
			Booted.Click(Booted.Icons(myModels).Find(i => i.configModelId == old));
			Assert.True(delete.interactable);
			Booted.Click(delete);

			Assert.Null(Booted.Icons(myModels).Find(i => i.configModelId == old));
			Assert.NotNull(Booted.Icons(myModels).Find(i => i.configModelId == added));
			Assert.Equal("0", Booted.Value("SELECT count(*) FROM configured_models WHERE parent_id = $0", old));
			Assert.Equal("0", Booted.Value("SELECT count(*) FROM attribs WHERE model_id = $0", old));
			Assert.Equal("0", Booted.Value("SELECT count(*) FROM virtual_tx WHERE model_id = $0", old));
			Assert.Equal(HeliParts, Parts(added));
		}
	}
}
