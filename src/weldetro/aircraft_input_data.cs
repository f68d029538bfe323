/*
 * Serializable binding of one named input to an axis name and a button name, with an invert flag.
 */
namespace weldetro
{
    namespace json
    {
        [System.Serializable]
        public class aircraft_input_data
        {
            public string name          = string.Empty;
            public bool invert          = false;
            public string axisName      = string.Empty;
            public string buttonName    = string.Empty;
        }
    }
}
