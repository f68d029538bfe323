/*
 * Loads the current model's virtual_tx rows and passes every param/value pair to both sub-panels
 * in turn.
 */
using UnityEngine;
using System.Xml.Serialization;
using UnityEngine.UI;

namespace weldetro
{
	public class VtxPMixPanel : VtxPanel
	{
		#region Overrides
		public override void Setup()
		{
			isInitialising = true;

			ApplicationManager app = ApplicationManager.instance;
			string query = "SELECT * FROM virtual_tx WHERE model_id = (select value from sim_states where param = 'model_id')";
			json.query q = app.ExecuteQuery(query);

			// There is no catch here, so an exception from the query or a sub-panel reaches the
			// caller before isInitialising is cleared.
			foreach( json.rows row in q.rows )
			{
				string param = Util.GetFieldValue(row, "param");
				string value = Util.GetFieldValue(row, "value");
			
				m_Panel1.Setup( param, value );
				m_Panel2.Setup( param, value );
			}

			isInitialising = false;
		}
		#endregion
		
		#region Fields
		[SerializeField]
		VtxPMixSubPanel m_Panel1;

		[SerializeField]
		VtxPMixSubPanel m_Panel2;
		#endregion
	}
}
