/*
 * Describes one scene as a ScriptableObject asset: its type, display label, thumbnail, scene and
 * asset bundle names, id, and flags for night, track, workbench, editor and custom variants. Every
 * field is serialized, so the values are saved with the asset. Each field except m_Decription has
 * a get/set property that passes the value through with no checks. Scenery holds one of these as
 * its data and reads sceneType in Start to decide whether it is a 3D scene.
 */
using UnityEngine;

namespace weldetro
{
    public class SceneSetup : ScriptableObject
    {
        [SerializeField]
        private Scenery.ESceneType m_SceneType;

        /// <summary>
        /// String fields start as string.Empty, so a freshly created asset hands back empty strings
        /// rather than null until they are filled in.
        /// </summary>
        [SerializeField]
        private string m_Label = string.Empty;

        [SerializeField]
        private string m_Decription = string.Empty;

        [SerializeField]
        private string m_SceneName = string.Empty;

        [SerializeField]
        private string m_AssetBundle = string.Empty;

        [SerializeField]
        private string m_ThumbnailName = string.Empty;

        [SerializeField]
        private bool m_IsNight;

        [SerializeField]
        private bool m_HasNightVersion;

        [SerializeField]
        private bool m_IsRaceTrack;

        [SerializeField]
        private bool m_IsCarTrack;

        [SerializeField]
        private bool m_IsQuadRaceTrack;

        [SerializeField]
        private bool m_IsWorkbench;

        [SerializeField]
        private bool m_IsSceneEditor;

        [SerializeField]
        private bool m_IsCustomScene;

        /// <summary>
        /// Starts at -1 on a new asset rather than 0; the setter below accepts any value without
        /// checking it.
        /// </summary>
        [SerializeField]
        private int m_SceneId = -1;

        /// <summary>
        /// Scenery.Start sets its 3D flag true only when this equals ESCENE_TYPE_3D, so
        /// ESCENE_TYPE_PHOTO leaves that flag false.
        /// </summary>
        public Scenery.ESceneType sceneType
        {
            get { return m_SceneType; }
            set { m_SceneType = value; }
        } 

        public string label
        {
            get { return m_Label; }
            set { m_Label = value; }
        }

        public string thumbnailName
        {
            get { return m_ThumbnailName; }
            set { m_ThumbnailName = value; }
        }

        public bool isNight
        {
            get { return m_IsNight; }
            set { m_IsNight = value; }
        }

        public bool hasNightVersion
        {
            get { return m_HasNightVersion;}
            set { m_HasNightVersion = value; }
        }

        public bool isRaceTrack 
        {
            get { return m_IsRaceTrack; }
            set { m_IsRaceTrack = value; }
        }

        public bool isCarTrack
        {
            get { return m_IsCarTrack; }
            set { m_IsCarTrack = value; }
        }
 
        public bool isQuadRaceTrack
        {
            get { return m_IsQuadRaceTrack; }
            set { m_IsQuadRaceTrack = value; }
        }
       
        public bool isWorkbench
        {
            get { return m_IsWorkbench; }
            set { m_IsWorkbench = value; }
        }
        
        public bool isSceneEditor
        {
            get { return m_IsSceneEditor; }
            set { m_IsSceneEditor = value; }
        }

        public bool isCustomScene
        {
            get { return m_IsCustomScene; }
            set { m_IsCustomScene = value; }
        }

        public int sceneId
        {
            get { return m_SceneId; }
            set { m_SceneId = value; }
        }

        public string assetBundle
        {
            get { return m_AssetBundle; }
            set { m_AssetBundle = value; }
        }

        public string sceneName
        {
            get { return m_SceneName; }
            set { m_SceneName = value;  }
        }
    }
}
