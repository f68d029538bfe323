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
	/// state-change event; createModel is answered with the load-model event built from the model's
	/// rows in the database.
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

		internal static void CreateApplicationManager()
		{
			isCreated = true;
			isLoaded = false;
			applicationState = StateInitialising;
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
				int modelId;
				if (int.TryParse(data.arg1, out modelId))
					SetModelId(modelId);
				break;
			case "createModel":
				CreateModel();
				break;
			case "selectScene":
				var scenery = JsonConvert.DeserializeObject<weldetro.json.scenery_data>(data.arg1);
				SetSceneryId(scenery.id);
				LoadScenery(scenery);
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
			case "showModel":
				CoreWorld.model.isVisible = 1;
				break;
			case "destroyModel":
				CoreWorld.ClearModel();
				break;
			case "modelReset":
				CoreWorld.ResetModel();
				break;
			case "modelDelete":
				int deleteId;
				if (int.TryParse(data.arg1, out deleteId))
					DeleteModel(deleteId);
				break;
			case "ResetUserData":
				CoreDatabase.ResetUser();
				break;
			}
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

			CoreWorld.LoadModel(table, modelId);

			// The model's physics set-up comes from the game's prefab data.
			var setup = new PluginEvent();
			setup.arg1 = model.prefab;
			CoreWorld.modelSetupJson = Ask("getModelSetupData", setup);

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
		/// A user model goes with its parts (its nested-set range of configured_models) and its attribs.
		/// </summary>
		static void DeleteModel(int modelId)
		{
			var parameters = new Dictionary<string, object>();
			parameters["$id"] = modelId;
			CoreDatabase.Execute("DELETE FROM attribs WHERE model_id = $id", parameters);
			CoreDatabase.Execute("DELETE FROM configured_models WHERE lft BETWEEN (SELECT lft FROM configured_models WHERE id = $id) AND (SELECT rght FROM configured_models WHERE id = $id)", parameters);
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
