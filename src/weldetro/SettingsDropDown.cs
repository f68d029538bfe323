using UnityEngine;
using UnityEngine.UI;

namespace weldetro 
{
	//Drop Down for Settings
	public class SettingsDropDown : UIElement 
	{
		[SerializeField]
		private Text m_Label;

        [SerializeField]
        private Dropdown m_Dropdown;

        [SerializeField]
        private string m_Data = string.Empty;

        [SerializeField]
        private int m_EventData = -1;

        [SerializeField]
        public event UnityEngine.Events.UnityAction<int> valueChanged;

        public Text label { get => m_Label; set => m_Label = value; }
		public Dropdown dropdown { get => m_Dropdown; set => m_Dropdown = value; }
		public string data { get => m_Data; set => m_Data = value; }
        public int eventData { get => m_EventData; set => m_EventData = value; }

        void Start () 
        {
		}
		
		void Update () 
        {
		}

		/// <summary>
		/// Raises valueChanged only when a listener is attached. The argument passed is
		/// eventData, as the switch and slider pass theirs.
		/// </summary>
		public void OnDropdownChanged(int val)
		{
            if (valueChanged != null)
            {
                valueChanged(eventData);
            }
		}
	}
}
