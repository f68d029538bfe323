/*
 * Dialog for choosing a cone layout. On Start, enable and becoming visible, it queries the stored
 * "cone_layout" state and selects the matching dropdown entry. When the user picks an entry, it
 * stores that entry's code and resets the model.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using weldetro;
using weldetro.json;

namespace weldetro
{
	public class ConeModes : UIDialog
	{
		[SerializeField] private Dropdown	m_ConeDropdown;
		[SerializeField] private bool		m_IsInitialising = false;
		
		public bool isInitialising { get { return m_IsInitialising; } set { m_IsInitialising = value; } }

		/// <summary>
		/// The two arrays line up by index: dropdown entry i is stored as dbvalues[i], so "m shape"
		/// (2) is stored as "M" and "off" as "".
		/// </summary>
		string[] values = new string[4]{"off", "square", "m shape", "t shape" };
		string[] dbvalues = new string[4]{ "", "S", "M", "T" };

		void OnBecameVisible()
		{
			Setup();
		}
		
		void OnEnable()
		{
			Setup();
		}
		
		// Use this for initialization
		public override void Start ()
		{
			base.Start();
			Setup();
		}
		
		// Update is called once per frame
		public override void Update ()
		{
		}
		
		public void OnConeDropdownValueChanged( int val )
		{
			try
			{
				if(isInitialising)
				{
					return;
				}
				// Reads the dropdown's current value rather than the val argument; an index beyond
				// 3 throws, and the catch below logs it.
				string t_Value = dbvalues[m_ConeDropdown.value];

				DatabaseManager db = DatabaseManager.instance;
				db.SetStateValue("cone_layout",t_Value);
				
				// reset the model
				ApplicationManager app = ApplicationManager.instance;
				// The model is reset after each saved change, so the new layout takes effect.
				app.ResetModel();
			}
			catch(Exception e)
			{
				Debug.LogException(e);
			}
		}

		void Setup()
		{
			// The flag covers only the call that issues the query, not the later handling of the
			// result in OnQueryResult.
			isInitialising = true;
			ApplicationManager app = ApplicationManager.instance;
			string q = "SELECT * FROM sim_states WHERE param = 'cone_layout'";
			app.ExecuteQuery("selectedConeOption", q, new ApplicationManager.DatabaseResultDelegate(OnQueryResult) );
			isInitialising = false;
		}

		public override void OnQueryResult(string tag, string queryStr)
		{
			if(tag == "selectedConeOption")
			{
				query q = JsonUtility.FromJson<query>(queryStr);
				foreach(rows row in q.rows)
				{
					string str = Util.GetFieldValue(row, "value");
					int index = 0;
					// A stored value with no match leaves the dropdown as it was; with several
					// rows, the last match wins.
					foreach (string s in dbvalues)
					{
						if(s == str)
						{
							m_ConeDropdown.value = index;
							break;
						}
						index++;
					}
				}
			}
		}
	}
}
