/*
 * Keeps one persistent object that can unload every loaded asset bundle from an inspector button.
 * The static accessor returns the object stored in Awake, or searches the scene while nothing is
 * stored, and DontDestroyOnLoad keeps the object alive across scene loads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Sirenix.OdinInspector;
using System;

namespace weldetro
{
    public class AssetBundleUnload : MonoBehaviour
    {

        private static AssetBundleUnload _instance;

        public static AssetBundleUnload instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<AssetBundleUnload>();
                }

                return _instance;
            }
        }

        // Use this for initialization
        void Awake()
        {
            _instance = this;
            DontDestroyOnLoad(this.gameObject);
        }

        void Start()
        {

        }

        [Button]
        void UnloadAll()
        {
            // An exception from any bundle is logged and ends the loop, so bundles after it stay
            // loaded.
            try
            {
                var asseBundles = AssetBundle.GetAllLoadedAssetBundles();
                foreach (var asset in asseBundles)
                {
                    // Passing true also destroys the objects already loaded from each bundle, so
                    // anything still referencing them loses those assets.
                    asset.Unload(true);
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }


    }
}
