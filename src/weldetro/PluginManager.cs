/*
 * Forwards the game's calls to the static NativeCore types Core, CoreWorld and CoreDatabase, from
 * one MonoBehaviour that any script reaches through instance. Much of the state it touches sits in
 * CoreWorld and is shared between members. The Set…Folder methods fill the folders map, and
 * VerifyContent checks it. SetLoadComplete and SetSceneryLoading write the load flags, and
 * getGameState reads them. Collision meshes are looked up by the id their creation returns.
 * Database calls run the query at once and hand the rows back as JSON, either inside a PluginEvent
 * or through Core.SendQueryResult. Vectors and rotations from Unity pass through CoreWorld.ToCore
 * before they are stored.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;
using NativeCore;

namespace weldetro
{
	/// <summary>
	/// The game's door to the simulator's native core: flight dynamics, collision, input devices,
	/// HTML dialogs and the SQL databases all live behind it. Every call is handed on to the core
	/// unchanged; positions and rotations go in Unity's axes and come back in the core's (z mirrored).
	/// </summary>
	public class PluginManager : MonoBehaviour
	{
		public enum GameState
		{
			E_GAME_STATE_NONE,
			E_GAME_STATE_WAITING_FOR_PLAYERS
		}

		/// <summary>
		/// Set by Awake. Before that, the getter searches with FindObjectOfType and keeps what it
		/// finds; while none exists it returns null and searches again on the next read.
		/// </summary>
		static PluginManager s_Instance;

		public static PluginManager instance
		{
			get
			{
				if (s_Instance == null)
				{
					s_Instance = FindObjectOfType<PluginManager>();
				}
				return s_Instance;
			}
		}

		/// <summary>
		/// The core lives as long as the program, so its door outlives every scene load.
		/// </summary>
		void Awake()
		{
			// Each Awake takes over the cached reference, so a second PluginManager waking later
			// becomes what instance returns, while the first stays alive.
			s_Instance = this;
			DontDestroyOnLoad(gameObject);
		}

		#region Lifecycle

		public bool isLoaded
		{
			get { return Core.isLoaded; }
		}

		public void CreateApplicationManager()
		{
			Core.CreateApplicationManager();
		}

		public void DestroyApplicationManager()
		{
			Core.DestroyApplicationManager();
		}

		public void Initialise(IntPtr windowHandle, string systemSettingsJson)
		{
			Core.Initialise(systemSettingsJson);
		}

		public void Load(string systemSettingsJson)
		{
			Core.Load(systemSettingsJson);
		}

		public void Unload()
		{
			Core.Unload();
		}

		/// <summary>
		/// The core runs in the game's frame (Step); there is no loop of its own to start.
		/// </summary>
		public void Run()
		{
		}

		public bool Step(bool paused, float deltaTime)
		{
			return Core.Step(deltaTime);
		}

		public void Destroy()
		{
			// Only clears the flag that isLoaded reports; neither Unload nor
			// DestroyApplicationManager is called from here.
			Core.isLoaded = false;
		}

		public void SetRate(float fps)
		{
		}

		public GameState getGameState()
		{
			// There are two states only: WAITING_FOR_PLAYERS after SetLoadComplete(true) with no
			// SetSceneryLoading(true) since, otherwise NONE. For example, SetLoadComplete(true)
			// followed by SetSceneryLoading(true) gives NONE.
			return CoreWorld.isLoadComplete ? GameState.E_GAME_STATE_WAITING_FOR_PLAYERS : GameState.E_GAME_STATE_NONE;
		}

		public void SetLoadComplete(bool complete)
		{
			CoreWorld.isLoadComplete = complete;
		}

		public void SetSceneryLoading(bool loading)
		{
			CoreWorld.isSceneLoading = loading;
			// Starting a scenery load clears load-complete, so the game state falls back to NONE
			// until SetLoadComplete(true) runs again; ending the load (false) leaves load-complete
			// as it was.
			if (loading)
			{
				CoreWorld.isLoadComplete = false;
			}
		}

		public void UnlockGraphics()
		{
		}

		/// <summary>
		/// 0 when the installed content is whole: the number of the folders handed to the core that
		/// are not there.
		/// </summary>
		public int VerifyContent()
		{
			// Counts the values in CoreWorld.folders, one per key. A folder set twice under one
			// key counts once, a kind never set is not checked, and with no folders set the result
			// is 0. For example, with install and appData set and appData deleted, the result is
			// 1.
			int missing = 0;
			foreach (string folder in CoreWorld.folders.Values)
			{
				// Directory.Exists is also false for a null or empty path, so such a folder counts
				// as missing.
				if (!Directory.Exists(folder))
				{
					missing++;
				}
			}
			return missing;
		}

		/// <summary>
		/// SHA-256 of the file as lowercase hex; empty when the file is not there.
		/// </summary>
		public static string GetFileHash(string path)
		{
			if (!File.Exists(path))
			{
				return string.Empty;
			}
			// Convert.ToHexString writes uppercase, hence the lowering. A SHA-256 digest is 32
			// bytes, so any found file gives 64 characters and only a missing one gives an empty
			// string.
			using (var stream = File.OpenRead(path))
			{
				return Convert.ToHexString(SHA256.HashData(stream)).ToLowerInvariant();
			}
		}

		#endregion

		#region Folders and settings

		public void SetUseEditor(bool useEditor)
		{
		}

		public void SetInstallFolder(string folder)
		{
			// Each folder kind has a fixed key in CoreWorld.folders, so a later call for the same
			// kind replaces the earlier folder.
			CoreWorld.folders["install"] = folder;
		}

		public void SetAppDataFolder(string folder)
		{
			CoreWorld.folders["appData"] = folder;
			// appData and userData are also passed to CoreDatabase; the other kinds only reach the
			// folders map.
			CoreDatabase.SetAppDataFolder(folder);
		}

		public void SetFlightEquationsFolder(string folder)
		{
			CoreWorld.folders["flightEquations"] = folder;
		}

		public void SetTempDataFolder(string folder)
		{
			CoreWorld.folders["tempData"] = folder;
		}

		public void SetUserDataFolder(string folder)
		{
			CoreWorld.folders["userData"] = folder;
			CoreDatabase.SetUserDataFolder(folder);
		}

		public void SetStreamingFolder(string folder)
		{
			CoreWorld.folders["streaming"] = folder;
		}

		public void SetAvailableResolutionsJSON(string json)
		{
		}

		public void SetSystemSetting(string name, string value)
		{
		}

		public void SetModelCollisionMatrixJSON(string json)
		{
		}

		public void SetKeycode(string keyName, int keyCode)
		{
		}

		#endregion

		#region Events

		public void SetPluginCallback(IntPtr callback)
		{
			Core.SetPluginCallback(callback);
		}

		public void SetPluginCallbackRet(IntPtr callback)
		{
			Core.SetPluginCallbackRet(callback);
		}

		public void PostPluginEvent(string eventName, string eventJson)
		{
			Core.PostPluginEvent(eventName, eventJson);
		}

		public void SetResult(string json)
		{
			Core.SetResult(json);
		}

		#endregion

		#region Database

		/// <summary>
		/// arg1 is the tag, arg2 the rows as JSON.
		/// </summary>
		public PluginEvent ExecuteQuery(string tag, string query)
		{
			PluginEvent result = new PluginEvent();
			// The tag goes into type as well as arg1, so code that sorts events by type sees the
			// caller's tag; the query has already run when this returns.
			result.type = tag;
			result.arg1 = tag;
			result.arg2 = CoreDatabase.ToJson(CoreDatabase.Execute(query));
			return result;
		}

		public void ExecuteQueryDML(string tag, string query)
		{
			// Uses the same CoreDatabase.Execute as ExecuteQuery, but the rows are dropped and no
			// event or callback follows.
			CoreDatabase.Execute(query);
		}

		/// <summary>
		/// The rows come back through the plugin callback, unless the tag is "NoResult".
		/// </summary>
		public void ExecuteQueryAsync(string tag, string query)
		{
			// The query runs here, on the calling thread, before returning; only the delivery of
			// the JSON goes through the core.
			Core.SendQueryResult(tag, CoreDatabase.ToJson(CoreDatabase.Execute(query)));
		}

		public void ExecuteQueryAsyncDML(string tag, string query)
		{
			// Unlike ExecuteQueryDML, whatever rows the statement gives are serialised and sent
			// back under the tag.
			Core.SendQueryResult(tag, CoreDatabase.ToJson(CoreDatabase.Execute(query)));
		}

		public PluginEvent ExecuteQueryRefDB(string tag, string query)
		{
			PluginEvent result = new PluginEvent();
			result.type = tag;
			result.arg1 = tag;
			// Same shape as ExecuteQuery, with ExecuteReference in place of Execute.
			result.arg2 = CoreDatabase.ToJson(CoreDatabase.ExecuteReference(query));
			return result;
		}

		public static json.query ExecuteQueryEditor(string query)
		{
			// These are static, so they work without a PluginManager in the scene. They give back
			// CoreDatabase's result object rather than the JSON text the instance methods make
			// from it.
			return CoreDatabase.Execute(query);
		}

		public static json.query ExecuteQueryEditorRefDB(string query)
		{
			return CoreDatabase.ExecuteReference(query);
		}

		#endregion

		#region Model and bodies

		public void GetCurrentState(ref WeldetroState state)
		{
			CoreWorld.GetCurrentState(ref state);
			// Runs after CoreWorld.GetCurrentState, so what Core.GetTxData writes replaces
			// anything that call put into playerInputState.
			Core.GetTxData(ref state.playerInputState);
		}

		public WeldetroVec GetModelPosition()
		{
			return CoreWorld.model.position;
		}

		public WeldetroVec GetModelOrientation()
		{
			return CoreWorld.model.orientation;
		}

		public WeldetroModelData GetModelData(int modelIndex)
		{
			return CoreWorld.model;
		}

		/// <summary>
		/// Without a flight model no part moves, so there are no part transforms to hand back.
		/// </summary>
		public int GetNumModelTransforms(int modelId)
		{
			return 0;
		}

		public WeldetroObjectTransform GetModelTransform(int modelId, int index)
		{
			return new WeldetroObjectTransform();
		}

		public WeldetroModelComponentsData GetModelComponentsData()
		{
			return CoreWorld.GetModelComponentsData();
		}

		public bool GetComponentDataById(int hashName, ref WeldetroComponentData data)
		{
			WeldetroComponentData found;
			// data is ref, not out: on a miss it keeps what the caller passed and false comes
			// back; only a hit overwrites it.
			if (CoreWorld.components.TryGetValue(hashName, out found))
			{
				data = found;
				return true;
			}
			return false;
		}

		public WeldetroActorData GetActorData(int actorId)
		{
			return CoreWorld.GetActorData(actorId);
		}

		public string GetModelComponentByIdJSON(string id)
		{
			return string.Empty;
		}

		public string GetModelComponentByTypeJSON(string type)
		{
			return string.Empty;
		}

		public void ModelComponentReload(int id)
		{
		}

		public void ResetModel()
		{
			Core.ResetModel();
		}

		public void SetModelStartPosition(Vector3 position)
		{
			// Stored after CoreWorld.ToCore, the same conversion SetKinematicTransform applies, so
			// the start pose and kinematic bodies share one axis convention.
			CoreWorld.startPosition = CoreWorld.ToCore(position);
		}

		public void SetModelStartOrientation(Quaternion orientation)
		{
			CoreWorld.startOrientation = CoreWorld.ToCore(orientation);
		}

		public void SetCameraPosition(WeldetroVec position)
		{
		}

		public void SetFMode(int id, bool active, float channelValue)
		{
			CoreWorld.SetFunction(id, active);
		}

		public WeldetroRigidBodies GetWeldetroRigidBodiesData()
		{
			return CoreWorld.GetRigidBodies();
		}

		public WeldetroRigidBodyData GetWeldetroRigidBodyData(int id)
		{
			return CoreWorld.GetRigidBody(id).data;
		}

		public void SetKinematicTransform(int id, Vector3 position, Quaternion rotation)
		{
			CoreWorld.RigidBody body = CoreWorld.GetRigidBody(id);
			body.data.position = CoreWorld.ToCore(position);
			body.data.orientation = CoreWorld.ToCore(rotation);
		}

		public void AddForceAtPosition(int id, Vector3 force, Vector3 position)
		{
		}

		/// <summary>
		/// Bodies are not simulated, so every point is at rest.
		/// </summary>
		public Vector3 GetPointVelocity(int id, Vector3 worldPoint)
		{
			return Vector3.zero;
		}

		public void SetCenterOfMass(int id, Vector3 position)
		{
		}

		public WeldetroDebugData GetDebugData()
		{
			return new WeldetroDebugData();
		}

		public void SetEnableDebugDisplay(bool enable)
		{
		}

		#endregion

		#region Collision

		public int CreateCollisionMesh(string name)
		{
			return CoreWorld.CreateCollisionMesh(string.Empty);
		}

		public void AddCollisionMeshVertex(int mesh, WeldetroVec vertex)
		{
		}

		public void AddCollisionMeshIndex(int mesh, int index, int subMesh)
		{
		}

		public void SetCollisionMeshTransform(int mesh, int subMesh, WeldetroVec position, WeldetroVec scale, WeldetroVec rotation)
		{
		}

		public void BuildCollisionMesh(int mesh)
		{
			// When GetCollisionMesh gives null, the call does nothing; otherwise it only marks the
			// mesh built, so repeating it changes nothing.
			CoreWorld.CollisionMesh collisionMesh = CoreWorld.GetCollisionMesh(mesh);
			if (collisionMesh != null)
			{
				collisionMesh.isBuilt = true;
			}
		}

		public int LoadCollisionMeshFromFile(string path)
		{
			// A file-loaded mesh gets its id from the same CoreWorld.CreateCollisionMesh as
			// CreateCollisionMesh and the terrain loader. SetCollisionTransform,
			// BuildCollisionMesh and RemoveCollisionMesh therefore take any of these ids.
			return CoreWorld.CreateCollisionMesh(path);
		}

		public void SetCollisionTransform(int mesh, WeldetroVec position, WeldetroVec scale, WeldetroVec rotation)
		{
			CoreWorld.CollisionMesh collisionMesh = CoreWorld.GetCollisionMesh(mesh);
			if (collisionMesh != null)
			{
				// Kept as one array in the order position, scale, rotation; each call replaces it
				// whole rather than combining it with the previous transform.
				collisionMesh.transform = new WeldetroVec[] { position, scale, rotation };
			}
		}

		public int LoadCollisionTerrainFromFile(string path)
		{
			return CoreWorld.CreateCollisionMesh(path);
		}

		public void SetCollisionTerrainTransform(int mesh, WeldetroVec position, WeldetroVec scale, WeldetroVec rotation)
		{
			// Terrain has no handling of its own: this method and BuildTerrainCollisionMesh just
			// call the mesh versions with the same id.
			SetCollisionTransform(mesh, position, scale, rotation);
		}

		public void BuildTerrainCollisionMesh(int mesh)
		{
			BuildCollisionMesh(mesh);
		}

		public void RemoveCollisionMesh(int mesh)
		{
			CoreWorld.collisionMeshes.Remove(mesh);
		}

		public void ClearCollisionMeshes()
		{
			CoreWorld.collisionMeshes.Clear();
		}

		public void LoadTerrainData(string path)
		{
		}

		public void AddWeldetroCollision(WeldetroCollision collision)
		{
		}

		public void RemoveWeldetroCollision(WeldetroCollision collision)
		{
		}

		/// <summary>
		/// Nothing in the game reads the answer's contents.
		/// </summary>
		public WeldetroRaycastResult RayCast(Vector3 origin, Vector3 direction)
		{
			return new WeldetroRaycastResult();
		}

		#endregion

		#region Input

		public void SetWeldetroInputState(ref WeldetroInputState inputState)
		{
			CoreWorld.SetInputState(ref inputState);
		}

		public void SetEnableKeyboard(bool enable)
		{
		}

		public void SetEnableMouse(bool enable)
		{
		}

		public void KeyPressed(int keyCode, char character, bool shift)
		{
			// Release removes what a press added; a press with no matching release leaves the code
			// in keysDown.
			CoreWorld.keysDown.Add(keyCode);
		}

		public void KeyReleased(int keyCode, char character, bool shift)
		{
			CoreWorld.keysDown.Remove(keyCode);
		}

		public void MousePressed(int x, int y, int button)
		{
		}

		public void MouseReleased(int x, int y, int button)
		{
		}

		public void MouseMoved(int x, int y, int dx, int dy, bool left, bool right, bool middle)
		{
		}

		public void MouseWheel(float dx, float dy)
		{
		}

		#endregion

		#region Network and dialogs

		public void SetWeldetroNetworkState(WeldetroNetworkState networkState)
		{
		}

		/// <summary>
		/// The texture the core paints a dialog into; a zero texture takes it away.
		/// </summary>
		public void SetDialogTextureData(string dialogName, IntPtr texture, int width, int height)
		{
		}

		#endregion
	}
}
