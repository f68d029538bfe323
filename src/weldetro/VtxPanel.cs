/*
 * Base class for the virtual transmitter panels; it binds lists of switches, dropdowns and sliders
 * to virtual_tx params through each widget's data string. Setup runs on enable and when the object
 * becomes visible. It reads the current model's rows and sets each widget whose data matches a
 * param, with isInitialising set so the change handlers that Start subscribed do nothing
 * meanwhile. When a widget changes, its handler writes every widget of that kind through
 * UpdateProperty, which runs an UPDATE and sends a vtxUpdate plugin event.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine.UI;

namespace weldetro
{
	public class VtxPanel : MonoBehaviour
	{
		#region Properties
		public bool isDirty { get { return m_IsDirty; }
							 set { m_IsDirty = value; } }
    	public float nextUpdateTime { get { return m_NextUpdateTime; } 
    								 set { m_NextUpdateTime = value; } }
        public bool isInitialising { get { return m_IsInitialising; }
        							set { m_IsInitialising = value; } }
		#endregion
		
		#region Methods
		/// <summary>
		/// Reloads each time the panel is enabled.
		/// </summary>
		void OnEnable()
		{
			Setup();
		}

		void OnBecameVisible() 
		{
			Setup();
		}
		
		/// <summary>
		/// Virtual, so a subclass can skip these subscriptions by overriding it with an empty body.
		/// </summary>
		public virtual void Start()
		{
			foreach( SettingsSwitch item in m_SwitchesList )
			{
				item.valueChanged += this.OnSwitchChanged;
			}

			foreach( SettingsDropDown item in m_DropdownList )
			{
				item.valueChanged += this.OnDropdownChanged;
			}

			foreach( SettingsSlider item in m_SlidersList )
			{
				item.valueChanged += this.OnSliderChanged;
			}
		}
		
		public virtual void Setup()
		{
			isInitialising = true;

			ApplicationManager app = ApplicationManager.instance;
			string query = "SELECT * FROM virtual_tx WHERE model_id = (select value from sim_states where param = 'model_id')";
			json.query q = app.ExecuteQuery(query);
				
			foreach( json.rows row in q.rows )
			{
				string param = Util.GetFieldValue(row, "param");
				string value = Util.GetFieldValue(row, "value");

				foreach( SettingsSwitch item in m_SwitchesList )
				{
					if( item.data == param )
					{
						// Switches are stored inverted: 0 means on.
						item.isOn = value == "0" ? true : false;
					}
				}

				foreach( SettingsDropDown item in m_DropdownList )
				{
					if( item.data == param )
					{
						// Setup has no catch, so a value that int.Parse rejects stops the load and
						// reaches the caller with isInitialising still true.
						item.dropdown.value = int.Parse(value);
						item.dropdown.captionText.text = item.dropdown.options[item.dropdown.value].text;
					}
				}

				foreach( SettingsSlider item in m_SlidersList )
				{
					if( item.data == param )
					{
						item.SetValue(value);
					}
				}
			}

			isInitialising = false;
		}

		/// <summary>
		/// Writes one text value for the current model at once, with no queue, escaping both the
		/// name and the value, then sends vtxUpdate with both. Failures are logged, not thrown.
		/// </summary>
		public void UpdateProperty( string name, string value )
		{
			try
			{
				ApplicationManager app = ApplicationManager.instance;

				string query = "UPDATE virtual_tx SET value = '" + EscapeSql(value) + "' WHERE param='" + EscapeSql(name) + "' AND model_id = (select value from sim_states where param='model_id')";
				app.ExecuteQuery(query);

				PluginEvent e = new PluginEvent();

				e.arg1 = name;
				e.arg2 = value;

				app.SendPluginEvent("vtxUpdate", e);
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		/// <summary>
		/// Doubles each single quote, so a'b becomes a''b inside the quoted literal; null stays
		/// null.
		/// </summary>
		static string EscapeSql( string text )
		{
			return text == null ? null : text.Replace("'", "''");
		}

		/// <summary>
		/// Sends a vtxUpdate event with no arguments set.
		/// </summary>
		public void TriggerUpdateEvent()
		{
			ApplicationManager app = ApplicationManager.instance;

			PluginEvent e = new PluginEvent();

			app.SendPluginEvent("vtxUpdate", e);
		}

		/// <summary>
		/// Writes every switch in the list, not only the one that changed. On a panel with three
		/// switches, one toggle runs three UPDATEs and sends three events; the dropdown and slider
		/// handlers below work the same way.
		/// </summary>
		public virtual void OnSwitchChanged(int val)
		{
			if (isInitialising)
				return;

			foreach( SettingsSwitch item in m_SwitchesList )
			{
				string value = item.isOn == true ? "0" : "1";
				UpdateProperty( item.data, value );
			}
		}

		public virtual void OnDropdownChanged(int val)
		{
			if (isInitialising)
				return;

			foreach( SettingsDropDown item in m_DropdownList )
			{
				string value = item.dropdown.value.ToString();
				UpdateProperty( item.data, value );
			}
		}

		public virtual void OnSliderChanged(int val)
		{
            if (isInitialising) return;

			foreach( SettingsSlider item in m_SlidersList )
			{
				var value = item.GetValueAsInt().ToString();
				UpdateProperty( item.data, value );
			}
		}
		#endregion
		
		#region Fields
        [SerializeField]
        protected bool m_IsDirty;
        [SerializeField]
        protected float m_NextUpdateTime;
        [SerializeField]
        protected bool m_IsInitialising;

        [SerializeField]
       	protected List<SettingsSwitch> m_SwitchesList = new List<SettingsSwitch>();
       	[SerializeField]
       	protected List<SettingsDropDown> m_DropdownList = new List<SettingsDropDown>();
       	[SerializeField]
       	protected List<SettingsSlider> m_SlidersList = new List<SettingsSlider>();
       	[SerializeField]
       	protected List<int> m_UpdateSliderQueue = new List<int>();
		#endregion
	}
}
