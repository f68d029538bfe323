/*
 * A serializable pair of name and value strings; the constructor stores its arguments as given,
 * null included.
 */
namespace weldetro
{
    [System.Serializable]
    public class Attribute
    {
        public string name = string.Empty;
        public string value = string.Empty;

        public Attribute(string name, string value)
        {
            this.name = name;
            this.value = value;
        }
    }
}
