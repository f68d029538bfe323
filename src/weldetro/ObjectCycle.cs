using UnityEngine;

namespace weldetro
{
	/// <summary>
	/// Shows one object from a list at a time and cycles through it, wrapping at both ends.
	/// </summary>
	public class ObjectCycle : MonoBehaviour
	{
		public GameObject[] m_GameObjects;

		public string[] m_ObjectNames;

		public int m_ObjectIndex;

		public string m_ObjectType = "null";

		public int objectIndex
		{
			get
			{
				return m_ObjectIndex;
			}
			set
			{
				m_ObjectIndex = value;
			}
		}

		// Use this for initialization
		void Start()
		{
			// Hide all of the objects, except the current one...
			foreach (GameObject obj in m_GameObjects)
			{
				obj.SetActive(false);
			}
			// Throws if m_ObjectIndex is outside the array.
			m_GameObjects[objectIndex].SetActive(true);
		}

		// Update is called once per frame
		void Update()
		{

		}

		public void OnNextObject()
		{
			// Hide the current object.
			foreach (GameObject obj in m_GameObjects)
			{
				obj.SetActive(false);
			}

			// Move it to the next object
			objectIndex++;
			if (objectIndex >= m_GameObjects.Length)
			{
				// Stepping past the last object wraps to the first; stepping before the first
				// wraps to the last.
				objectIndex = 0;
			}

			// Show it.
			m_GameObjects[objectIndex].SetActive(true);

			TriggerSelectObjectEvent();
		}

		private void TriggerSelectObjectEvent()
		{
			// Trigger unity to load this object.
			if (m_GameObjects.Length == m_ObjectNames.Length)
			{
				ApplicationManager appMgr = ApplicationManager.instance;

				json.object_select_data select_data = new json.object_select_data();
				select_data.selectedId = 0;				// Not used
				select_data.objectType = m_ObjectType;
				select_data.objectName = m_ObjectNames[objectIndex];

				string json = JsonUtility.ToJson(select_data);

				PluginEvent evt = new PluginEvent();
				evt.arg1 = json; 	// Selection data
				if (appMgr)
				{
					appMgr.SendPluginEvent("selectObject", evt);
				}
			}
		}

		public void OnPreviousObject()
		{
			// Hide the current object.
			foreach (GameObject obj in m_GameObjects)
			{
				obj.SetActive(false);
			}

			// Move it to the previous object
			objectIndex--;
			if (objectIndex < 0)
			{
				objectIndex = m_GameObjects.Length - 1;
			}

			// Show it.
			m_GameObjects[objectIndex].SetActive(true);

			TriggerSelectObjectEvent();
		}
	}

}
