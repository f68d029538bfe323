using UnityEngine;

namespace weldetro
{
    /// <summary>
    /// Holds the game's own shaders, so that materials from scenery and model bundles can be
    /// pointed at them by name (for example "Standard" is replaced by "Melvinix/Standard"). The
    /// last instance to wake becomes the shared one, and it survives scene loads.
    /// </summary>
    public class LODManager : MonoBehaviour
    {
        [SerializeField] private Shader[] m_Shaders = new Shader[0];

        private static LODManager _instance;
        public static LODManager instance { get { return _instance; } }

        void Awake()
        {
            _instance = this;
            DontDestroyOnLoad(this);
        }

        /// <summary>
        /// The held shader with exactly this name, or null when none is held.
        /// </summary>
        public Shader GetShaderByName(string shaderName)
        {
            foreach (Shader shader in m_Shaders)
            {
                if (shader && shader.name == shaderName)
                {
                    return shader;
                }
            }
            return null;
        }
    }
}
