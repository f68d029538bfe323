using UnityEngine;

namespace weldetro
{
	/// <summary>
	/// Holds slider and switch prefabs for the fixed-wing settings dialog.
	/// </summary>
	public class FixedWingDialog : UIDialog
	{
        [SerializeField]
        SettingsSlider m_SliderPrefab;

        [SerializeField]
        SettingsSwitch m_SwitchPrefab;

        // Use this for initialization
        void Start () {
		
	    }
	
	    // Update is called once per frame
	    void Update () {
		
	    }
	}
}
