// Stand-in for the native core's simulation side (not in this repository): keeps what the game gives it that is read back (input, start pose, bodies, collision meshes, component data) and answers with it; it computes no flight model.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NativeCore
{
	/// <summary>
	/// Poses are kept in the core's axes: Unity (x, y, z) is (x, y, -z) here and a Unity rotation
	/// (x, y, z, w) is (-x, -y, z, w), the conversion the game undoes when it reads them back.
	/// </summary>
	internal static class CoreWorld
	{
		internal class CollisionMesh
		{
			public string file = string.Empty;
			public bool isBuilt;
			public WeldetroVec[] transform = new WeldetroVec[3];
		}

		internal class RigidBody
		{
			public WeldetroRigidBodyData data;
		}

		internal static WeldetroModelData model;
		// The model's physics set-up, as the game answered getModelSetupData (JSON; empty when it had none).
		internal static string modelSetupData = string.Empty;
		internal static WeldetroSwitchIndicatorsData switchIndicators;
		internal static bool isModelLoading;
		internal static bool isSceneLoading;
		internal static bool isLoadComplete;
		internal static WeldetroVec startPosition;
		internal static WeldetroVec startOrientation = new WeldetroVec(0f, 0f, 0f, 1f);
		internal static WeldetroInputState inputState;
		internal static float stepTime;
		// The core time since input last came, and the time between the last two inputs.
		internal static float sinceInput;
		internal static float inputInterval;
		internal static readonly Dictionary<string, string> folders = new Dictionary<string, string>();
		internal static readonly HashSet<int> keysDown = new HashSet<int>();
		// The virtual transmitter's values, by name: the model's stored ones, then as the game sent them (vtxUpdate).
		internal static readonly Dictionary<string, string> virtualTx = new Dictionary<string, string>();
		internal static readonly Dictionary<int, CollisionMesh> collisionMeshes = new Dictionary<int, CollisionMesh>();
		internal static int nextCollisionMeshId = 1;
		internal static readonly Dictionary<int, RigidBody> rigidBodies = new Dictionary<int, RigidBody>();
		internal static readonly Dictionary<int, WeldetroComponentData> components = new Dictionary<int, WeldetroComponentData>();
		// Whether the game asked for the pitch gauges to be shown (showPitchGauge), and the model's gauges (by scene node).
		static bool s_PitchGaugeShown;
		static readonly List<int> s_PitchGauges = new List<int>();
		// The model's canopies (its parts of config type WBcanopy, by scene node), hidden or shown by
		// toggleCanopyVisibility and setCanopyVisibility.
		static readonly List<int> s_Canopies = new List<int>();
		// The reference model of the model flown, whose joints the model editor reloads.
		static int s_ReferenceId;

		internal static WeldetroVec ToCore(Vector3 v)
		{
			return new WeldetroVec(v.x, v.y, -v.z);
		}

		internal static WeldetroVec ToCore(Quaternion q)
		{
			return new WeldetroVec(-q.x, -q.y, q.z, q.w);
		}

		internal static Vector3 ToUnity(WeldetroVec v)
		{
			return new Vector3(v.x, v.y, -v.z);
		}

		internal static void Step(float deltaTime)
		{
			stepTime = deltaTime;
			sinceInput += deltaTime;
		}

		/// <summary>
		/// The model stands at its start pose, at rest; its parts are the configured parts of the
		/// model (the rows of its nested set in the given table, keyed by the hash of their scene
		/// node) and the bodies and rotors of its reference model (refdb.model_objects: a rigid body
		/// by its scene node, a rotor by its ident), which it flies: each is kept with its pose, at
		/// rest where the model's node is (the origin of its parent), and its speed.
		/// </summary>
		internal static void LoadModel(string table, int id, int referenceId)
		{
			components.Clear();
			var parameters = new Dictionary<string, object>();
			parameters["$id"] = id;
			var parts = CoreDatabase.Execute("SELECT scenenode, config_type FROM " + table + " WHERE " + Core.PartsOf(table) + " AND scenenode IS NOT NULL AND scenenode != ''", parameters);
			s_Canopies.Clear();
			foreach (var row in parts.rows)
			{
				var data = new WeldetroComponentData();
				data.hashName = Util.hashInt(Util.GetFieldValue(row, "scenenode"));
				data.isVisible = 1;
				components[data.hashName] = data;
				if (Util.GetFieldValue(row, "config_type") == "WBcanopy")
					s_Canopies.Add(data.hashName);
			}
			// Its bodies, rotors and pitch gauges (refdb.model_objects, each by its scene node, else its ident); a gauge is
			// shown as the game asked, reading no pitch at rest.
			parameters["$reference"] = referenceId;
			var objects = CoreDatabase.Execute("SELECT o.class, ifnull((SELECT value FROM refdb.object_attributes WHERE object_id = o.id AND name = 'scenenode'), o.ident) AS node"
				+ " FROM refdb.model_objects AS o WHERE o.model_id = $reference AND o.class IN ('rigidbody', 'rotor', 'pitchgauge')", parameters);
			s_PitchGauges.Clear();
			foreach (var row in objects.rows)
			{
				var data = new WeldetroComponentData();
				data.hashName = Util.hashInt(Util.GetFieldValue(row, "node"));
				if (Util.GetFieldValue(row, "class") == "pitchgauge")
					s_PitchGauges.Add(data.hashName);
				else
				{
					data.isVisible = 1;
					data.hasTransform = 1;
					data.localTransform.orientation = data.worldTransform.orientation = new WeldetroVec(0f, 0f, 0f, 1f);
				}
				components[data.hashName] = data;
			}
			ShowPitchGauges(s_PitchGaugeShown);
			s_ReferenceId = referenceId;
			LoadJoints("o.model_id = $reference", parameters);
			// Its virtual transmitter settings as the game's panels stored them (they send only what changes after).
			virtualTx.Clear();
			foreach (var row in CoreDatabase.Execute("SELECT param, value FROM virtual_tx WHERE model_id = $id", parameters).rows)
				virtualTx[Util.GetFieldValue(row, "param")] = Util.GetFieldValue(row, "value");
			ResetModel();
			model.isReady = 1;
			model.modelState = Core.ModelStateReady;
		}

		/// <summary>
		/// The model's joints (refdb.model_objects of class constraint, those the condition picks), each by its ident
		/// with its angular limits (alimits: twist, swing y, swing z) as its values, which the model editor shows.
		/// </summary>
		internal static void LoadJoints(string condition, Dictionary<string, object> parameters)
		{
			var joints = CoreDatabase.Execute("SELECT o.ident, (SELECT value FROM refdb.object_attributes WHERE object_id = o.id AND name = 'alimits') AS alimits"
				+ " FROM refdb.model_objects AS o WHERE o.class = 'constraint' AND " + condition, parameters);
			foreach (var row in joints.rows)
			{
				var data = new WeldetroComponentData();
				data.hashName = Util.hashInt(Util.GetFieldValue(row, "ident"));
				float[] limits = Array.ConvertAll(Util.GetFieldValue(row, "alimits").Split(' '), v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture));
				data.value1 = limits[0];
				data.value2 = limits[1];
				data.value3 = limits[2];
				components[data.hashName] = data;
			}
		}

		/// <summary>
		/// A joint of the model, by its object id or ident, read again.
		/// </summary>
		internal static void ReloadJoint(string joint)
		{
			var parameters = new Dictionary<string, object>();
			parameters["$joint"] = joint;
			parameters["$reference"] = s_ReferenceId;
			LoadJoints("(o.ident = $joint OR o.id = $joint) AND o.model_id = $reference", parameters);
		}

		/// <summary>
		/// The model's pitch gauges shown or hidden, as the game asked.
		/// </summary>
		internal static void ShowPitchGauges(bool shown)
		{
			s_PitchGaugeShown = shown;
			foreach (int id in s_PitchGauges)
			{
				WeldetroComponentData data = components[id];
				data.isVisible = shown ? 1 : 0;
				components[id] = data;
			}
		}

		/// <summary>
		/// The model's canopies shown or hidden (as given, else hidden if shown and shown if hidden).
		/// </summary>
		internal static void ShowCanopies(bool? visible)
		{
			foreach (int id in s_Canopies)
			{
				WeldetroComponentData data = components[id];
				data.isVisible = visible.HasValue ? (visible.Value ? 1 : 0) : 1 - data.isVisible;
				components[id] = data;
			}
		}

		/// <summary>
		/// A new application manager starts from nothing.
		/// </summary>
		internal static void Reset()
		{
			ClearModel();
			isModelLoading = false;
			isSceneLoading = false;
			isLoadComplete = false;
			startPosition = WeldetroVec.zero;
			startOrientation = new WeldetroVec(0f, 0f, 0f, 1f);
			inputState = new WeldetroInputState();
			switchIndicators = new WeldetroSwitchIndicatorsData();
			stepTime = 0f;
			sinceInput = 0f;
			inputInterval = 0f;
			keysDown.Clear();
			virtualTx.Clear();
			collisionMeshes.Clear();
			nextCollisionMeshId = 1;
			rigidBodies.Clear();
			s_PitchGaugeShown = false;
		}

		internal static void ClearModel()
		{
			model = new WeldetroModelData();
			modelSetupData = string.Empty;
			components.Clear();
			s_PitchGauges.Clear();
			s_Canopies.Clear();
		}

		// The switch indicators that show a transmitter function on, by the hash of the function's name (SetFMode).
		static readonly Dictionary<int, Action<int>> s_FunctionIndicators = new Dictionary<int, Action<int>>
		{
			{ Util.hashInt("RPM1"), on => switchIndicators.rpm1 = on },
			{ Util.hashInt("RPM2"), on => switchIndicators.rpm2 = on },
			{ Util.hashInt("RPM3"), on => switchIndicators.rpm3 = on },
			{ Util.hashInt("Normal"), on => switchIndicators.norm = on },
			{ Util.hashInt("IdleUp"), on => switchIndicators.idle = on },
			{ Util.hashInt("ThrottleHold"), on => switchIndicators.hold = on },
			{ Util.hashInt("BailOut"), on => switchIndicators.bail = on },
			{ Util.hashInt("Gear"), on => switchIndicators.gearDown = on },
			{ Util.hashInt("Flaps"), on => switchIndicators.flapDown = on },
			{ Util.hashInt("DualRates"), on => switchIndicators.dualRate = on },
			{ Util.hashInt("Acro"), on => switchIndicators.acroMode = on },
			{ Util.hashInt("Horizon"), on => switchIndicators.horizonMode = on },
			{ Util.hashInt("Angle"), on => switchIndicators.angleMode = on },
		};

		/// <summary>
		/// A transmitter function the game switches on or off is handed back in the switch indicators.
		/// </summary>
		internal static void SetFunction(int id, bool active)
		{
			Action<int> indicator;
			if (s_FunctionIndicators.TryGetValue(id, out indicator))
				indicator(active ? 1 : 0);
		}

		internal static void ResetModel()
		{
			model.position = startPosition;
			model.orientation = startOrientation;
			model.scale = new WeldetroVec(1f, 1f, 1f);
			model.linearVelocity = WeldetroVec.zero;
			model.angularVelocity = WeldetroVec.zero;
			// A reset model starts on a charged battery.
			switchIndicators.batteryState = 1f;
		}

		/// <summary>
		/// The input is kept as a copy, as the native call would take it; the rate at which it comes is measured
		/// on the core's clock.
		/// </summary>
		internal static void SetInputState(ref WeldetroInputState state)
		{
			if (sinceInput > 0f)
			{
				inputInterval = sinceInput;
				sinceInput = 0f;
			}
			WeldetroPlayerInputState kept = inputState.playerInputState;
			int previousButtons = kept.buttonValues;
			CopyPlayerInput(ref state.playerInputState, ref kept);
			// The game sends each button's state; the core hands back the pressed ones a bit each, with the input before's.
			kept.prevButtonValues = previousButtons;
			kept.buttonValues = 0;
			for (int i = 0; kept.buttons != null && i < kept.buttons.Length && i < 32; i++)
				kept.buttonValues |= kept.buttons[i] == 1 ? 1 << i : 0;
			inputState = state;
			inputState.playerInputState = kept;
		}

		/// <summary>
		/// The state hands back the kept input, copied into the caller's arrays.
		/// </summary>
		internal static void GetCurrentState(ref WeldetroState state)
		{
			state.isModelLoading = isModelLoading ? 1 : 0;
			state.isSceneLoading = isSceneLoading ? 1 : 0;
			state.modelData = model;
			state.cameraData = inputState.cameraData;
			// The stats the HUD shows: steps per second, the model's speed (m/s in mph) and the head speed of its
			// main rotor part.
			state.stats.physicsFPS = stepTime > 0f ? 1f / stepTime : 0f;
			state.stats.controlsFPS = inputInterval > 0f ? 1f / inputInterval : 0f;
			state.stats.velocityMPH = ToUnity(model.linearVelocity).magnitude * 2.236936f;
			WeldetroComponentData mainRotor;
			state.stats.rotorRPM = components.TryGetValue(Util.hashInt("MainRotor"), out mainRotor) ? mainRotor.rpm : 0f;
			state.switchIndicatorsData = switchIndicators;
			CopyPlayerInput(ref inputState.playerInputState, ref state.playerInputState);
		}

		static void CopyPlayerInput(ref WeldetroPlayerInputState from, ref WeldetroPlayerInputState into)
		{
			into.functions = Copy(from.functions, into.functions);
			into.axes = Copy(from.axes, into.axes);
			into.rawAxes = Copy(from.rawAxes, into.rawAxes);
			into.prevRawAxes = Copy(from.prevRawAxes, into.prevRawAxes);
			into.map = Copy(from.map, into.map);
			into.channel = Copy(from.channel, into.channel);
			into.values = Copy(from.values, into.values);
			into.buttons = Copy(from.buttons, into.buttons);
			into.reversed = Copy(from.reversed, into.reversed);
			into.axisCount = from.axisCount;
			into.numButtons = from.numButtons;
			into.buttonValues = from.buttonValues;
			into.prevButtonValues = from.prevButtonValues;
		}

		static T[] Copy<T>(T[] from, T[] into)
		{
			if (from == null)
				return into;
			if (into == null || into.Length != from.Length)
				return (T[])from.Clone();
			Array.Copy(from, into, from.Length);
			return into;
		}

		internal static WeldetroModelComponentsData GetModelComponentsData()
		{
			var data = new WeldetroModelComponentsData();
			data.hashName = Util.hashInt("Model");
			data.componentData = new WeldetroComponentData[1024];
			foreach (var component in components.Values)
			{
				if (data.numComponents == data.componentData.Length)
					break;
				data.componentData[data.numComponents++] = component;
			}
			return data;
		}

		internal static WeldetroActorData GetActorData(int actorId)
		{
			var data = new WeldetroActorData();
			data.hashName = actorId;
			data.componentData = new WeldetroComponentData[256];
			return data;
		}

		internal static int CreateCollisionMesh(string file)
		{
			var mesh = new CollisionMesh();
			mesh.file = file ?? string.Empty;
			int id = nextCollisionMeshId++;
			collisionMeshes[id] = mesh;
			return id;
		}

		internal static CollisionMesh GetCollisionMesh(int id)
		{
			CollisionMesh mesh;
			collisionMeshes.TryGetValue(id, out mesh);
			return mesh;
		}

		internal static RigidBody GetRigidBody(int id)
		{
			RigidBody body;
			if (!rigidBodies.TryGetValue(id, out body))
			{
				body = new RigidBody();
				body.data.id = id;
				body.data.orientation = new WeldetroVec(0f, 0f, 0f, 1f);
				rigidBodies[id] = body;
			}
			return body;
		}

		internal static WeldetroRigidBodies GetRigidBodies()
		{
			var bodies = new WeldetroRigidBodies();
			bodies.bodies = new WeldetroRigidBodyData[1024];
			foreach (var body in rigidBodies.Values)
			{
				if (bodies.numRigidBodies == bodies.bodies.Length)
					break;
				bodies.bodies[bodies.numRigidBodies++] = body.data;
			}
			return bodies;
		}
	}
}
