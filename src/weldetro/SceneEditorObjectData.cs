using UnityEngine;
using Sirenix.OdinInspector;

namespace weldetro
{ 
    /// <summary>
    /// Asset describing a placeable editor entry: its type, label, thumbnail and resource location.
    /// It shares its short name with weldetro.SceneEditorData.SceneEditorObjectData, a plain save
    /// class, so qualify the name where both namespaces are imported.
    /// </summary>
    public class SceneEditorObjectData : SerializedScriptableObject
    {
        [SerializeField] private SceneEditorObject.SceneEditorObjectType m_Type = SceneEditorObject.SceneEditorObjectType.None;
        [SerializeField] private string m_Label = string.Empty;
        [SerializeField] private string m_ThumbnailName = string.Empty;
        [SerializeField] private string m_Resource = string.Empty;
        [SerializeField] private string m_ResourcePath = string.Empty;
        [SerializeField] private bool m_Enable = true;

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

        public string resource
        {
            get { return m_Resource; }
            set { m_Resource = value; }
        }
        
        public string resourcePath
        {
            get { return m_ResourcePath; }
            set { m_ResourcePath = value; }
        }

        public bool enable
        {
            get { return m_Enable; }
            set { m_Enable = value; }
        }

        public SceneEditorObject.SceneEditorObjectType type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }
    }
}
