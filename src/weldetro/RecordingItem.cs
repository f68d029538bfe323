/*
 * List entry for one recorded flight. Setup fills its labels from a flightfileinfo, and OnClick
 * makes that record ApplicationManager's selected flight.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using weldetro;
using weldetro.json;

namespace weldetro {
	public class RecordingItem : MonoBehaviour {

		[SerializeField]
		private Text m_RecordingText;

		[SerializeField]
		private Text m_DateText;

		[SerializeField]
		private Text m_DurationText;

		[SerializeField]
		private Text m_ModelText;

		[SerializeField]
		private Text m_ScneryText;

		[SerializeField]
		private Text m_PilotText;

		[SerializeField]
		private flightfileinfo m_Info;

		public flightfileinfo info { get { return m_Info; } set { m_Info = value; } }

		private void Start () {
		}

		private void Update () {
		}

		public void Setup(flightfileinfo info)
		{
            try
            {
                // The info is stored before the labels, so the entry stays selectable if assigning
                // a label throws; such an exception is logged and the remaining labels are left
                // unset.
                m_Info = info;
                m_RecordingText.text = info.title;
                m_DateText.text = info.date;
                m_DurationText.text = info.duration;
                m_ModelText.text = info.modelName;
                m_ScneryText.text = info.sceneryName;
                m_PilotText.text = info.pilotName;
            }
            catch (Exception exc)
            {
                Debug.LogException(exc);
            }
        }

		public void OnClick()
		{
			ApplicationManager am = ApplicationManager.instance;
			if (am) {
					am.selectedFlightfileinfo = info;
			}
		}

	}

}
