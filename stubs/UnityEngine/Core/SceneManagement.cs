// Stand-in for Unity's UnityEngine.SceneManagement (engine not in this repository). There are no scene files:
// loading a scene by name makes a new scene the active one, holding the content the start hands in (content).
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1
	}

	public struct Scene
	{
		int m_Handle;

		internal Scene(int handle)
		{
			m_Handle = handle;
		}

		internal int handle
		{
			get { return m_Handle; }
		}

		SceneManager.SceneData Data
		{
			get
			{
				SceneManager.SceneData d;
				SceneManager.s_Scenes.TryGetValue(m_Handle, out d);
				return d;
			}
		}

		public string name
		{
			get { SceneManager.SceneData d = Data; return d != null ? d.name : null; }
		}

		public int buildIndex
		{
			get { SceneManager.SceneData d = Data; return d != null ? d.buildIndex : -1; }
		}

		public GameObject[] GetRootGameObjects()
		{
			List<GameObject> list = new List<GameObject>();
			GetRootGameObjects(list);
			return list.ToArray();
		}

		public void GetRootGameObjects(List<GameObject> rootGameObjects)
		{
			rootGameObjects.Clear();
			foreach (Object o in EngineState.LiveObjects())
			{
				GameObject go = o as GameObject;
				if (go != null && go.m_Transform.m_Parent == null && go.m_Scene == m_Handle)
					rootGameObjects.Add(go);
			}
		}

		public static bool operator ==(Scene lhs, Scene rhs)
		{
			return lhs.m_Handle == rhs.m_Handle;
		}

		public static bool operator !=(Scene lhs, Scene rhs)
		{
			return lhs.m_Handle != rhs.m_Handle;
		}

		public override bool Equals(object other)
		{
			return other is Scene && ((Scene)other).m_Handle == m_Handle;
		}

		public override int GetHashCode()
		{
			return m_Handle;
		}
	}

	public static class SceneManager
	{
		internal sealed class SceneData
		{
			public string name;
			public int buildIndex;
			public bool isLoaded;
		}

		internal static Dictionary<int, SceneData> s_Scenes = new Dictionary<int, SceneData>();
		static Dictionary<string, int> s_BuildIndices = new Dictionary<string, int>();
		static int s_NextHandle;
		static int s_Active;
		static int s_DontDestroyOnLoad;

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static event UnityAction<Scene> sceneUnloaded;

		// A scene's content is art, which is not here: the start hands in what stands for it, made as the scene
		// loads (its objects are the scene's, and awake before sceneLoaded is raised).
		public static UnityAction<Scene> content;

		static SceneManager()
		{
			Reset();
		}

		internal static void Reset()
		{
			s_Scenes.Clear();
			s_BuildIndices.Clear();
			s_NextHandle = 0;
			sceneLoaded = null;
			sceneUnloaded = null;
			content = null;
			s_DontDestroyOnLoad = NewScene("DontDestroyOnLoad", -1);
			s_Active = NewScene("", -1);
		}

		static int NewScene(string name, int buildIndex)
		{
			int h = ++s_NextHandle;
			s_Scenes[h] = new SceneData { name = name, buildIndex = buildIndex, isLoaded = true };
			return h;
		}

		internal static int ActiveHandle
		{
			get { return s_Active; }
		}

		internal static int DontDestroyOnLoadHandle
		{
			get { return s_DontDestroyOnLoad; }
		}

		public static Scene GetActiveScene()
		{
			return new Scene(s_Active);
		}

		// Loads on the next frame, as Unity does.
		public static void LoadScene(string sceneName)
		{
			LoadSceneAsync(sceneName);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			AsyncOperation op = new SceneLoadOperation();
			op.m_OnActivate = () => Load(sceneName, LoadSceneMode.Single);
			op.Queue();
			return op;
		}

		static void Load(string sceneName, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
			{
				foreach (KeyValuePair<int, SceneData> kv in new List<KeyValuePair<int, SceneData>>(s_Scenes))
				{
					if (kv.Key == s_DontDestroyOnLoad || !kv.Value.isLoaded)
						continue;
					foreach (GameObject go in new Scene(kv.Key).GetRootGameObjects())
						EngineState.DestroyNow(go);
					kv.Value.isLoaded = false;
					if (sceneUnloaded != null)
						sceneUnloaded(new Scene(kv.Key));
				}
			}
			int index;
			// Build indices here follow the order in which scene names are first loaded, so the
			// first new name gets 0 and the next gets 1, and any name loads. In Unity, the index
			// comes from the Build Settings list, and a scene that is not in that list fails to
			// load.
			if (!s_BuildIndices.TryGetValue(sceneName, out index))
			{
				index = s_BuildIndices.Count;
				s_BuildIndices[sceneName] = index;
			}
			int h = NewScene(sceneName, index);
			if (mode == LoadSceneMode.Single)
				s_Active = h;
			Time.s_LevelLoadTime = Time.time;
			if (content != null)
				content(new Scene(h));
			if (sceneLoaded != null)
				sceneLoaded(new Scene(h), mode);
			if (mode == LoadSceneMode.Single)
				EngineState.SendToActive("OnLevelWasLoaded", index);
		}
	}

	// A scene load: finishes on the first frame after it was asked for.
	internal sealed class SceneLoadOperation : AsyncOperation
	{
		int m_Frame = Time.frameCount;

		internal override void Tick()
		{
			if (Time.frameCount > m_Frame)
				base.Tick();
		}
	}
}
