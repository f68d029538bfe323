/*
 * Keeps a panel of settings switches in step with the running application and sends the user's
 * changes back out. Setup (on enable) and Update (every frame) copy state from ApplicationManager,
 * UIManager and the stored settings into the switches, raising isInitialising and often the
 * switch's own isInitialising flag around those writes. While a flag is up, the public Toggle
 * handlers return early, so these programmatic changes are not sent back out. Otherwise the
 * handlers pass the new value on as a plugin event, a stored setting or a dialog show or hide. The
 * rotor toggle is set to its first button at Start and again whenever ApplicationManager reports
 * that a model is ready.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using weldetro;
using weldetro.json;

namespace weldetro
{
	public class ComponentSelectorModelPanel : MonoBehaviour
	{
		[SerializeField] private SettingsSwitch	m_ShowVtxSwitch;
		[SerializeField] private SettingsSwitch	m_ShowVisualTxSwitch;
		[SerializeField] private SettingsSwitch	m_SkeletonViewSwitch;
		[SerializeField] private SettingsSwitch	m_CGModeSwitch;
		[SerializeField] private SettingsSwitch	m_NightLightsSwitch;
		[SerializeField] private SettingsSwitch	m_CanopyToggleSwitch;
		[SerializeField] private SettingsSwitch	m_LiftCabSwitch;
		[SerializeField] private SettingsSwitch	m_HoistSwitch;
		[SerializeField] private SettingsSwitch	m_DualRatesSwitch;
		[SerializeField] private SettingsSwitch	m_PitchGaugeSwitch;
		[SerializeField] private ToggleButtonGroup	m_RotorToggle;
		[SerializeField] private NameTextPair m_ModelWeightText;
		/// <summary>
		/// While true, every Toggle handler returns at once; Setup and Update raise it around their
		/// own writes to switch states.
		/// </summary>
		[SerializeField] private bool				m_IsInitialising = false;
		[SerializeField] private Model.ModelType	m_ModelType = Model.ModelType.E_MODEL_TYPE_UNKNOWN;

		public bool isInitialising { get { return m_IsInitialising; } set { m_IsInitialising = value; } }
		public Model.ModelType			modelType	{ get { return m_ModelType; } set { m_ModelType = value; } }

		/// <summary>
		/// Reads the current application state into each assigned switch; a switch field left
		/// unassigned is simply skipped.
		/// </summary>
		void Setup()
		{
			try
			{
				// Raised before any isOn write so the switch callbacks this may trigger are
				// ignored by the Toggle handlers.
				isInitialising = true;
				ApplicationManager app = ApplicationManager.instance;
				DatabaseManager db = DatabaseManager.instance;
				UIManager ui = UIManager.instance;
				
				if (m_ShowVtxSwitch)
				{
					m_ShowVtxSwitch.isOn = ui.virtualTransmitter.dialog.visible;
				}
				if (m_ShowVisualTxSwitch)
				{
					m_ShowVisualTxSwitch.isOn = ui.visualTransmitterDialog.dialog.visible;
				}
				if (m_SkeletonViewSwitch)
				{
					m_SkeletonViewSwitch.isOn = false;
				}
				if (m_CGModeSwitch)
				{
					m_CGModeSwitch.isOn = app.isCgMode;
				}
				if(m_NightLightsSwitch)
				{
					// The night lights switch is shown only when CheckNightLights reports true,
					// but its state is still set while hidden.
					if(app.CheckNightLights())
					{
						m_NightLightsSwitch.gameObject.SetActive(true);
					}
					else
					{
						m_NightLightsSwitch.gameObject.SetActive(false);
					}
					ModelController modelController =  app.modelController;
					if(modelController)
					{
						Model model = modelController.modelAvatar;
						if(model)
						{
							// With no model controller or no loaded model, the switch falls back
							// to off.
							m_NightLightsSwitch.isOn = model.IsNightLightOn();
						}
						else
						{
							m_NightLightsSwitch.isOn = false;
						}

					}
					else
					{
						m_NightLightsSwitch.isOn = false;
					}
				}

				if(m_CanopyToggleSwitch)
				{
					ModelController modelController =  app.modelController;
					if(modelController)
					{
						Model model = modelController.modelAvatar;
						if(model)
						{
							m_CanopyToggleSwitch.isOn = model.canopy.isVisible;
						}
						else
						{
							// Canopy falls back to visible (on) whenever there is no model to ask.
							m_CanopyToggleSwitch.isOn = true;
						}
					}
					else
					{
						m_CanopyToggleSwitch.isOn = true;
					}
				}

				if(m_ModelWeightText)
				{

					float t_ModelWeight = app.GetModelWeight();
					
					// A weight of 0 or less shows "--"; for example, 12.5 shows as "12.5 kg".
					if (t_ModelWeight > 0)
					{
						m_ModelWeightText.valueText.text = t_ModelWeight.ToString()+" kg";
					}
					else
					{
						m_ModelWeightText.valueText.text = "--";
					}
				}

				// Stored setting, false when absent; it is sent to the plugin even if the panel
				// has no pitch gauge switch.
				bool t_ShowPitchGauge = db.GetSettingAsBool("showPitchGauge", false);
				if(m_PitchGaugeSwitch)
				{
					m_PitchGaugeSwitch.isOn = t_ShowPitchGauge;
				}
				PluginEvent ev = new PluginEvent();
				ev.arg1 = t_ShowPitchGauge ? "true" : "false";
				app.SendPluginEvent("showPitchGauge", ev);

				// Must come after the switch is set, because SetupPitchGaugeText reads the switch
				// state.
				SetupPitchGaugeText();
			}
			finally 
			{
				// The finally block clears the flag even when a lookup above throws, so the Toggle
				// handlers keep working afterwards.
				isInitialising = false;
			}
		}	
		
		void OnEnable()
		{
			Setup();
		}
		
		void OnBecameVisible()
		{
		}	
		
		/// <summary>
		/// The int argument is ignored; any model-ready notice puts the rotor toggle back on button
		/// 0, which ClickRotorToggleButton maps to "aft".
		/// </summary>
		void OnModelReady(int val)
		{
			if(m_RotorToggle)
			{
				m_RotorToggle.SetButtonActive(0);
			}
		}

		// Use this for initialization
		void Start ()
		{		
			// Static event, so the panel is told about every model-ready notice from
			// ApplicationManager.
			ApplicationManager.modelReady += OnModelReady;

			if(m_RotorToggle)
			{
				m_RotorToggle.buttonToggled += ClickRotorToggleButton;
				m_RotorToggle.SetButtonActive(0);
			}
		}
		
		// Update is called once per frame
		void Update ()
		{
			ApplicationManager app = ApplicationManager.instance;
			UIManager ui = UIManager.instance;
			// Everything below runs every frame, so outside changes to dialogs, skeleton view or
			// canopy appear in the switches without user action.
			if(ui)
			{
				if(m_ShowVtxSwitch)
				{
					isInitialising = true;
					m_ShowVtxSwitch.isInitialising = true;
					m_ShowVtxSwitch.isOn = ui.virtualTransmitter.dialog.visible;
					m_ShowVtxSwitch.isInitialising = false;
					isInitialising = false;
				}	
				if(m_ShowVisualTxSwitch)
				{
					isInitialising = true;
					m_ShowVisualTxSwitch.isInitialising = true;
					m_ShowVisualTxSwitch.isOn = ui.visualTransmitterDialog.dialog.visible;
					m_ShowVisualTxSwitch.isInitialising = false;
					isInitialising = false;
				}	
				// Second pass over the virtual transmitter switch; it writes only when the switch
				// disagrees with the dialog's visibility.
				if(m_ShowVtxSwitch)
				{
					isInitialising = true;

					if( ui.virtualTransmitter.dialog.visible )
					{
						if( !m_ShowVtxSwitch.isOn )
						{
							m_ShowVtxSwitch.isInitialising = true;
							m_ShowVtxSwitch.isOn = true;
							m_ShowVtxSwitch.isInitialising = false;
						}
					}
					else
					{
						if( m_ShowVtxSwitch.isOn )
						{
							m_ShowVtxSwitch.isInitialising = true;
							m_ShowVtxSwitch.isOn = false;
							m_ShowVtxSwitch.isInitialising = false;
						}
					}
					isInitialising = false;
				}	
				
				if(m_SkeletonViewSwitch)
				{
					// Written only on a mismatch, with the switch's flag raised so
					// ToggleSkeletonView does not write the value back.
					if( m_SkeletonViewSwitch.isOn != app.isSkeletonView )
					{
						m_SkeletonViewSwitch.isInitialising = true;
						m_SkeletonViewSwitch.isOn = app.isSkeletonView;
						m_SkeletonViewSwitch.isInitialising = false;
					}
				}
				if(m_CanopyToggleSwitch)
				{
					isInitialising = true;
					m_CanopyToggleSwitch.isInitialising = true;
					ModelController modelController =  app.modelController;
					if(modelController)
					{
						Model model = modelController.modelAvatar;
						if(model)
						{
							m_CanopyToggleSwitch.isOn = model.canopy.isVisible;
						}
						else
						{
							m_CanopyToggleSwitch.isOn = true;
						}
					}
					else
					{
						m_CanopyToggleSwitch.isOn = true;
					}
					m_CanopyToggleSwitch.isInitialising = false;
					isInitialising = false;
				}
			}
		}
		
		/// <summary>
		/// Only the panel flag is checked here, not the switch's own isInitialising flag.
		/// </summary>
		public void ToggleShowVirtualTx()
		{                       
			if(isInitialising)
			{
				return;
			}
			UIManager ui = UIManager.instance;
			if(ui)
			{
				if( !m_ShowVtxSwitch.isOn )
				{
					ui.virtualTransmitter.dialog.Hide();
				}
				else
				{
					ui.virtualTransmitter.dialog.Show();
				}
			}
		}
		
		public void ToggleShowVisualTx()
		{                       
			if(isInitialising)
			{
				return;
			}
			if(m_ShowVisualTxSwitch.isInitialising)
			{
				return;
			}
			UIStateManager ui = UIStateManager.instance;
			// Visibility goes through UIStateManager rather than straight to the dialog.
			ui.SetVisualTxVisbile( m_ShowVisualTxSwitch.isOn );
		}
		
		public void ToggleSkeletonView()
		{
			if(isInitialising)
			{
				return;
			}
			ApplicationManager app = ApplicationManager.instance;
			app.isSkeletonView = m_SkeletonViewSwitch.isOn;
		}
		
		public void ToggleCGMode()
		{
			if(isInitialising)
			{
				return;
			}
			ApplicationManager app = ApplicationManager.instance;
			app.isCgMode = m_CGModeSwitch.isOn;
		}

		public void ToggleNightLights()
		{
			if(isInitialising)
			{
				return;
			}
			ApplicationManager app = ApplicationManager.instance; 
			PluginEvent t_Event = new PluginEvent();
			// Sends the string "5" when switched on and "1" when switched off.
			t_Event.arg1 = m_NightLightsSwitch.isOn ? "5" : "1";
			app.SendPluginEvent("toggleNightLights", t_Event);
		}

		public void ToggleCanopy()
		{
			if(isInitialising)
			{
				return;
			}
			if(m_CanopyToggleSwitch.isInitialising)
			{
				return;
			}
			ApplicationManager app = ApplicationManager.instance; 
			PluginEvent t_Event = new PluginEvent();
			t_Event.arg1 = m_CanopyToggleSwitch.isOn == true ? "true" : "false";
			app.SendPluginEvent("setCanopyVisibility", t_Event);
			
		}

		void SetupPitchGaugeText()
		{
			ApplicationManager app = ApplicationManager.instance;
			// Both the text's GameObject and its component follow the switch, and nothing happens
			// unless both references exist.
			if(app.pitchGaugeText && m_PitchGaugeSwitch)
			{
				app.pitchGaugeText.gameObject.SetActive(m_PitchGaugeSwitch.isOn);
				app.pitchGaugeText.enabled = m_PitchGaugeSwitch.isOn;
			}
		}

		public void TogglePitchGauge()
		{
			if(isInitialising)
			{
				return;
			}
			if(m_PitchGaugeSwitch.isInitialising)
			{
				return;
			}
			ApplicationManager app = ApplicationManager.instance;
			DatabaseManager db = DatabaseManager.instance;
			// The setting is saved first, so the next Setup reads the new value and sends the same
			// event again.
			db.SetSettingAsBool("showPitchGauge", m_PitchGaugeSwitch.isOn);

			PluginEvent t_Event = new PluginEvent();
			t_Event.arg1 = m_PitchGaugeSwitch.isOn ? "true" : "false";
			app.SendPluginEvent("showPitchGauge", t_Event);

			SetupPitchGaugeText();
		}

		public void ToggleDualRates()
		{
			if(isInitialising)
			{
				return;
			}
			if(m_DualRatesSwitch.isInitialising)
			{
				return;
			}
			ApplicationManager app = ApplicationManager.instance; 
			PluginEvent t_Event = new PluginEvent();
			t_Event.arg1 = m_DualRatesSwitch.isOn == true ? "true" : "false";
			app.SendPluginEvent("setDualRates", t_Event);
		}

		/// <summary>
		/// It has no isInitialising check, so it sends whenever the rotor toggle raises
		/// buttonToggled.
		/// </summary>
		public void ClickRotorToggleButton()
		{
			List<string> list = new List<string>();
			list.Add("aft");
			list.Add("left");
			list.Add("fore");
			list.Add("right");
			list.Add("spinning");
			
			int index = m_RotorToggle.GetButtonIndex();
			
			ApplicationManager app = ApplicationManager.instance; 
			json.object_select_data data = new json.object_select_data();
			data.selectedId = index;
			data.objectType = "rotorMode";
			// The index picks a name from the list above: index 2 gives objectName "fore" with
			// selectedId 2, and an index outside 0–4 throws.
			data.objectName = list[index];
			string val = JsonUtility.ToJson(data);
			PluginEvent ev = new PluginEvent();
			ev.arg1 = val;
			if(app)
			{
				app.SendPluginEvent("selectObject", ev);
			}
		}

		public void ToggleCab()
		{
			if(isInitialising)
			{
				return;
			}
			if(m_LiftCabSwitch.isInitialising)
			{
				return;
			}
			ApplicationManager app = ApplicationManager.instance; 
			PluginEvent t_Event = new PluginEvent();
			t_Event.arg1 = m_LiftCabSwitch.isOn == true ? "true" : "false";
			// The cab and hoist handlers both send "true" or "false" as text, in the same way as
			// dual rates and canopy.
			app.SendPluginEvent("setToggleCab", t_Event);
		}

		public void ToggleHoist()
		{
			if(isInitialising)
			{
				return;
			}
			if(m_HoistSwitch.isInitialising)
			{
				return;
			}
			ApplicationManager app = ApplicationManager.instance; 
			PluginEvent t_Event = new PluginEvent();
			t_Event.arg1 = m_HoistSwitch.isOn == true ? "true" : "false";
			app.SendPluginEvent("setToggleHoist", t_Event);
		}

	}
}
