using System.Collections.Generic;

using UnityEngine;
using Sirenix.OdinInspector;
using PRIBETRO;

#if UNITY_EDITOR
using UnityEditor.Compilation;
using UnityEditor;
#endif


namespace weldetro
{
    public class ShaderManager : MonoBehaviour
    {
        // Private Members
        [SerializeField]
        private List<string> m_Variants = new List<string>();

       
        [SerializeField]
        private List<Shader> m_BundleShaders = new List<Shader>();

        // Methods
        void Start()
        {
            if (Application.isPlaying == true)
            {
                LoadingManager loading = LoadingManager.instance;
                if (loading.shadersBundle == null)
                {
                    loading.LoadShadersBundle();
                }
            }
        }

        // Update is called once per frame
        void Update()
        {

        }


        [Button]
        void LoadVariants()
        {
           
        }

        [Button]
        void SetupVariantList()
        {
        }


        [Button]
        void SetupBundleShaders()
        {
        }

        static private void SetupKeywords(GameObject go)
        {
            Renderer re = go.GetComponent<Renderer>();
            if (re != null)
            {
                Material[] materials = re.sharedMaterials;
                foreach (Material m in materials)
                {
                    FBMaterialUtil.SetupCommonShaderFeatures(m);
                }
            }
        }

        [Button]
        static private void SetupCommonFeatures()
        {
        }
    }
}
