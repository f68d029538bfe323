/*
 * Serializable pair of a layer name and value, where value starts at -1 rather than 0.
 */
namespace weldetro
{
    namespace json
    {
        [System.Serializable]
        public class layer_data
        {
            public string name = string.Empty;
            public int value = -1;
        }
    }
} // end of namespaces
