using UnityEngine;

namespace weldetro
{
	//************************************************************************
	// Name				:	WeldetroBuoyancy
	// Description		:	Used to create scripted buyancy from Unity
	//************************************************************************

	public class WeldetroBuoyancy : MonoBehaviour 
	{
	    public int m_Id = 0;
	    public bool IsConcave = false;
        public float Density = 700f;
        public int SlicesPerAxis = 2;
        public int VoxelsLimit = 16;
        public float WaveVelocity = 0.05f;
	    public static int m_IdExt = 1;

		public int id
		{
			get { return m_Id; }
		}

        /// <summary>
        /// Creates the plugin-side buoyancy in Awake, ahead of the WeldetroUtil.ComponentStart
        /// registration in Start.
        /// </summary>
        private void Awake()
        {
            try
            {
                ApplicationManager applicationManager = ApplicationManager.instance;
                // This component's instance ID is the componentId. actorId is the GameObject's ID,
                // and it is set only when a WeldetroActor is present. Otherwise it keeps its
                // default.
                m_Id = this.GetInstanceID();

                json.actor_event_data actorData = new json.actor_event_data();

                WeldetroActor actor = this.gameObject.GetComponent<WeldetroActor>();

                //See if the WeldetroActor component exists
                if (actor)
                {
                    actorData.actorData.actorId = this.gameObject.GetInstanceID();
                }

                actorData.componentData.componentId = id;

                actorData.actorData.transformData.position = new weldetro.json.vec4(this.gameObject.transform.position.x, this.gameObject.transform.position.y, this.gameObject.transform.position.z, 0f);
                actorData.actorData.transformData.orientation = new weldetro.json.vec4(this.gameObject.transform.rotation.x, this.gameObject.transform.rotation.y, this.gameObject.transform.rotation.z, this.gameObject.transform.rotation.w);
                // The world transform is sent, with lossyScale as scale.
                actorData.actorData.transformData.scale = new weldetro.json.vec4(this.gameObject.transform.lossyScale.x, this.gameObject.transform.lossyScale.y, this.gameObject.transform.lossyScale.z, 0f);


                string jsonData = JsonUtility.ToJson(actorData);
                PluginEvent evt = new PluginEvent();
				evt.arg1 = jsonData;
				// Without an ApplicationManager the event is built but never sent.
				if (applicationManager)
				{
					applicationManager.SendPluginEvent("createBuoyancy", evt);
				}
            }
            catch (System.Exception e)
            {
                Debug.Log(e.Message + " trace: " + e.StackTrace);
            }
        }

        //************************************************************************
        // Name				:	Start
        // Description		:	Init
        //************************************************************************
        void Start()
        {
            WeldetroUtil.ComponentStart(this);
        }

        void OnDestroy()
        {
            WeldetroUtil.ComponentDestroy(this);
        }
	}

}
