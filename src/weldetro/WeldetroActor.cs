/*
 * Mirrors a scene object into the engine through plugin events. Awake serialises the object's
 * instance id, name and world transform to JSON and sends it as "createActor", and OnDestroy sends
 * "destroyActor" carrying only that id. m_Id is the key both events share, so the destroy event
 * depends on it still holding the value set at creation. When no ApplicationManager exists,
 * nothing is sent, and any exception is logged rather than rethrown.
 */
using System;
using UnityEngine;

namespace weldetro
{
    /// <summary>
    /// With this attribute, Awake and OnDestroy also run in the editor, so engine-side actors are
    /// created and destroyed while editing, not only in play mode.
    /// </summary>
    [ExecuteInEditMode]
    public class WeldetroActor : MonoBehaviour
    {
        private static int m_IdExt = 1;
        public int m_Id;

        // this id is the connection between engine and game
        public int id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        void createWeldetroObject()
        {
            try
            {
                // Instance ids differ between live objects, which keeps the create and destroy
                // events of different actors apart.
                m_Id = gameObject.GetInstanceID();

                json.actor_data jsonObject = new json.actor_data();

                jsonObject.actorId = id;
                jsonObject.actorName = gameObject.name;
                Vector3 pos = gameObject.transform.position;
                // Position and scale are sent as vec4 with a zero fourth component; only the
                // orientation fills all four, as the quaternion's x, y, z and w.
                jsonObject.transformData.position = new json.vec4(pos.x, pos.y, pos.z, 0.0f);
                Quaternion rot = gameObject.transform.rotation;
                jsonObject.transformData.orientation = new json.vec4(rot.x, rot.y, rot.z, rot.w);
                // lossyScale is the world-space scale, so the scaling of parent objects is
                // included.
                Vector3 scale = gameObject.transform.lossyScale;
                jsonObject.transformData.scale = new json.vec4(scale.x, scale.y, scale.z, 0.0f);

                var output = JsonUtility.ToJson(jsonObject);

                PluginEvent pluginEvent = new PluginEvent();
                pluginEvent.arg1 = output;

                ApplicationManager applicationManager = ApplicationManager.instance;
                if (applicationManager)
                {
                    applicationManager.SendPluginEvent("createActor", pluginEvent);
                }
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message + " trace: " + ex.StackTrace);
            }
        }

        void destroyWeldetroObject()
        {
            try
            {
                ApplicationManager applicationManager = ApplicationManager.instance;

                json.actor_data jsonObject = new json.actor_data();
                jsonObject.actorId = id;

                var output = JsonUtility.ToJson(jsonObject);

                PluginEvent pluginEvent = new PluginEvent();
                pluginEvent.arg1 = output;

                if (applicationManager)
                {
                    applicationManager.SendPluginEvent("destroyActor", pluginEvent);
                }
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message + " trace: " + ex.StackTrace);
            }
        }

        void Awake()
        {
            createWeldetroObject();
        }

        // Start is called before the first frame update
        void Start()
        {
            
        }

        void OnDestroy()
        {
            destroyWeldetroObject();
        }
    }
}
