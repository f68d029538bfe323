/*
 * Serializable attachment base with a controllable flag, a name and a local transform.
 * aircraft_attachment_data adds no members and is the base that aircraft_engine_data extends.
 */
namespace weldetro
{
    namespace json
    {
        [System.Serializable]
        public class vehicle_attachment_data
        {
            public bool controllable    = false;
            public string name          = string.Empty;
            public transform_data localTransform = new transform_data();
        }
        
        [System.Serializable]
        public class aircraft_attachment_data : vehicle_attachment_data
        {
        }
    }
}
