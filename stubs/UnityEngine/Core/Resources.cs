// Stand-in for Unity's UnityEngine.Resources and AssetBundle (engine not in this repository). The build's Resources
// hold data assets only: a ScriptableObject as its serialized fields in JSON, or a prefab as its components' (by
// full type name), in Resources/<path>.json beside the program, loaded once per path as Unity does; anything else is
// not found. A bundle file that exists loads, a missing one gives null, as in Unity; a bundle's assets are art,
// which is not here: each asset is the blank placeholder the start hands in for it (AssetBundle.placeholder), or null.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();

		public static Object Load(string path)
		{
			return null;
		}

		public static Object Load(string path, System.Type systemTypeInstance)
		{
			if (!typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance) && systemTypeInstance != typeof(GameObject))
				return null;
			string key = systemTypeInstance.FullName + ":" + path;
			Object asset;
			if (s_Assets.TryGetValue(key, out asset) && asset != null)
				return asset;
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
			if (!File.Exists(file))
				return null;
			var settings = new JsonSerializerSettings { ContractResolver = new UnityContractResolver(), ObjectCreationHandling = ObjectCreationHandling.Replace };
			if (systemTypeInstance == typeof(GameObject))
				asset = Prefab(File.ReadAllText(file), settings);
			else
			{
				asset = ScriptableObject.CreateInstance(systemTypeInstance);
				JsonConvert.PopulateObject(File.ReadAllText(file), asset, settings);
			}
			asset.name = Path.GetFileName(path);
			s_Assets[key] = asset;
			return asset;
		}

		// A prefab: its components by full type name, each with its serialized fields. As an asset it is in no scene: an
		// inactive object that no scene load unloads.
		static GameObject Prefab(string json, JsonSerializerSettings settings)
		{
			GameObject prefab = new GameObject();
			prefab.SetActive(false);
			Object.DontDestroyOnLoad(prefab);
			foreach (var component in Newtonsoft.Json.Linq.JObject.Parse(json).Properties())
			{
				Type type = null;
				foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
					type = type ?? assembly.GetType(component.Name);
				JsonConvert.PopulateObject(component.Value.ToString(), prefab.AddComponent(type), settings);
			}
			return prefab;
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			op.Queue();
			return op;
		}
	}

	public sealed class AssetBundleRequest : AsyncOperation
	{
	}

	public sealed class AssetBundleCreateRequest : AsyncOperation
	{
		internal string m_Path;
		AssetBundle m_Bundle;

		public AssetBundle assetBundle
		{
			get { return m_Bundle; }
		}

		internal override void Tick()
		{
			if (!isDone)
				m_Bundle = AssetBundle.LoadFromFile(m_Path);
			base.Tick();
		}
	}

	public sealed class AssetBundle : Object
	{
		static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();
		string m_Path;

		AssetBundle()
		{
		}

		internal static void Clear()
		{
			s_Loaded.Clear();
		}

		public static AssetBundle LoadFromFile(string path)
		{
			if (!File.Exists(path))
			{
				Debug.LogError("Unable to open archive file: " + path);
				return null;
			}
			string full = Path.GetFullPath(path);
			foreach (AssetBundle b in s_Loaded)
				if (b.m_Path == full)
				{
					Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
					return null;
				}
			AssetBundle bundle = new AssetBundle();
			bundle.m_Path = full;
			bundle.name = Path.GetFileName(path);
			s_Loaded.Add(bundle);
			return bundle;
		}

		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			AssetBundleCreateRequest r = new AssetBundleCreateRequest();
			r.m_Path = path;
			r.Queue();
			return r;
		}

		public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles()
		{
			return s_Loaded.ToArray();
		}

		// The placeholder for an asset: (bundle name, asset name, asset type) to the object that stands for it.
		public static Func<string, string, Type, Object> placeholder;

		public T LoadAsset<T>(string name) where T : Object
		{
			return placeholder != null ? placeholder(this.name, name, typeof(T)) as T : null;
		}

		public AssetBundleRequest LoadAssetAsync<T>(string name)
		{
			AssetBundleRequest r = new AssetBundleRequest();
			r.Queue();
			return r;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			s_Loaded.Remove(this);
			Destroy(this);
		}
	}
}
