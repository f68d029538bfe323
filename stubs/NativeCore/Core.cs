// Stand-in for the simulator's native core (not in this repository): its lifecycle, its application state machine and the events it sends back.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NativeCore
{
	/// <summary>
	/// The core's side of PluginManager. Events from the game arrive in PostPluginEvent; what the core
	/// says back goes through the callback registered with SetPluginCallback, keyed by the hash of the
	/// event name (Util.hashInt), with a PluginEvent as JSON. The application state machine lives
	/// here: going to the workbench, to a scenery or to the menu changes the state and sends the
	/// state-change event; createModel (and selectModel at the workbench or in flight) is answered
	/// with the load-model event built from the model's rows in the database; addModel (and a first
	/// run's setDefaultModel) copies a reference model into the user's models; a part change is answered
	/// with the part's component data (componentSwap), an applied response mode is kept on the model, and the model's pitch
	/// gauges are shown or hidden and its canopy is toggled as asked.
	/// </summary>
	internal static class Core
	{
		// Names of the events the core sends. The game registers its handlers under these names
		// (ApplicationManager.m_EventMap, keyed by Util.hashInt of the name).
		internal const string EventApplicationFSM = "applicationFSM";
		internal const string EventLoadModel = "loadModel";
		internal const string EventLoadModelEnd = "loadModelEnd";
		internal const string EventModelFSM = "modelFSM";
		internal const string EventLoadSceneryComplete = "loadSceneryComplete";
		internal const string EventQueryResult = "queryResult";

		internal const string NoResultTag = "NoResult";

		// WeldetroTypes.ApplicationState and Model.ModelStates, by number (the core and the game share
		// the numbering).
		internal const int StateInitialising = 0;
		internal const int StateStartMenu = 1;
		internal const int StateWorkBench = 6;
		internal const int StateFlight = 7;
		internal const int ModelStateReady = 1;
		internal const int ModelSubStateNormal = 1;

		// Function pointers the game registers: void (int eventHash, const char* json).
		static IntPtr s_Callback;
		static IntPtr s_CallbackRet;
		static string s_Result = string.Empty;

		internal static bool isCreated;
		internal static bool isLoaded;
		internal static int applicationState = StateInitialising;
		internal static string systemSettingsJson = string.Empty;

		// The transmitter data the core flies with: each receiver channel's axis (cmap) and reverse, and its calibration
		// (offset, multiplier, low and high multipliers), from the rx_map rows of one model type (the created model's), read
		// again when the game says the map changed.
		static string s_TxDataType = "heli";
		static readonly Dictionary<int, (int axis, bool reverse, float offset, float multiplier, float low, float high)> s_TxChannels =
			new Dictionary<int, (int, bool, float, float, float, float)>();

		internal static void CreateApplicationManager()
		{
			isCreated = true;
			isLoaded = false;
			applicationState = StateInitialising;
			s_TxDataType = "heli";
			s_TxChannels.Clear();
			CoreWorld.Reset();
		}

		internal static void DestroyApplicationManager()
		{
			isCreated = false;
			isLoaded = false;
			s_Callback = IntPtr.Zero;
			s_CallbackRet = IntPtr.Zero;
			CoreDatabase.Close();
		}

		internal static void SetPluginCallback(IntPtr function)
		{
			s_Callback = function;
		}

		internal static void SetPluginCallbackRet(IntPtr function)
		{
			s_CallbackRet = function;
		}

		/// <summary>
		/// First start, from the start menu: the core is loaded and waits in the menu.
		/// </summary>
		internal static void Initialise(string settingsJson)
		{
			systemSettingsJson = settingsJson ?? string.Empty;
			isLoaded = true;
			LoadTxData(s_TxDataType);
			// The ESC mode the game last chose (setEscMode), which it stores as normalMode and doesn't send again at start.
			CoreWorld.switchIndicators.mode = CoreDatabase.Execute("SELECT value FROM settings WHERE param = 'normalMode' AND value = 'true' LIMIT 1").rows.Count;
			// The user's stored settings are applied at start: the game, told so, reads each back from the settings table.
			Send("settingsApplied", new PluginEvent());
			ChangeState(StateStartMenu);
		}

		/// <summary>
		/// Start of a session: the settings say whether it begins at the workbench or at a scenery
		/// (startSceneId, when above 0, becomes the current scenery).
		/// </summary>
		internal static void Load(string settingsJson)
		{
			systemSettingsJson = settingsJson ?? string.Empty;
			isLoaded = true;
			LoadTxData(s_TxDataType);
			bool startWorkbench = true;
			int startSceneId = -1;
			if (!string.IsNullOrEmpty(settingsJson))
			{
				JObject settings = JObject.Parse(settingsJson);
				if (settings["isStartWorkbench"] != null)
					startWorkbench = (bool)settings["isStartWorkbench"];
				if (settings["startSceneId"] != null)
					startSceneId = (int)settings["startSceneId"];
			}
			if (startSceneId > 0)
				SetSceneryId(startSceneId);
			ChangeState(startWorkbench ? StateWorkBench : StateFlight);
		}

		/// <summary>
		/// Back to the menu: the session ends.
		/// </summary>
		internal static void Unload()
		{
			isLoaded = false;
			CoreWorld.ClearModel();
			ChangeState(StateStartMenu);
		}

		internal static bool Step(float deltaTime)
		{
			CoreWorld.Step(deltaTime);
			return isCreated;
		}

		internal static void PostPluginEvent(string eventName, string eventJson)
		{
			PluginEvent data = string.IsNullOrEmpty(eventJson) ? new PluginEvent() : JsonConvert.DeserializeObject<PluginEvent>(eventJson);
			switch (eventName)
			{
			case "goToWorkbench":
				ChangeState(StateWorkBench);
				break;
			case "goToScene":
				int sceneId;
				if (int.TryParse(data.arg1, out sceneId) && sceneId > 0)
					SetSceneryId(sceneId);
				ChangeState(StateFlight);
				break;
			case "selectModel":
				// At the workbench or in flight the chosen model is loaded at once (the game then waits
				// for it); elsewhere the workbench or scenery that follows loads it (createModel).
				int modelId;
				if (int.TryParse(data.arg1, out modelId))
				{
					SetModelId(modelId);
					if (applicationState == StateWorkBench || applicationState == StateFlight)
						CreateModel();
				}
				break;
			case "createModel":
				CreateModel();
				break;
			case "selectScene":
				var scenery = JsonConvert.DeserializeObject<weldetro.json.scenery_data>(data.arg1);
				SetSceneryId(scenery.id);
				LoadScenery(scenery);
				break;
			case "fullscreenMenuButton":
				// A full-screen menu's button: "gototoscene" goes to the current scenery.
				if (data.arg1 == "gototoscene")
					ChangeState(StateFlight);
				break;
			case "setModelState":
				int modelState;
				if (int.TryParse(data.arg1, out modelState))
				{
					int previousModelState = CoreWorld.model.modelState;
					CoreWorld.model.modelState = modelState;
					// A model put into flight or onto the workbench is there in its normal sub-state.
					CoreWorld.model.modelSubState = ModelSubStateNormal;
					SendFsm(EventModelFSM, "model", previousModelState, modelState);
				}
				break;
			case "createRigidBody":
				CreateRigidBody(JsonConvert.DeserializeObject<weldetro.json.actor_event_data>(data.arg1));
				break;
			case "destroyComponent":
				// A body gone from the scene (its component's id) leaves the core's world.
				CoreWorld.rigidBodies.Remove(JsonConvert.DeserializeObject<weldetro.json.actor_event_data>(data.arg1).componentData.componentId);
				break;
			case "showModel":
				CoreWorld.model.isVisible = 1;
				break;
			case "destroyModel":
				CoreWorld.ClearModel();
				break;
			case "modelReset":
				ResetModel();
				break;
			case "modelDelete":
				int deleteId;
				if (int.TryParse(data.arg1, out deleteId))
					DeleteModel(deleteId);
				break;
			case "addModelFromRefDB":
			case "setDefaultModel":
				// From the start menu, or a first run's default model: the copy is chosen, and the workbench or
				// scenery that follows loads it. Once the default model is given, the first run is over.
				AddModel(data.arg1, data.arg2);
				if (eventName == "setDefaultModel")
					CoreDatabase.Execute("UPDATE settings SET value = 'false' WHERE param = 'firstrun'", null);
				break;
			case "addModel":
				if (AddModel(data.arg1, data.arg2) > 0)
					CreateModel();
				break;
			case "modelExport":
				int exportId;
				if (int.TryParse(data.arg1, out exportId))
					ExportModel(exportId);
				break;
			case "modelImport":
				ImportModel(data.arg1, data.arg2);
				break;
			case "setAdapterMode":
				// setTxData (the type last read) or setTxDataHeli, ...Plane, ...Drone, ...Car, ...Misc.
				if (data.arg1 != null && data.arg1.StartsWith("setTxData"))
					LoadTxData(data.arg1.Length > 9 ? data.arg1.Substring(9).ToLowerInvariant() : s_TxDataType);
				break;
			case "setEscMode":
				// The ESC mode the game chose ("1" normal, "0" rpm) is handed back in the switch indicators.
				int escMode;
				if (int.TryParse(data.arg1, out escMode))
					CoreWorld.switchIndicators.mode = escMode;
				break;
			case "vtxUpdate":
				// A virtual transmitter value changed: its name and value (none when all are to be read again).
				if (!string.IsNullOrEmpty(data.arg1))
					CoreWorld.virtualTx[data.arg1] = data.arg2;
				break;
			case "ResetUserData":
				CoreDatabase.ResetUser();
				break;
			case "changeComponent":
				// A part picked to preview (arg1, its reference part), or the pick undone (arg2 "true").
				ChangeComponent(data.arg1, data.arg2 == "true");
				break;
			case "reloadComponent":
				// A joint of the model (arg1, its object id or ident) read again with the limits the model editor wrote.
				CoreWorld.ReloadJoint(data.arg1);
				break;
			case "showPitchGauge":
			case "showTextPitchGauge":
				// The pitch gauges on the model (with their reading as text) shown ("true") or hidden, as the model
				// reads them back.
				CoreWorld.ShowPitchGauges(data.arg1 == "true");
				break;
			case "toggleCanopyVisibility":
				// The model's canopy hidden or shown again, as the model reads it back.
				CoreWorld.ShowCanopies(null);
				break;
			case "setCanopyVisibility":
				// The component selector's canopy switch: the canopy shown ("true") or hidden.
				CoreWorld.ShowCanopies(data.arg1 == "true");
				break;
			case "updateResponseMode":
				// The flybarless gyro's response mode applied (arg2, from 1; a pick alone sends only its name) is
				// kept on the current model, where the quick dialog reads it back.
				if (!string.IsNullOrEmpty(data.arg2))
				{
					var parameters = new Dictionary<string, object>();
					parameters["$mode"] = data.arg2;
					CoreDatabase.Execute("UPDATE attribs SET value = $mode WHERE title = 'ResponseMode' AND model_id = (SELECT value FROM sim_states WHERE param = 'model_id')", parameters);
				}
				break;
			}
		}

		/// <summary>
		/// The selected part (sim_states.selected_row) shown as the reference part given, or, when the change is
		/// undone, as its row holds it: the answer is the part's component data (its scene node, its config type,
		/// the reference part's attribs and the prefab they name as its Resource), which the game puts on the
		/// part's node (componentSwap).
		/// </summary>
		static void ChangeComponent(string referenceId, bool undo)
		{
			var parts = CoreDatabase.Execute("SELECT * FROM configured_models WHERE id = (SELECT value FROM sim_states WHERE param = 'selected_row')", null);
			if (parts.rows.Count == 0)
				return;
			var row = parts.rows[0];
			var component = new weldetro.json.component_data();
			component.ident = component.objectReference = Util.GetFieldValue(row, "scenenode");
			component.hashName = Util.hashInt(component.ident);
			component.rowId = Util.GetFieldValueAsInt(row, "id");
			component.configType = Util.GetFieldValue(row, "config_type");
			var parameters = new Dictionary<string, object>();
			parameters["$id"] = undo ? Util.GetFieldValue(row, "ref_component_id") : referenceId;
			foreach (var attrib in CoreDatabase.Execute("SELECT title, value FROM refdb.ref_attribs WHERE ref_component_id = $id", parameters).rows)
			{
				var property = new weldetro.json.Property();
				property.name = Util.GetFieldValue(attrib, "title");
				property.value = Util.GetFieldValue(attrib, "value");
				component.properties.properties.Add(property);
				if (property.name == "Resource")
					component.prefab = property.value;
			}
			var data = new PluginEvent();
			data.arg1 = JsonConvert.SerializeObject(component);
			Send("componentSwap", data);
		}

		/// <summary>
		/// The model back at its start, and the scenery reset with it (its handler places the chosen cone layout).
		/// </summary>
		internal static void ResetModel()
		{
			CoreWorld.ResetModel();
			Send("sceneryReset", new PluginEvent());
		}

		/// <summary>
		/// A state machine stays put when asked for the state it is in, and says nothing.
		/// </summary>
		static void ChangeState(int newState)
		{
			if (newState == applicationState)
				return;
			int previousState = applicationState;
			applicationState = newState;
			SendFsm(EventApplicationFSM, "application", previousState, newState);
		}

		static void SendFsm(string eventName, string machine, int previousState, int newState)
		{
			var fsm = new FsmEvent();
			fsm.name = machine;
			fsm.eventName = "changeComplete";
			fsm.previousState = previousState;
			fsm.newState = newState;
			fsm.currentState = newState;
			var data = new PluginEvent();
			data.arg1 = JsonConvert.SerializeObject(fsm);
			Send(eventName, data);
		}

		/// <summary>
		/// A scenery chosen for an online session: its refdb.scenery name, and the scene that the
		/// resource map gives for that name, go back in the scenery-loaded event (id in arg1, the
		/// scenery in arg3).
		/// </summary>
		static void LoadScenery(weldetro.json.scenery_data scenery)
		{
			var parameters = new Dictionary<string, object>();
			parameters["$id"] = scenery.id;
			var sceneries = CoreDatabase.Execute("SELECT name FROM refdb.scenery WHERE id = $id", parameters);
			if (sceneries.rows.Count == 0)
			{
				UnityEngine.Debug.LogError("selectScene: no scenery " + scenery.id);
				return;
			}
			scenery.name = Util.GetFieldValue(sceneries.rows[0], "name");
			parameters = new Dictionary<string, object>();
			parameters["$name"] = scenery.name;
			var scenes = CoreDatabase.Execute("SELECT prefab FROM refdb.resourcemap WHERE name = $name", parameters);
			scenery.sceneName = scenes.rows.Count > 0 ? Util.GetFieldValue(scenes.rows[0], "prefab") : scenery.name;

			var data = new PluginEvent();
			data.arg1 = scenery.id.ToString();
			data.arg3 = JsonConvert.SerializeObject(scenery);
			Send(EventLoadSceneryComplete, data);
		}

		/// <summary>
		/// Loads the model that sim_states.model_id names: its configured_models row (the user's, or
		/// else the reference one) and the prefab the resource map gives for its resource. The answer
		/// carries the reference id (arg1), the resource (arg3) and the model description (arg4); the
		/// end of the load follows at once.
		/// </summary>
		static void CreateModel()
		{
			int modelId = 0;
			var state = CoreDatabase.Execute("SELECT value FROM sim_states WHERE param = 'model_id'", null);
			if (state.rows.Count > 0)
				int.TryParse(Util.GetFieldValue(state.rows[0], "value"), out modelId);

			var parameters = new Dictionary<string, object>();
			parameters["$id"] = modelId;
			string table = "configured_models";
			var models = CoreDatabase.Execute("SELECT * FROM configured_models WHERE id = $id", parameters);
			if (models.rows.Count == 0)
			{
				table = "refdb.configured_models";
				models = CoreDatabase.Execute("SELECT * FROM refdb.configured_models WHERE id = $id", parameters);
			}
			if (models.rows.Count == 0)
			{
				UnityEngine.Debug.LogError("createModel: no configured model " + modelId);
				return;
			}
			var row = models.rows[0];
			string resource = Util.GetFieldValue(row, "resource_name");
			int referenceId = Util.GetFieldValueAsInt(row, "ref_model_row_id");
			if (referenceId == 0)
				referenceId = modelId;

			string resourceName = System.IO.Path.GetFileNameWithoutExtension(resource);
			parameters = new Dictionary<string, object>();
			parameters["$name"] = resourceName;
			var prefabs = CoreDatabase.Execute("SELECT prefab FROM refdb.resourcemap WHERE lower(name) = lower($name) AND resourcetype = 'model'", parameters);

			var model = new weldetro.json.model_data();
			model.name = Util.GetFieldValue(row, "name");
			model.modelId = modelId;
			model.prefab = prefabs.rows.Count > 0 ? Util.GetFieldValue(prefabs.rows[0], "prefab") : resourceName;

			CoreWorld.LoadModel(table, modelId, referenceId);

			// The core asks the game for the model's physics set-up (its prefab data) and keeps it; it flies no model.
			var setup = new PluginEvent();
			setup.arg1 = model.prefab;
			CoreWorld.modelSetupData = Ask("getModelSetupData", setup);
			// The model flies with the map of its type.
			if (!string.IsNullOrEmpty(CoreWorld.modelSetupData))
				LoadTxData(TxDataType((int)JObject.Parse(CoreWorld.modelSetupData)["flightData"]["modelType"]));

			var data = new PluginEvent();
			data.type = EventLoadModel;
			data.arg1 = referenceId.ToString();
			data.arg3 = resource;
			data.arg4 = JsonConvert.SerializeObject(model);
			Send(EventLoadModel, data);

			var end = new PluginEvent();
			end.type = EventLoadModelEnd;
			end.arg1 = modelId.ToString();
			Send(EventLoadModelEnd, end);
		}

		/// <summary>
		/// A user model goes with its parts (its nested-set range of configured_models), its attribs and its
		/// virtual transmitter settings.
		/// </summary>
		static void DeleteModel(int modelId)
		{
			var parameters = new Dictionary<string, object>();
			parameters["$id"] = modelId;
			CoreDatabase.Execute("DELETE FROM attribs WHERE model_id = $id", parameters);
			CoreDatabase.Execute("DELETE FROM virtual_tx WHERE model_id = $id", parameters);
			CoreDatabase.Execute("DELETE FROM configured_models WHERE " + PartsOf("configured_models"), parameters);
		}

		/// <summary>
		/// The condition on a model's rows in a configured_models table: the nested-set range of the model $id.
		/// </summary>
		internal static string PartsOf(string table)
		{
			return "lft BETWEEN (SELECT lft FROM " + table + " WHERE id = $id) AND (SELECT rght FROM " + table + " WHERE id = $id)";
		}

		/// <summary>
		/// A reference model (refdb) becomes a user model: its rows are copied, each part keeping the
		/// reference row it came from (ref_model_row_id), under the given name if there is one, and
		/// the copy is the model chosen (sim_states.model_id). Returns the copy's id, 0 if there is no
		/// such reference model.
		/// </summary>
		static int AddModel(string referenceId, string name)
		{
			int id;
			int.TryParse(referenceId, out id);
			var parts = ModelRows("refdb.", id);
			if (parts.rows.Count == 0)
			{
				UnityEngine.Debug.LogError("addModel: no reference model " + referenceId);
				return 0;
			}
			foreach (var row in parts.rows)
				SetField(row, "ref_model_row_id", Util.GetFieldValue(row, "id"));
			int modelId = CopyModel(parts, ModelAttribs("refdb.", id), name);
			// The model's virtual transmitter settings come with it.
			var parameters = new Dictionary<string, object>();
			parameters["$id"] = id;
			parameters["$copy"] = modelId;
			CoreDatabase.Execute("INSERT INTO virtual_tx (model_id, param, value) SELECT $copy, param, value FROM refdb.virtual_tx WHERE model_id = $id", parameters);
			SetModelId(modelId);
			return modelId;
		}

		// The export file: the core's own format is not known; this stand-in writes the model's rows
		// (configured_models of its nested set, root first, their attribs and the model's virtual_tx) as
		// JSON, in the query form ({"rows":[{"fieldPairs":[...]}]}) under the table names, to
		// Exports/<model name>.mxp in the user's documents folder (where My Models' import looks); an
		// import reads such a file back as a new user model. A file that is not such a model adds nothing
		// (the game sends the import and lists the models again, whatever came of it).
		static void ExportModel(int modelId)
		{
			var parts = ModelRows(string.Empty, modelId);
			if (parts.rows.Count == 0)
				return;
			var model = new Dictionary<string, weldetro.json.query>();
			model["configured_models"] = parts;
			model["attribs"] = ModelAttribs(string.Empty, modelId);
			var parameters = new Dictionary<string, object>();
			parameters["$id"] = modelId;
			model["virtual_tx"] = CoreDatabase.Execute("SELECT * FROM virtual_tx WHERE model_id = $id", parameters);
			string folder = System.IO.Path.Combine(weldetro.ApplicationManager.instance.pathData.mydocumentsPath, "Exports");
			System.IO.Directory.CreateDirectory(folder);
			string name = Util.GetFieldValue(parts.rows[0], "name");
			System.IO.File.WriteAllText(System.IO.Path.Combine(folder, name + ".mxp"), JsonConvert.SerializeObject(model));
		}

		static void ImportModel(string file, string name)
		{
			Dictionary<string, weldetro.json.query> model = null;
			try
			{
				model = JsonConvert.DeserializeObject<Dictionary<string, weldetro.json.query>>(System.IO.File.ReadAllText(file));
			}
			catch (Exception e) when (e is JsonException || e is System.IO.IOException)
			{
				// A file that can't be read, or isn't JSON, is refused below.
				UnityEngine.Debug.LogException(e);
			}
			weldetro.json.query parts, attribs, tx;
			if (model == null || !model.TryGetValue("configured_models", out parts) || !model.TryGetValue("attribs", out attribs)
				|| !model.TryGetValue("virtual_tx", out tx) || parts == null || attribs == null || tx == null || parts.rows.Count == 0)
			{
				UnityEngine.Debug.LogError("modelImport: not a model: " + file);
				return;
			}
			string modelId = CopyModel(parts, attribs, name).ToString();
			foreach (var row in tx.rows)
			{
				SetField(row, "id", string.Empty);
				SetField(row, "model_id", modelId);
				Insert("virtual_tx", row);
			}
		}

		/// <summary>
		/// A model's rows, root first: its nested set in the user tables ("") or the reference ones ("refdb.").
		/// </summary>
		static weldetro.json.query ModelRows(string database, int modelId)
		{
			var parameters = new Dictionary<string, object>();
			parameters["$id"] = modelId;
			string table = database + "configured_models";
			return CoreDatabase.Execute("SELECT * FROM " + table + " WHERE " + PartsOf(table) + " ORDER BY lft", parameters);
		}

		static weldetro.json.query ModelAttribs(string database, int modelId)
		{
			var parameters = new Dictionary<string, object>();
			parameters["$id"] = modelId;
			string table = database + "configured_models";
			return CoreDatabase.Execute("SELECT * FROM " + database + "attribs WHERE configured_model_id IN (SELECT id FROM " + table + " WHERE " + PartsOf(table) + ")", parameters);
		}

		/// <summary>
		/// The rows go into the user tables as a new model: ids after the user's last one, the nested
		/// set after the user's last rght, the root under its own parent (the model type's group) and
		/// renamed when a name is given; the attribs follow their rows. Returns the new root id.
		/// </summary>
		static int CopyModel(weldetro.json.query parts, weldetro.json.query attribs, string name)
		{
			var root = parts.rows[0];
			int rootId = Util.GetFieldValueAsInt(root, "id");
			int minId = rootId;
			foreach (var row in parts.rows)
				minId = Math.Min(minId, Util.GetFieldValueAsInt(row, "id"));
			var last = CoreDatabase.Execute("SELECT ifnull(max(id), 0) AS id, ifnull(max(rght), 0) AS rght FROM configured_models", null).rows[0];
			int idShift = Util.GetFieldValueAsInt(last, "id") + 1 - minId;
			int lftShift = Util.GetFieldValueAsInt(last, "rght") + 1 - Util.GetFieldValueAsInt(root, "lft");

			foreach (var row in parts.rows)
			{
				SetField(row, "id", (Util.GetFieldValueAsInt(row, "id") + idShift).ToString());
				if (row != root)
					SetField(row, "parent_id", (Util.GetFieldValueAsInt(row, "parent_id") + idShift).ToString());
				else if (!string.IsNullOrEmpty(name))
					SetField(row, "name", name);
				SetField(row, "lft", (Util.GetFieldValueAsInt(row, "lft") + lftShift).ToString());
				SetField(row, "rght", (Util.GetFieldValueAsInt(row, "rght") + lftShift).ToString());
				Insert("configured_models", row);
			}
			foreach (var row in attribs.rows)
			{
				SetField(row, "id", string.Empty);
				SetField(row, "model_id", (rootId + idShift).ToString());
				SetField(row, "configured_model_id", (Util.GetFieldValueAsInt(row, "configured_model_id") + idShift).ToString());
				Insert("attribs", row);
			}
			return rootId + idShift;
		}

		/// <summary>
		/// A row as the queries give it back (every value as text, an empty one for NULL).
		/// </summary>
		static void Insert(string table, weldetro.json.rows row)
		{
			var names = new List<string>();
			var parameters = new Dictionary<string, object>();
			foreach (var field in row.fieldPairs)
			{
				string parameter = "$p" + names.Count;
				names.Add(field.name);
				parameters[parameter] = string.IsNullOrEmpty(field.value) ? null : field.value;
			}
			var values = new List<string>(parameters.Keys);
			CoreDatabase.Execute("INSERT INTO " + table + " (" + string.Join(", ", names) + ") VALUES (" + string.Join(", ", values) + ")", parameters);
		}

		static void SetField(weldetro.json.rows row, string name, string value)
		{
			foreach (var field in row.fieldPairs)
			{
				if (field.name == name)
					field.value = value;
			}
		}

		/// <summary>
		/// A scene body: it starts where the game placed its actor (sent in Unity's axes) and is kept
		/// under the id of its rigid-body component.
		/// </summary>
		static void CreateRigidBody(weldetro.json.actor_event_data actor)
		{
			weldetro.json.vec4 p = actor.actorData.transformData.position;
			weldetro.json.vec4 q = actor.actorData.transformData.orientation;
			CoreWorld.RigidBody body = CoreWorld.GetRigidBody(actor.componentData.componentId);
			body.data.position = CoreWorld.ToCore(new UnityEngine.Vector3(p.x, p.y, p.z));
			body.data.orientation = CoreWorld.ToCore(new UnityEngine.Quaternion(q.x, q.y, q.z, q.w));
		}

		/// <summary>
		/// A channel's cmap is an axis number or a CMapData JSON with its axis. The stored map is read when the core
		/// is loaded and again when the game says it changed.
		/// </summary>
		static void LoadTxData(string type)
		{
			s_TxDataType = type;
			s_TxChannels.Clear();
			var parameters = new Dictionary<string, object>();
			parameters["$type"] = type;
			foreach (var row in CoreDatabase.Execute("SELECT channel, cmap, reverse, offset, multiplier, low_multiplier, high_multiplier FROM rx_map WHERE type = $type", parameters).rows)
			{
				string cmap = Util.GetFieldValue(row, "cmap");
				int axis;
				if (!int.TryParse(cmap, out axis))
					axis = cmap.StartsWith("{") ? (int)(JObject.Parse(cmap)["axis"] ?? -1) : -1;
				s_TxChannels[Util.GetFieldValueAsInt(row, "channel")] = (axis, Util.GetFieldValue(row, "reverse") == "true", Util.GetFieldValueAsFloat(row, "offset"),
					Util.GetFieldValueAsFloat(row, "multiplier"), Util.GetFieldValueAsFloat(row, "low_multiplier"), Util.GetFieldValueAsFloat(row, "high_multiplier"));
			}
		}

		/// <summary>
		/// The rx_map type of a Model.ModelType, as the game names them (Transmitter.GetModelTypeAsString): any other
		/// type flies the heli map.
		/// </summary>
		static string TxDataType(int modelType)
		{
			switch ((weldetro.Model.ModelType)modelType)
			{
			case weldetro.Model.ModelType.E_MODEL_TYPE_PLANE:
				return "plane";
			case weldetro.Model.ModelType.E_MODEL_TYPE_CAR:
				return "car";
			case weldetro.Model.ModelType.E_MODEL_TYPE_MULTI_ROTOR:
				return "drone";
			case weldetro.Model.ModelType.E_MODEL_TYPE_MISC:
				return "misc";
			default:
				return "heli";
			}
		}

		/// <summary>
		/// The state hands back each channel's (one-based) axis and reverse at its index, and the four stick channels'
		/// functions read from their axes as calibrated: the centre moved by the offset, each side scaled by its end
		/// point's multiplier (the readers apply the reverse themselves).
		/// </summary>
		internal static void GetTxData(ref WeldetroPlayerInputState state)
		{
			foreach (var channel in s_TxChannels)
			{
				int i = channel.Key - 1;
				var c = channel.Value;
				if (i >= 0 && i < state.map.Length)
				{
					state.map[i] = c.axis;
					state.reversed[i] = c.reverse ? 1 : 0;
				}
				if (i >= 0 && i < 4 && c.axis >= 0 && c.axis < state.axes.Length)
				{
					float value = state.axes[c.axis] + c.offset;
					state.functions[i] = value * (value < 0f ? c.low : c.high) * c.multiplier;
				}
			}
		}

		static void SetSceneryId(int sceneId)
		{
			var parameters = new Dictionary<string, object>();
			parameters["$value"] = sceneId.ToString();
			CoreDatabase.Execute("UPDATE sim_states SET value = $value WHERE param = 'scenery_id'", parameters);
		}

		static void SetModelId(int modelId)
		{
			var parameters = new Dictionary<string, object>();
			parameters["$value"] = modelId.ToString();
			CoreDatabase.Execute("UPDATE sim_states SET value = $value WHERE param = 'model_id'", parameters);
		}

		/// <summary>
		/// Result of an asynchronous query: sent back, unless its tag asks for none, as the
		/// queryResult event with the tag in arg1 and the rows in arg2.
		/// </summary>
		internal static void SendQueryResult(string tag, string resultJson)
		{
			if (tag == NoResultTag)
				return;
			var data = new PluginEvent();
			data.type = EventQueryResult;
			data.arg1 = tag;
			data.arg2 = resultJson;
			Send(EventQueryResult, data);
		}

		internal static void Send(string eventName, PluginEvent data)
		{
			if (s_Callback == IntPtr.Zero)
				return;
			if (string.IsNullOrEmpty(data.type))
				data.type = eventName;
			Call(s_Callback, Util.hashInt(eventName), JsonConvert.SerializeObject(data));
		}

		/// <summary>
		/// A question the game answers at once through SetResult (e.g. getModelSetupData).
		/// </summary>
		internal static string Ask(string eventName, PluginEvent data)
		{
			s_Result = string.Empty;
			if (s_CallbackRet != IntPtr.Zero)
			{
				if (string.IsNullOrEmpty(data.type))
					data.type = eventName;
				Call(s_CallbackRet, Util.hashInt(eventName), JsonConvert.SerializeObject(data));
			}
			return s_Result;
		}

		internal static void SetResult(string json)
		{
			s_Result = json ?? string.Empty;
		}

		static unsafe void Call(IntPtr callback, int eventHash, string json)
		{
			IntPtr text = Marshal.StringToHGlobalAnsi(json);
			try
			{
				((delegate* unmanaged<int, IntPtr, void>)callback)(eventHash, text);
			}
			finally
			{
				Marshal.FreeHGlobal(text);
			}
		}

		/// <summary>
		/// The state-change payload (arg1 of the applicationFSM event).
		/// </summary>
		internal class FsmEvent
		{
			public string name;
			public string eventName;
			public int newState;
			public int previousState;
			public int currentState;
		}
	}
}
