/*
 * Connects a graphics settings panel to Unity's Screen, QualitySettings and XR settings and to the
 * app's settings stores. When the component is enabled, Setup fills every dropdown and switch from
 * the engine, PlayerPrefs and the database while isInitialising is true, so the change handlers
 * fired by those assignments return at once. After that, each UI handler applies its choice to the
 * engine or to ApplicationManager and saves it through SQL updates, DatabaseManager setters,
 * PlayerPrefs, or a mix of these. Update repaints the dropdown captions every frame, and the
 * resolution-scale slider is saved only when the component is disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Linq;

using weldetro.json;
using weldetro;

namespace weldetro
{
	public class SystemSettingsGraphics : MonoBehaviour
	{
		[SerializeField]
		private SettingsDropDown m_RenderQualityDropdown;

		[SerializeField]
		private SettingsDropDown m_ResolutionDropdown;

		[SerializeField]
		private SettingsDropDown m_AntiAliasingDropdown;

		[SerializeField]
		private SettingsDropDown m_TargetFrameRateDropdown;

		[SerializeField]
		private SettingsDropDown m_WorkbenchDropdown;

		[SerializeField]
		private SettingsSwitch m_FullscreenSwitch;

		[SerializeField]
		private SettingsSwitch m_VsyncSwitch;

		[SerializeField]
		private SettingsSwitch m_AaSwitch;

		[SerializeField]
		private SettingsSwitch m_SimpleLightingSwitch;

		[SerializeField]
		private SettingsSwitch m_ShadowsSwitch;

		[SerializeField]
		private SettingsSwitch m_GpuOptimisationsSwitch;

		[SerializeField]
		private SettingsSwitch m_RotorDiscBlurSwitch;

		[SerializeField]
		private SettingsSwitch m_EnableVRSwitch;

		[SerializeField]
		private SettingsSwitch m_AutoSelectWBSwitch;

		[SerializeField]
		private SettingsSlider m_ResolitionScale;

		/// <summary>
		/// Keyed by the "W x H" label, so modes that differ only in refresh rate become one entry.
		/// OnResolutionChanged maps a dropdown index back to an entry by position in Values, so
		/// that position order must match the order Setup used to build the options.
		/// </summary>
		[SerializeField]
		private Dictionary<string, weldetro.json.resolution_entry> m_ResolutionEntries = new Dictionary<string, weldetro.json.resolution_entry>();

		/// <summary>
		/// While true, every change handler returns without applying or saving. This lets Setup
		/// assign control values without writing them back.
		/// </summary>
		private bool m_IsInitialising;

		/// <summary>
		/// Parallel to antiAliasingOptionStrings: dropdown index i means antiAliasingOptions[i]
		/// MSAA samples. For example, "Medium" at index 2 means 4. Both lists must keep the same
		/// length and order.
		/// </summary>
		private List<int> antiAliasingOptions = new List<int> { 0, 2, 4, 8 };
		private List<string> antiAliasingOptionStrings = new List<string> { "Off", "Low", "Medium", "High" };

		public bool isInitialising { get { return m_IsInitialising; } set { m_IsInitialising = value; } }


		void OnBecameVisible ()
		{

		}

		/// <summary>
		/// Rebuilds the panel each time it is enabled, so it shows values that changed while it was
		/// hidden.
		/// </summary>
		void OnEnable ()
		{
			Setup ();
		}

		void OnDisable ()
		{
			if (m_ResolitionScale) {
				// Saved under resolution_scale. Setup reads it back with a default of 100.
				float val = m_ResolitionScale.GetValueAsFloat ();
				PlayerPrefs.SetFloat ("resolution_scale", val);
			}
		}

		/// <summary>
		/// Repaints the caption from the dropdown's current value, skipping missing components.
		/// </summary>
		void RefreshValue (SettingsDropDown settingsDropDown)
		{
			if (settingsDropDown) {
				Dropdown dropdown = settingsDropDown.dropdown;
				if (dropdown) {
					dropdown.RefreshShownValue ();
				}
			}
		}

		private void Update ()
		{
			RefreshValue (m_RenderQualityDropdown);

			// The caption is overwritten with the live screen size rather than the selected
			// option. It therefore stays correct when the current size is not in the list.
			m_ResolutionDropdown.dropdown.captionText.text = Screen.width.ToString () + " x " + Screen.height.ToString ();

			RefreshValue (m_AntiAliasingDropdown);
			RefreshValue (m_TargetFrameRateDropdown);


		}

		/// <summary>
		/// Chooses the quality string by the selected option's text, not its index. Setup fills the
		/// options from QualitySettings.names, so a name outside the five handled here keeps "off".
		/// </summary>
		public void OnRenderQualityChanged (int val)
		{
			if (isInitialising)
				return;
			
			ApplicationManager appManager = ApplicationManager.instance;
			if (appManager) {
				string renderQuality = "off";
				int max_static_entities = -1;
				if (m_RenderQualityDropdown) {
					Dropdown dropdown = m_RenderQualityDropdown.dropdown;
					if (dropdown) {
						string selectedText = dropdown.options [dropdown.value].text;
						if (selectedText == "Ultra Low") {
							renderQuality = "off";
							max_static_entities = 30;
						} else if (selectedText == "Low") {
							renderQuality = "low";
						} else if (selectedText == "Medium") {
							renderQuality = "medium";
						} else if (selectedText == "High") {
							renderQuality = "high";
						} else if (selectedText == "Ultra High") {
							renderQuality = "ultrahigh";
						}
					}
					// Runs even when the Dropdown component is missing, in which case "off" is
					// applied and stored.
					appManager.setRenderQuality (renderQuality);


					string query_str = "update settings set value='" + renderQuality + "' where param = 'renderquality'";
					appManager.ExecuteQuery (query_str);

				}
			}
		}

		public void OnResolutionChanged (int val)
		{
			if (isInitialising)
				return;
			
			if (m_ResolutionDropdown) {
				// For example, value 2 picks the third distinct "W x H" entry. The current
				// fullscreen mode is kept.
				weldetro.json.resolution_entry entry = m_ResolutionEntries.Values.ElementAt (m_ResolutionDropdown.dropdown.value);
				Screen.SetResolution (entry.width, entry.height, Screen.fullScreen);
			}
		}

		public void OnAntiAliasingChanged (int val)
		{
			if (isInitialising)
				return;
			
			if (m_AntiAliasingDropdown) {
				// Maps the index to a sample count, for example index 3 gives 8. This handler only
				// stores the value in the database and PlayerPrefs; it does not set
				// QualitySettings.antiAliasing.
				int antialiasing = antiAliasingOptions [ m_AntiAliasingDropdown.dropdown.value ];

				ApplicationManager appManager = ApplicationManager.instance;
				if (appManager) {
					string query_str = "update settings set value='" + antialiasing + "' where param = 'fsaa'";
					appManager.ExecuteQuery (query_str);
				
					PlayerPrefs.SetInt ("fsaa", antialiasing);
				} 
			}
		}

		public void OnTargetFrameRateChanged (int val)
		{
			if (isInitialising)
				return;
			if (m_TargetFrameRateDropdown) {
				string selected_text = m_TargetFrameRateDropdown.dropdown.options [ m_TargetFrameRateDropdown.dropdown.value].text;
				// The options come from the numeric array in Setup, so their text parses as an
				// integer.
				int targetFrameRate = int.Parse (selected_text);

				ApplicationManager appManager = ApplicationManager.instance;
				if (appManager) {
					appManager.SetupFPS (targetFrameRate);
					string query_str = "update settings set value='" + targetFrameRate + "' where param = 'framerate'";
					appManager.ExecuteQuery (query_str);

					// Kept as a float, so readers of framerate must use PlayerPrefs.GetFloat.
					PlayerPrefs.SetFloat ("framerate", targetFrameRate);
				}
			}

		}



		public void OnWorkbenchChanged (int val)
		{
			if (isInitialising)
				return;
			
			ApplicationManager appManager = ApplicationManager.instance;
			if (appManager) {
				// Stores the dropdown index itself. Setup assigns it straight back to the dropdown
				// value, so the option order defines what each number means.
				appManager.SetSettingAsInt ("workbench", m_WorkbenchDropdown.dropdown.value); 

				// Reloads the scene only when the workbench is showing, so the change appears at
				// once.
				if (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH) {
					appManager.LoadWorkbenchScene ();
				}
			}
		}

		public void OnFullscreenToggled ()
		{
			if (isInitialising)
				return;
			
			if (m_FullscreenSwitch) {
				if (m_FullscreenSwitch.isOn) {
					Screen.fullScreen = true;
				} else {
					Screen.fullScreen = false;
				}

				ApplicationManager appManager = ApplicationManager.instance;
				if (appManager) {
					string val = m_FullscreenSwitch.isOn ? "yes" : "no";
					// Saved as "yes"/"no" text, not as a number.
					string query_str = "update settings set value='" + val + "' where param = 'fullscreen'";
					appManager.ExecuteQuery (query_str);
				}
			}
		}

		public void OnVsyncToggled ()
		{
			if (isInitialising)
				return;
			
			if (m_VsyncSwitch) {
				if (m_VsyncSwitch.isOn) {
					// A vSyncCount of 1 syncs each frame to the display refresh. With 0,
					// Application.targetFrameRate governs the frame rate. Setup treats any count
					// of 1 or more as on.
					QualitySettings.vSyncCount = 1;
				} else {
					QualitySettings.vSyncCount = 0;
				}

				ApplicationManager appManager = ApplicationManager.instance;
				if (appManager) {
					string val = m_VsyncSwitch.isOn ? "yes" : "no";
					string query_str = "update settings set value='" + val + "' where param = 'vsync'";
					appManager.ExecuteQuery (query_str);

					PlayerPrefs.SetInt ("vsync", m_VsyncSwitch.isOn ? 1 : 0);
				}
			}
		}

		/// <summary>
		/// The try/finally resets isInitialising even if a step throws. Without it, every handler
		/// would stay muted. An exception logs and skips all controls after the failing one.
		/// </summary>
		public void Setup ()
		{
			try {
				this.isInitialising = true;
				ApplicationManager appManager = ApplicationManager.instance;
				DatabaseManager databaseManager = DatabaseManager.instance;
				if (appManager) {
					string query_str = "SELECT value FROM settings WHERE param = 'fsaa'";
					// Normalises the stored fsaa value. A value that does not parse as an integer
					// is replaced with the current QualitySettings.antiAliasing, so the later
					// GetSettingAsInt("fsaa") reads a number.
					query q = appManager.ExecuteQuery (query_str);
					foreach (rows r in q.rows) {
						string fsaa = Util.GetFieldValue (r, "value");
						int v = 0;
						if (int.TryParse (fsaa, out v)) {
						} else { 
								try {
									using (XmlReader reader = XmlReader.Create (new StringReader (fsaa))) {
											reader.ReadToFollowing ("fsaa");
											string val = reader.GetAttribute ("aa");
									}
								} catch (XmlException) {
								}
								query_str = "update settings set value='" + QualitySettings.antiAliasing + "' where param = 'fsaa'";
								appManager.ExecuteQuery (query_str);
						}
					}
					if (m_RenderQualityDropdown) {
						Dropdown dropdown = m_RenderQualityDropdown.dropdown;
						if (dropdown) {
							// Cleanup UI
							dropdown.options.Clear ();
							// Options are added in QualitySettings.names order, so the current
							// quality level is also the matching dropdown index.
							int index = QualitySettings.GetQualityLevel ();
							string[] names = QualitySettings.names;
							foreach (string item in names) {
								dropdown.options.Add (new Dropdown.OptionData (item));
							}

							// render_quality
							dropdown.value = index;
							dropdown.RefreshShownValue ();
						}
					}

					if (m_ResolutionDropdown) {
						Dropdown dropdown = m_ResolutionDropdown.dropdown;
						if (dropdown) {
							// Cleanup UI
							dropdown.options.Clear ();
							int resolution_index = 0;
							Resolution[] resolutions = Screen.resolutions;
							m_ResolutionEntries.Clear ();
							for (int i = 0; i < resolutions.Length; i++) {
								Resolution r = resolutions [i];
								weldetro.json.resolution_entry entry = new resolution_entry ();
								entry.label = r.width.ToString () + " x " + r.height.ToString ();
								entry.width = r.width;
								entry.height = r.height;

								// Deduplicates modes. For example, 1920x1080 at 60 Hz and at 144
								// Hz give a single "1920 x 1080" entry.
								if (!m_ResolutionEntries.ContainsKey (entry.label)) {
									m_ResolutionEntries.Add (entry.label, entry);
								}
							}

							int counter = 0;
							foreach (weldetro.json.resolution_entry entry in m_ResolutionEntries.Values) {
								dropdown.options.Add (new Dropdown.OptionData (entry.label));
								// Selects the entry matching the current screen size. If none
								// matches, index 0 stays selected.
								if (Screen.width == entry.width && Screen.height == entry.height) {
									resolution_index = counter;
								}
								counter += 1;
							}

							// resolution
							dropdown.value = resolution_index;
							dropdown.RefreshShownValue ();
						}
					}

					if (m_AntiAliasingDropdown) {
						Dropdown dropdown = m_AntiAliasingDropdown.dropdown;
						if (dropdown) {
							// Cleanup UI
							dropdown.options.Clear ();
							int fsaaVal = databaseManager.GetSettingAsInt ("fsaa", -1);

							int index = 0;

							foreach (string item in antiAliasingOptionStrings) {
								dropdown.options.Add (new Dropdown.OptionData (item));
								index += 1;
							}

							// Converts the stored sample count back to a position. For example, a
							// stored 4 selects index 2, "Medium".
							dropdown.value = antiAliasingOptions.IndexOf (fsaaVal);
							dropdown.RefreshShownValue ();
						}
					}

					if (m_TargetFrameRateDropdown) {
						Dropdown dropdown = m_TargetFrameRateDropdown.dropdown;
						if (dropdown) {
							// Cleanup UI
							dropdown.options.Clear ();

							int selected = 0;
							int refreshRate = 0;

							// Offered frame-rate caps. OnTargetFrameRateChanged parses the option
							// text back into an int.
							int[] m_RefreshRateOptions = new int[]{ 30, 40, 50, 60, 75, 100, 120, 144, 160, 165, 180, 200, 240, 300 };

							foreach (int item in m_RefreshRateOptions) {
								dropdown.options.Add (new Dropdown.OptionData (item.ToString ()));
								// If Application.targetFrameRate is not in the list, "30" is shown
								// but not applied, because isInitialising blocks the handler.
								if (item == Application.targetFrameRate) {
									selected = refreshRate;
								}
								refreshRate += 1;
							}

							// framerate
							dropdown.value = selected;
							dropdown.RefreshShownValue ();
						}
					}

					// workbench
					if (m_WorkbenchDropdown) {
						m_WorkbenchDropdown.dropdown.value = databaseManager.GetSettingAsInt ("workbench", 0);
						m_WorkbenchDropdown.dropdown.RefreshShownValue ();
					}

					// fullscreen
					if (m_FullscreenSwitch) {
						m_FullscreenSwitch.isOn = Screen.fullScreen;
					}

					// vsync
					if (m_VsyncSwitch) {
						m_VsyncSwitch.isOn = QualitySettings.vSyncCount <= 0 ? false : true;
					}

					// auto_workbench
					if (m_AutoSelectWBSwitch) {
						// A missing auto_workbench setting defaults to 1, shown as on.
						m_AutoSelectWBSwitch.isOn = databaseManager.GetSettingAsInt ("auto_workbench", 1) == 1 ? true : false;
					}

					// resolution_scale
					if (m_ResolitionScale) {
						float value = PlayerPrefs.GetFloat ("resolution_scale", 100f);
						m_ResolitionScale.SetValue (value);
					}

					// aa
					if (PlayerPrefs.HasKey ("aa")) {
						m_AaSwitch.isOn = PlayerPrefs.GetInt ("aa", 1) == 1 ? true : false;
					} else {
						m_AaSwitch.isOn = databaseManager.GetSettingAsBool ("aa", true);
					}

					// simple_lighting
					if (PlayerPrefs.HasKey ("simple_lighting")) {
						int v = PlayerPrefs.GetInt ("simple_lighting", 0);
						// The switch shows the inverse of simple_lighting: a stored 1 turns it
						// off. OnSimpleLightingSwitch writes the inverse back, so the two stay
						// consistent.
						m_SimpleLightingSwitch.isOn = ((v == 1) ? true : false) == true ? false : true;
					} else {
						bool val = databaseManager.GetSettingAsBool ("simple_lighting", false);
						m_SimpleLightingSwitch.isOn = !val;
					}

					// enable_shadows
					if (PlayerPrefs.HasKey ("enable_shadows")) {
						m_ShadowsSwitch.isOn = PlayerPrefs.GetInt ("enable_shadows", 1) == 1 ? true : false;
					} else {
						m_ShadowsSwitch.isOn = databaseManager.GetSettingAsBool ("enable_shadows", true);
					}
				
					// GPU Optimisations
					if (PlayerPrefs.HasKey ("gpu_optimisations")) {
						bool use_gpu_optimisations = PlayerPrefs.GetInt ("gpu_optimisations", 1) == 1 ? true : false;
						// Also inverted: a gpu_optimisations value of true shows the switch off.
						// OnGpuOptimisationsSwitch writes the inverse back.
						m_GpuOptimisationsSwitch.isOn = !use_gpu_optimisations;
					} else {
						bool use_gpu_optimisations = databaseManager.GetSettingAsBool ("gpu_optimisations", true);
						m_GpuOptimisationsSwitch.isOn = !use_gpu_optimisations;
					}

					// Both branches read PlayerPrefs with a default of 1, so VR shows on when the
					// key is absent. The database is not consulted.
					if (PlayerPrefs.HasKey ("enableVR")) {
						m_EnableVRSwitch.isOn = PlayerPrefs.GetInt ("enableVR", 1) == 1 ? true : false;
					} else {
						m_EnableVRSwitch.isOn = PlayerPrefs.GetInt ("enableVR", 1) == 1;
					}

					// rotor_disc_blur
					if (PlayerPrefs.HasKey ("rotor_disc_blur")) {
						m_RotorDiscBlurSwitch.isOn = PlayerPrefs.GetInt ("rotor_disc_blur", 1) == 1 ? true : false;
					} else {
						m_RotorDiscBlurSwitch.isOn = databaseManager.GetSettingAsBool ("rotor_disc_blur", true);
					}
				}
			} catch (System.Exception e) {
				// Logged rather than rethrown, so a failing setup does not break enabling the
				// panel.
				Debug.LogException (e);
			} finally {
				this.isInitialising = false;
			}
		}

		public void OnAaSwitch ()
		{
			try {
				if (isInitialising)
					return;
				
				DatabaseManager databaseManager = DatabaseManager.instance;
				ApplicationManager appManager = ApplicationManager.instance;

				// Saved to both stores. On later runs, Setup prefers the PlayerPrefs copy.
				databaseManager.SetSettingAsBool ("aa", m_AaSwitch.isOn);
				PlayerPrefs.SetInt ("aa", m_AaSwitch.isOn ? 1 : 0);


				CameraManager cameraManager = CameraManager.instance;
				if (cameraManager) {
					// Signals the camera side through isDirty rather than changing QualitySettings
					// here.
					cameraManager.isDirty = true;
				}

			} catch (System.Exception e) {
				Debug.LogException (e);
			}
		}

		public void OnAutoWorkbench ()
		{
			try {
				if (isInitialising)
					return;

				DatabaseManager databaseManager = DatabaseManager.instance;
				ApplicationManager appManager = ApplicationManager.instance;

				// Flips the stored value between 1 and 0 rather than reading
				// m_AutoSelectWBSwitch.isOn. For example, a stored 1 becomes 0.
				int current = databaseManager.GetSettingAsInt ("auto_workbench", 1);
				databaseManager.SetSettingAsInt ("auto_workbench", current == 1 ? 0 : 1);

				if (appManager.applicationState == WeldetroTypes.ApplicationState.WELDETRO_STATE_WORK_BENCH) {
					appManager.LoadWorkbenchScene ();
				}
			} catch (System.Exception e) {
				Debug.LogException (e);
			}
		}

		public void OnSimpleLightingSwitch ()
		{
			try {
				if (isInitialising)
					return;
				
				DatabaseManager databaseManager = DatabaseManager.instance;
				ApplicationManager appManager = ApplicationManager.instance;

				// Stores the inverse of the switch, so switch on means simple_lighting false. This
				// is written before the shader LOD and shadow quality are set up again.
				databaseManager.SetSettingAsBool ("simple_lighting", !m_SimpleLightingSwitch.isOn);
				PlayerPrefs.SetInt ("simple_lighting", m_SimpleLightingSwitch.isOn ? 0 : 1);

				appManager.SetupGlobalShaderLOD ();


				appManager.SetupShadowQuality ();
			} catch (System.Exception e) {
				Debug.LogException (e);
			}
		}

		public void OnShadowsSwitch ()
		{
			try {
				if (isInitialising)
					return;
				
				DatabaseManager databaseManager = DatabaseManager.instance;
				ApplicationManager appManager = ApplicationManager.instance;

				databaseManager.SetSettingAsBool ("enable_shadows", m_ShadowsSwitch.isOn);
				// Runs after the database write and before the PlayerPrefs write.
				appManager.SetupShadowQuality ();

				PlayerPrefs.SetInt ("enable_shadows", m_ShadowsSwitch.isOn ? 1 : 0);
			} catch (System.Exception e) {
				Debug.LogException (e);
			}
		}

		public void OnGpuOptimisationsSwitch ()
		{
			try {
				if (isInitialising)
					return;
				
				DatabaseManager databaseManager = DatabaseManager.instance;

				// Inverted like simple_lighting. Afterwards, quality is set up again only on the
				// current avatar, if there is one.
				databaseManager.SetSettingAsBool ("gpu_optimisations", !m_GpuOptimisationsSwitch.isOn);
				PlayerPrefs.SetInt ("gpu_optimisations", m_GpuOptimisationsSwitch.isOn ? 0 : 1);

				ApplicationManager appManager = ApplicationManager.instance;
				ModelController modelController = appManager.modelController;
				if (modelController) {
					Model avatar = modelController.modelAvatar;
					if (avatar) {
						avatar.SetupQuality ();
					}
				}
			} catch (System.Exception e) {
				Debug.LogException (e);
			}
		}

		public void OnEnableVR ()
		{
			try {
				if (isInitialising)
					return;
				
				PlayerPrefs.SetInt ("enableVR", m_EnableVRSwitch.isOn ? 1 : 0);
				// Turns XR on or off at runtime. Setup reads enableVR only from PlayerPrefs.
				UnityEngine.XR.XRSettings.enabled = m_EnableVRSwitch.isOn;
				PlayerPrefs.SetInt ("enableVR", m_EnableVRSwitch.isOn ? 1 : 0);
			} catch (System.Exception e) {
				Debug.LogException (e);
			}
		}

		public void OnRotorDiscBlur ()
		{
			try {
				if (isInitialising)
					return;
				
				DatabaseManager databaseManager = DatabaseManager.instance;
				databaseManager.SetSettingAsBool ("rotor_disc_blur", m_RotorDiscBlurSwitch.isOn);

				ApplicationManager appManager = ApplicationManager.instance;
				// Applied both to the database and to the runtime flag on ApplicationManager.
				appManager.enableRotorDiscBlur = m_RotorDiscBlurSwitch.isOn;
			} catch (System.Exception e) {
				Debug.LogException (e);
			}
		}
	}
}
