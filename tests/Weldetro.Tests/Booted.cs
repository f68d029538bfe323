using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using weldetro;
using Xunit;

namespace Weldetro.Tests
{
	/// <summary>
	/// The program as the start creates it (start/Program.cs, Boot.Create), behind the licence check: the boot
	/// scene's objects in a new install folder, run until the start menu. Made once and kept until a test resets
	/// the frame loop.
	/// </summary>
	public static class Booted
	{
		static GameObject s_App;

		public static string folder { get; private set; }

		public static ApplicationManager app
		{
			get
			{
				if (s_App == null)
				{
					FrameLoop.Reset();
					folder = Path.Combine(Path.GetTempPath(), "weldetro-tests", Guid.NewGuid().ToString("N"));
					s_App = Boot.Create(folder);
					FrameLoop.Run(10);
				}
				return s_App.GetComponent<ApplicationManager>();
			}
		}

		/// <summary>
		/// The program started again on the same install, as after a quit (which saves the preferences): a new boot scene in
		/// the same folder, run until the start menu.
		/// </summary>
		public static ApplicationManager Restart()
		{
			PlayerPrefs.Save();
			NativeCore.CoreDatabase.Close();
			FrameLoop.Reset();
			s_App = Boot.Create(folder);
			FrameLoop.Run(10);
			return app;
		}

		static Type s_Class;

		/// <summary>
		/// Each test class starts from a boot of its own, so that none depends on what another class left behind
		/// (xunit runs the classes in any order).
		/// </summary>
		public static void For(Type testClass)
		{
			if (s_Class == testClass)
				return;
			s_Class = testClass;
			FrameLoop.Reset();
			s_App = null;
		}

		/// <summary>
		/// The first value that a query of the user's database (the reference database attached as refdb) answers, null if
		/// none; its values are given as parameters ($0, $1, ...).
		/// </summary>
		public static string Value(string query, params object[] values)
		{
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			for (int i = 0; i < values.Length; i++)
				parameters["$" + i] = values[i];
			weldetro.json.query q = NativeCore.CoreDatabase.Execute(query, parameters);
			return q.rows.Count == 0 ? null : q.rows[0].fieldPairs[0].value;
		}

		/// <summary>
		/// In the room this player is in, another player joins and makes its pilot (the networked player); with a model
		/// named, that player flies it: its controller data names the model, which is loaded onto the copy here. Returns
		/// that player's own pilot (what its side writes) and the copy of it here.
		/// </summary>
		public static (ModelController theirs, ModelController copy) AnotherPilot(string model = null)
		{
			PhotonPlayer other = PhotonNetwork.ConnectRemotePlayer("Other", PhotonNetwork.room.Name, null);
			ModelController theirs = PhotonNetwork.InstantiateFrom(other, "prefabs/ModelControllerPlayer", Vector3.zero, Quaternion.identity, 0, null).GetComponent<ModelController>();
			ModelController copy = Assert.Single(UnityEngine.Object.FindObjectsOfType<ModelController>(), c => c.photonView && c.photonView.ownerId == other.ID);
			if (model != null)
			{
				theirs.modelPrefabName = model;
				weldetro.json.model_ctrl_network_data data = new weldetro.json.model_ctrl_network_data();
				theirs.modelControllerView.WriteNetworkData(ref data);
				PhotonNetwork.RaiseEventFrom(other, (byte)WeldetroTypes.ENetworkEvents.E_NETWORK_EVENT_POST_MODEL_CTRL_DATA, JsonUtility.ToJson(data));
				Assert.True(RunUntil(() => copy.modelAvatar, 600));
			}
			return (theirs, copy);
		}

		/// <summary>A serialized field of a boot object, as the scene loader finds it (Boot.Field).</summary>
		public static T Get<T>(object target, string name)
		{
			return (T)Boot.Field(target, name).GetValue(target);
		}

		/// <summary>The model icons a hangar panel lists.</summary>
		public static List<ModelIcon> Icons(ModelHangerPanel panel)
		{
			return Get<List<ModelIcon>>(panel, "m_ModelIcons");
		}

		/// <summary>The program is in that state with its load sequence and its scene's load over.</summary>
		public static bool Loaded(WeldetroTypes.ApplicationState state)
		{
			return app.applicationState == state && LoadingManager.instance.loadingState == LoadingManager.LoadingState.None
				&& LoadingManager.instance.sceneLoadingState == LoadingManager.SceneLoadingState.None && app.isSceneReady;
		}

		/// <summary>
		/// The start menu's Models button opens the hangar; the tab of that index (shipped models, My Models, workshop) is
		/// clicked, as the user does.
		/// </summary>
		public static ModelHangerDialog Hangar(int tab)
		{
			StartMenu("Models");
			ModelHangerDialog hangar = UIManager.instance.modelHanger;
			Assert.True(RunUntil(() => hangar.dialog.visible, 10));
			FrameLoop.Step(); // shown, before the user's click
			Click(Get<ToggleButtonGroup>(hangar, "m_PanelToggleGroup").toggleButtons[tab]);
			FrameLoop.Step();
			return hangar;
		}

		/// <summary>
		/// The start menu's Models button opens the hangar on its first tab; the shipped model of that name is picked (and named, if a
		/// name is given), then the hangar's Workbench or Fly is pressed, and frames run until the program is there with
		/// the new copy loaded. Returns the copy's id.
		/// </summary>
		public static int PickModel(string model = "Heli", string name = null, bool workbench = true)
		{
			ApplicationManager a = app;
			ModelHangerDialog hangar = Hangar(0);
			ModelHangerPanel models = Get<ModelHangerPanel>(hangar, "m_ModelSelectPanel");
			Click(Icons(models).Find(i => i.modelSetup.modelName == model));
			FrameLoop.Step(); // the buttons follow the pick
			InputField field = Get<InputField>(hangar, "m_ModelNameText");
			Assert.Equal(model, field.text);
			if (name != null)
				field.text = name;
			int before = a.modelConfigId;
			Click(models, workbench ? "Workbench" : "Fly");
			WeldetroTypes.ApplicationState state = workbench ? WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH : WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT;
			Assert.True(RunUntil(() => Loaded(state) && a.modelConfigId != before && a.modelController && a.modelController.modelAvatar
				&& LoadingManager.instance.modelLoadingState == LoadingManager.ModelLoadingState.None, 3000));
			return a.modelConfigId;
		}

		/// <summary>
		/// A user's click on a button of the boot's UI: the object itself (a row that is the button), or the button found
		/// by its path under the object or else by its name among its children. As in Unity, a hidden or disabled
		/// button takes no click.
		/// </summary>
		public static void Click(Component parent, string path = null)
		{
			Transform found = path == null ? parent.transform : parent.transform.Find(path);
			Button button = found ? found.GetComponent<Button>() : Array.Find(parent.gameObject.GetComponentsInChildren<Button>(true), b => b.name == path);
			button.OnPointerClick(new PointerEventData(EventSystem.current));
		}

		/// <summary>A click on a button of the start menu, which at the workbench or in flight is the pause menu that Escape shows.</summary>
		public static void StartMenu(string button)
		{
			if (!UIManager.instance.startMenu.dialog.visible)
				FrameLoop.PressKey(KeyCode.Escape);
			Assert.True(RunUntil(() => UIManager.instance.startMenu.dialog.visible, 10));
			Click(UIManager.instance.startMenu, button);
		}

		/// <summary>
		/// The scene editor's scene opened as the user opens it: the scenery selector's custom filter, then its New.
		/// </summary>
		public static void NewCustomScene()
		{
			StartMenu("Sceneries");
			ScenerySelector selector = UIManager.instance.scenerySelector;
			Assert.True(RunUntil(() => selector.dialog.visible, 60));
			FrameLoop.Step();
			Click(selector, "ScenerySelect/Custom");
			Click(selector, "Custom/New");
			Assert.True(RunUntil(() => Loaded(WeldetroTypes.ApplicationState.WELDETRO_STATE_FLIGHT)
				&& UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "SceneEditor", 1200));
		}

		/// <summary>
		/// A click on a button of the quick menu (the flight's, at the workbench the workbench's), shown as the mouse moves.
		/// </summary>
		public static void QuickMenu(string button)
		{
			UIStateManager states = UIStateManager.instance;
			GameObject menu = app.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH ? states.m_QuickMenuWorkbench : states.m_QuickMenu;
			FrameLoop.MoveMouse(Input.mousePosition + Vector3.right);
			Assert.True(RunUntil(() => menu.activeSelf, 10));
			Click(menu.transform, button);
		}

		/// <summary>Runs frames until the condition holds; false if it never does within maxFrames.</summary>
		public static bool RunUntil(Func<bool> condition, int maxFrames = 600)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition())
					return true;
				FrameLoop.Step();
			}
			return condition();
		}
	}
}
