/*
 * Pitch curve panel that, on every frame, shows one of two VtxGraph children depending on the mode
 * in the application's switch indicator state. It saves the curve type dropdown and the use-curve
 * switch directly. Start and Setup are overridden, so the base widget lists are neither subscribed
 * nor loaded.
 */
using UnityEngine;
using System.Xml.Serialization;
using UnityEngine.UI;

namespace weldetro
{
	public class VtxPitchCurvePanel : VtxPanel
	{
		#region Overrides
		/// <summary>
		/// Left empty so the base Start does not subscribe to the widget lists.
		/// </summary>
		public override void Start()
		{
		}

		/// <summary>
		/// Mode 0 shows the RPM graph and any other mode shows the normal graph. Deactivating a
		/// graph runs its OnDisable, which writes its queued edits, and activating one runs its
		/// OnEnable, which reloads it from the database. Each SetActive call is made only when the
		/// state differs.
		/// </summary>
		void Update()
		{
			ApplicationManager app = ApplicationManager.instance;
	        
	        WeldetroSwitchIndicatorsData switchIndicatorsData = app.weldetroState.switchIndicatorsData;

	        if (switchIndicatorsData.mode == 0)
	        {
	            if (m_NormalGraph.gameObject.GetActive())
	            {
	                m_NormalGraph.gameObject.SetActive(false);
	            }

	            if (!m_RpmGraph.gameObject.GetActive())
	            {
	                m_RpmGraph.gameObject.SetActive(true);
	            }
	        }
	        else
	        {
	            if (!m_NormalGraph.gameObject.GetActive())
	            {
	                m_NormalGraph.gameObject.SetActive(true);
	            }

	            if (m_RpmGraph.gameObject.GetActive())
	            {
	                m_RpmGraph.gameObject.SetActive(false);
	            }
	        }
		}
		
		public override void Setup()
		{
			isInitialising = true;

			isInitialising = false;
		}

		public void OnSelectDelegate(int row, int column)
		{
			isInitialising = true;

			isInitialising = false;
		}

		public void OnOverDelegate(int row, int column)
		{
		}

		public void OnSelectDelegateI(int row, int column)
		{
			isInitialising = true;

			isInitialising = false;
		}

		public void OnOverDelegateI(int row, int column)
		{
		}

		public void OnSelectDelegateH(int row, int column)
		{
			isInitialising = true;

			isInitialising = false;
		}

		public void OnOverDelegateH(int row, int column)
		{
		}

		public void OnCurveTypeChanged( int val )
		{
            if (isInitialising) return;

            // Stores the dropdown index under pitCurveType; the val argument is not used.
            var value = m_CurveType.value.ToString();
            UpdateProperty("pitCurveType", value);
		}

		public void OnUsePitchCurveChanged()
		{
            if (isInitialising) return;

            // A stored 0 means on, as for the base switches; the param name comes from the
            // switch's data.
            var value = m_UseCurveSwitch.isOn == true ? "0" : "1";
            UpdateProperty(m_UseCurveSwitch.data, value);
		}
		#endregion

    	#region Fields
   	 	[SerializeField]
    	SettingsSwitch m_UseCurveSwitch;

    	[SerializeField]
    	Dropdown m_CurveType;

    	[SerializeField]
    	VtxGraph m_NormalGraph;

    	[SerializeField]
    	VtxGraph m_RpmGraph;
		#endregion
	}
}
