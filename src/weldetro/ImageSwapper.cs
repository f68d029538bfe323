/*
 * Cycles a UI Image through randomly chosen wallpaper sprites taken from an asset bundle that
 * LoadingManager loads, changing every m_NextChangeInterval seconds. Enabling the component, or it
 * becoming visible, requests the bundle and shows a first sprite. Disabling it drops the sprite
 * and unloads the bundle. The sprite names in m_FileNames are filled in the editor by the
 * SetupFiles inspector button, and while no sprite can be loaded the image stays dark grey.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using UnityEngine.UI;
using Application = UnityEngine.Application;
using Sirenix.OdinInspector;

namespace weldetro
{
public class ImageSwapper : MonoBehaviour
{
    [SerializeField]
    public Image m_Image;

    [SerializeField]
    public int m_CurrentIdx = 0;

    [SerializeField]
    public List<string> m_FileNames = new List<string>();

    [SerializeField]
    public float m_NextChangeTime = 0f;

    [SerializeField]
    public float m_NextChangeInterval = 3.0f;

    [SerializeField]
    public string m_AssetBundleName = "wallpapers";

    void Start()
    {
        m_Image.color = new Color(0.2f, 0.2f, 0.2f, 1.0f);
    }

    void Update()
    {
        // When no sprite loads, m_NextChangeTime is not advanced, so a load is tried again every
        // frame until one succeeds.
        if (m_NextChangeTime < Time.time)
        {
            Sprite sprite = this.GetCurrentSprite();
            if (sprite)
            {
                m_Image.sprite = sprite;
                m_Image.color = Color.white;
                m_NextChangeTime = Time.time + m_NextChangeInterval;
            }
            else
            {
                m_Image.color = new Color(0.2f, 0.2f, 0.2f, 1.0f);
            }
        }
    }

    [Button]
    private void SetupFiles()
    {
        try
        {
            m_FileNames.Clear();

            // The relative path resolves against the working directory, which in the editor is the
            // project root. AllDirectories includes subfolders, but only bare file names are kept,
            // so equal names in different subfolders appear twice.
            string projectFolder = "Assets/_game/thumbs/wallpapers";
            string[] fileNames = Directory.GetFiles(projectFolder, "*.png", SearchOption.AllDirectories);

            foreach (var fileName in fileNames)
            {
                string localFileName = Path.GetFileName(fileName);
                m_FileNames.Add(localFileName);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    private void Setup()
    {
        try
        {
            m_Image.color = new Color(0.2f, 0.2f, 0.2f, 1.0f);

            LoadingManager loadingManager = LoadingManager.instance;
            loadingManager.LoadWallpapersBundle();

            Sprite sprite = this.GetCurrentSprite();
            if (sprite)
            {
                this.m_Image.sprite = sprite;
                m_Image.color = Color.white;
                m_NextChangeTime = Time.time + m_NextChangeInterval;
            }
            else
            {
                m_Image.color = new Color(0.2f, 0.2f, 0.2f, 1.0f);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    void OnBecameVisible()
    {
        Setup();
    }

    void OnEnable()
    {
        Setup();
    }

    void OnDisable()
    {
        try
        {
            // The sprite is released before the bundle unloads so the Image no longer references
            // its contents. On the Windows player, unused assets are then freed as well.
            m_Image.sprite = null;

            LoadingManager loadingManager = LoadingManager.instance;
            loadingManager.UnloadWallpapersBundle();

            if (Application.platform == RuntimePlatform.WindowsPlayer)
            {
                Resources.UnloadUnusedAssets();
            }

        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    private Sprite GetCurrentSprite()
    {
        try
        {
            LoadingManager loadingManager = LoadingManager.instance;
            loadingManager.LoadWallpapersBundle();

            string fileName = this.GetCurrentFileName();
            if (!string.IsNullOrEmpty(fileName))
            {
                AssetBundle assetBundle = loadingManager.wallpapersBundle;
                if (assetBundle)
                {
                        return assetBundle.LoadAsset<Sprite>(fileName);
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }

        return null;
    }

    private int GetRandomIndex()
    {
        // Random.Range with ints excludes the maximum, giving 0 to Count-1; with an empty list it
        // returns 0.
        return Random.Range(0, m_FileNames.Count);
    }

    private string GetCurrentFileName()
    {
        try
        {
            // A new random index is picked on every call, so the same wallpaper can appear twice
            // in a row.
            this.m_CurrentIdx = GetRandomIndex();
            // Guards the empty list: index 0 is not below a count of 0, so an empty string is
            // returned and GetCurrentSprite yields null.
            if (m_CurrentIdx < m_FileNames.Count)
            {

                string fileName = m_FileNames[m_CurrentIdx];
                if (!string.IsNullOrEmpty(fileName))
                {
                    // Drops the extension, so "sunset.png" becomes "sunset", which is the name
                    // passed to LoadAsset.
                    string localFileName = Path.GetFileNameWithoutExtension(fileName);
                        return localFileName;
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }

        return string.Empty;
    }

}
}
