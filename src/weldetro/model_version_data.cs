/*
 * Two small version holders, for models and components, each starting at 1.
 */
using weldetro.json;

namespace weldetro
{
    public class model_version_data
    {
        public int modelVersion = 1;
    }

    public class component_version_data
    {
        public int version = 1;
    }
}
