/*
 * Picks the startup path: Awake may turn XR off from a saved preference, and Start loads the
 * shader asset bundle from StreamingAssets before loading the "accurc" bundle and choosing the
 * next scene. That scene is "AccuRC" if the bundle loaded and "BootstrapExternal" if not, and both
 * settings of the drone-racer flag run this same check. The class also stores expected hashes of
 * the Steam API native library for each platform. An editor button refreshes them from the
 * project's plugin folders, and a separate method hashes the copy beside the player and compares
 * it with the stored value.
 */
using Rewired;
using Sirenix.OdinInspector;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.XR;

namespace weldetro
{
public class Splash : MonoBehaviour {
	
	[SerializeField] private bool m_IsDroneRacer = false;

	[SerializeField] private string m_WindowLibFile = "steam_api.dll";
	[SerializeField] private string m_WindowLibFile_x64 = "steam_api64.dll";
	[SerializeField] private string m_MacLibFile = "libsteam_api.dylib";

	[SerializeField] private string m_WindowLibHash = string.Empty;
	[SerializeField] private string m_WindowLibHash_x64 = string.Empty;
	[SerializeField] private string m_MacLibHash = string.Empty;

	public bool isDroneRacer {
		get { return m_IsDroneRacer; }
		set { m_IsDroneRacer = value; }
	}

    void LoadAccuRC() {

		try
		{
			string module_name = "accurc";
            string path = Path.Combine(Application.streamingAssetsPath, module_name);
            AssetBundle assetBundle = AssetBundle.LoadFromFile(path);

			// Unity's Object-to-bool conversion is false when LoadFromFile returned null, so a
			// missing or unreadable bundle file leads to the fallback scene.
			if (assetBundle == true) {

				SceneManager.LoadSceneAsync("AccuRC");

			} else {

				SceneManager.LoadSceneAsync("BootstrapExternal");
			}
        }
		catch (System.Exception e)
		{
            Debug.LogException(e);
		}


    }

	void LoadDroneRacer() {

		try
		{
			string module_name = "accurc";
			string path = Path.Combine(Application.streamingAssetsPath, module_name);	
            AssetBundle assetBundle = AssetBundle.LoadFromFile(path);

			if( assetBundle == true)
			{
				SceneManager.LoadSceneAsync("AccuRC");

			} else {

				SceneManager.LoadSceneAsync("BootstrapExternal");
			}
		}
		catch (System.Exception e)
		{
			Debug.LogException(e);
		}
	}

	void LoadShaders() {

		string module_name = "shaders";
		string module_name_lower = module_name.ToLower();

		string path = Path.Combine(Application.streamingAssetsPath, module_name_lower);
		// The returned bundle is not kept, but it stays loaded until unloaded, so its assets
		// remain available to the scenes loaded afterwards.
		AssetBundle.LoadFromFile(path);
	}

	void HashCheck() {

		if (Application.platform == RuntimePlatform.WindowsPlayer) {

			string windows_env = System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
			string windows_6432 = System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432");

			// On 64-bit Windows a 32-bit process sees "x86" in PROCESSOR_ARCHITECTURE and "AMD64"
			// in PROCESSOR_ARCHITEW6432, so checking both picks the x64 library for any 64-bit OS.
			if ((windows_env == "AMD64") || (windows_6432 == "AMD64")) {

				// The "./" path resolves against the process working directory, where the player's
				// library is expected to sit.
				string hash_x64 = PluginManager.GetFileHash("./" + m_WindowLibFile_x64);

				if (hash_x64 != m_WindowLibHash_x64) {
				}

			} else {

				string hash = PluginManager.GetFileHash("./" + m_WindowLibFile);

				if (hash != m_WindowLibHash) {
				}
			}

		} else if (Application.platform == RuntimePlatform.OSXPlayer) {

			string hash = PluginManager.GetFileHash("./" + m_MacLibFile);

			if (hash != m_MacLibHash) {
			}
		}
	}

	// Use this for initialization
	void Awake() {
		
		// The default of 1 leaves XR as configured unless the preference has been explicitly set
		// to 0.
		int enable_vr = PlayerPrefs.GetInt("enableVR", 1);
		
        if (enable_vr == 0) {
					
				    XRSettings.enabled = false;
        }
	}

	// Use this for initialization
	void Start() {

        LoadShaders();

		if (m_IsDroneRacer == false) {
			LoadAccuRC();
		} else {
			LoadDroneRacer();
		}
	}

	// Update is called once per frame
	void Update() {

	}

	/// <summary>
	/// The Odin attribute shows this as an inspector button; the "./Assets/Plugins" paths only
	/// resolve with the Unity project folder as the working directory.
	/// </summary>
	[Button]
	public void UpdateFileHashes() {

		m_WindowLibHash = PluginManager.GetFileHash("./Assets/Plugins/x86/" + m_WindowLibFile);
		m_WindowLibHash_x64 = PluginManager.GetFileHash("./Assets/Plugins/x86_64/" + m_WindowLibFile_x64);
		m_MacLibHash = PluginManager.GetFileHash("./Assets/Plugins/" + m_MacLibFile);
	}
}
}
