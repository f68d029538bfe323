/*
 * List entry for one canopy texture file. It shows the file name without its extension. When
 * clicked, it writes the file name into the texturename attribute of the selected model in the
 * database and sends a selectCanopyTexture plugin event.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using weldetro;
using weldetro.json;
using System.IO;

namespace weldetro
{
	public class CustomCanopyItem : MonoBehaviour
	{
		[SerializeField] private Text 		m_Text;
		[SerializeField] private file_data	m_Info;
		

		public file_data info { get { return m_Info; } set { m_Info = value; } }

		// Use this for initialization
		void Start ()
		{
		}
		
		// Update is called once per frame
		void Update ()
		{
		}
		
		public void Setup( file_data info )
		{
			try
			{
				m_Info = info;
				m_Text.text = System.IO.Path.GetFileNameWithoutExtension(info.fileName);
			}
			catch(Exception e)
			{
				Debug.LogException(e);
			}
		}

		static string EscapeSql( string s )
		{
			// Doubles each single quote so the value fits inside a quoted SQL literal; for
			// example, it's becomes it''s. Null stays null.
			return s == null ? null : s.Replace("'", "''");
		}
		
		void updateAttribs( string title, string value, string applied, string tag)
		{
			
			ApplicationManager app = ApplicationManager.instance;
			if(app)
			{
				// The row is chosen by the applied flag, title, selected component row id and the
				// model_id stored in sim_states; the tag parameter is not used.
				string smsg = "update attribs set value = '"+EscapeSql(value)+"' where applied = '"+EscapeSql(applied)+"' "+
					"AND title = '"+EscapeSql(title)+"' AND configured_model_id = '"+app.selectedComponentRowId+"' "+
						"AND model_id = (select value from sim_states where param = 'model_id')";			
				app.ExecuteQuery(smsg);
			}
		}

		public void OnClick()
		{

			updateAttribs("texturename", info.fileName, "true", "updateTexturename");
			ApplicationManager app = ApplicationManager.instance;
			if(app)
			{
				PluginEvent ev = new PluginEvent();
				ev.arg1 = info.fileName;
				app.SendPluginEvent("selectCanopyTexture", ev);
			}
		}
	}
}
