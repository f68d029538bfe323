/*
 * Provides static helpers that turn a zero-terminated byte buffer into a trimmed string and report
 * a component's start or destruction to ApplicationManager. Each report is a
 * JsonUtility-serialized actor_event_data inside a PluginEvent. The actor id is the GameObject's
 * instance ID and the component id is the component's own instance ID. The payload also carries
 * the world position, rotation and lossy scale. ComponentStart checks the manager before building
 * the payload, while ComponentDestroy builds it first and checks afterwards.
 */
using UnityEngine;


namespace weldetro
{

    public class WeldetroUtil
    {
        /// <summary>
        /// Reads at most length bytes from start and stops at the first zero byte. For 'A', 'B', 0,
        /// 'C' with length 4 it returns "AB". Any index past the array's end throws.
        /// </summary>
        public static string GetStringFromCharArray(byte[] charArray, int start, int length)
        {
            string name = string.Empty;
            for (int i = start; i < start + length; ++i)
            {
                byte c = charArray[i];
                if (c != 0)
                {
                    // Each byte becomes the char with the same code, so values 128 to 255 map to
                    // Latin-1 characters.
                    char ch = System.Convert.ToChar(c);
                    name += ch;
                }
                else
                {
                    break; // terminator
                }
            }
            // Trimming removes padding spaces around the name as well as other leading and
            // trailing whitespace.
            name = name.Trim();
            return name;
        }

        public static void ComponentStart(Component component)
        {
            // JSON version
            ApplicationManager appMan = ApplicationManager.instance;
            // Unity's bool conversion is false for a null or destroyed manager, in which case no
            // payload is built and nothing is sent.
            if (appMan)
            {
                weldetro.json.actor_event_data ad = new weldetro.json.actor_event_data();
                ad.actorData.actorId = component.gameObject.GetInstanceID();
                ad.componentData.componentId = component.GetInstanceID();

                Vector3 pos = component.gameObject.transform.position;
                // Positions and scales use w = 0, while orientation keeps the quaternion's real w.
                ad.actorData.transformData.position = new weldetro.json.vec4(pos.x, pos.y, pos.z, 0.0f);

                Quaternion orientation = component.gameObject.transform.rotation;
                ad.actorData.transformData.orientation = new weldetro.json.vec4(orientation.x, orientation.y, orientation.z, orientation.w);

                Vector3 scale = component.gameObject.transform.lossyScale;
                ad.actorData.transformData.scale = new weldetro.json.vec4(scale.x, scale.y, scale.z, 0.0f);

                // JsonUtility writes only the serializable fields of the nested data objects.
                string jsonString = JsonUtility.ToJson(ad);
                PluginEvent ev = new PluginEvent();
                ev.arg1 = jsonString;

                // The start event name differs in form from the destroy event name
                // "destroyComponent".
                appMan.SendPluginEvent("componentStart", ev);
            }
        }

        public static void ComponentDestroy(Component component)
        {
            // JSON version
            weldetro.json.actor_event_data ad = new weldetro.json.actor_event_data();
            ad.actorData.actorId = component.gameObject.GetInstanceID();
            ad.componentData.componentId = component.GetInstanceID();

            Vector3 pos = component.gameObject.transform.position;
            ad.actorData.transformData.position = new weldetro.json.vec4(pos.x, pos.y, pos.z, 0.0f);

            Quaternion orientation = component.gameObject.transform.rotation;
            ad.actorData.transformData.orientation = new weldetro.json.vec4(orientation.x, orientation.y, orientation.z, orientation.w);

            Vector3 scale = component.gameObject.transform.lossyScale;
            ad.actorData.transformData.scale = new weldetro.json.vec4(scale.x, scale.y, scale.z, 0.0f);

            string jsonString = JsonUtility.ToJson(ad);
            PluginEvent ev = new PluginEvent();
            ev.arg1 = jsonString;
            // The transform has already been read and serialized here, so that work happens even
            // when no manager exists.
            ApplicationManager appMan = ApplicationManager.instance;
            if (appMan)
            {
                appMan.SendPluginEvent("destroyComponent", ev);
            }
        }
    }
}
