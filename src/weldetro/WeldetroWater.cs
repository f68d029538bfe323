/*
 * Registers a water body with the native plugin. Awake serializes the component id and the
 * GameObject's world transform into an actor_event_data record and sends it as a createWater
 * plugin event through ApplicationManager. Start and OnDestroy pass the component to WeldetroUtil.
 */
using UnityEngine;

namespace weldetro
{
	public class WeldetroWater : MonoBehaviour
	{
		public static  int m_IdExt = 1;

		public int id
		{
			get	{ return m_Id; }
		}

		public	int			m_Id;
		public	float		m_NextDataUpdate;

		private void Awake()
		{
			try
			{
				// m_Id is the component's instance ID and becomes componentId, the key the plugin
				// knows this water by.
				m_Id = GetInstanceID();

				ApplicationManager appManager = ApplicationManager.instance;

				weldetro.json.actor_event_data	data = new weldetro.json.actor_event_data();

				WeldetroActor actor = gameObject.GetComponent <WeldetroActor>();

				// actorId is set only when a WeldetroActor is present; otherwise it keeps the JSON
				// default.
				if ( actor )
				{
					data.actorData.actorId = gameObject.GetInstanceID();
				}

				data.componentData.componentId = id;

				Vector3 position = gameObject.transform.position;
				// Position and scale carry w = 0, and orientation is sent as x, y, z, w.
				data.actorData.transformData.position = new weldetro.json.vec4( position.x, position.y, position.z, 0 );

				Quaternion rot = gameObject.transform.rotation;
				data.actorData.transformData.orientation = new weldetro.json.vec4( rot.x, rot.y, rot.z, rot.w );

				Vector3 scale = gameObject.transform.lossyScale;
				data.actorData.transformData.scale = new weldetro.json.vec4( scale.x, scale.y, scale.z, 0 );

				weldetro.json.water_ripples	water = data.componentData.water;

				string jsonData = JsonUtility.ToJson( data );
				PluginEvent evt = new PluginEvent();
				evt.arg1 = jsonData;

				// Without an ApplicationManager the record is built but not sent.
				if ( appManager )
					appManager.SendPluginEvent( "createWater", evt );
			}
			catch ( System.Exception e )
			{
				// Any exception is logged, so Awake returns normally.
				Debug.LogException( e );
			}
		}

		void Start()
		{
			WeldetroUtil.ComponentStart( this );
		}

		void OnDestroy()
		{
			WeldetroUtil.ComponentDestroy( this );
		}

		void OnEnable()
		{
		}
	}
}
