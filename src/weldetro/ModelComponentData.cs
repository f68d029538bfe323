/*
 * Holds one model component's data as a serializable record: ids, class name, name, label,
 * reference, config type, properties and a thumbnail sprite. Each property only reads or writes
 * its field, and most of the fields are also public.
 */
using UnityEngine;
using System;

namespace weldetro
{
    [System.Serializable]
    public class ModelComponentData
    {


        public int m_Id = 0;

        [SerializeField]
        int m_ConfigId = 0;

        public string m_ClassName = string.Empty;
        public string m_Name = string.Empty;
        public string m_Label = string.Empty;
        public string m_Reference = string.Empty;
        /// <summary>
        /// Unlike ModelComponentConfig, this field gets no default instance here, so it stays unset
        /// until it is assigned.
        /// </summary>
        [SerializeField]
        Properties m_Properties;
        public string m_ConfigType = string.Empty;
        public Sprite m_Thumbnail;

        public int id { get { return m_Id; } set { m_Id = value; } }

        public int configId { get { return m_ConfigId; } set { m_ConfigId = value; } }

        public string className { get { return m_ClassName; } set { m_ClassName = value; } }

        public string name { get { return m_Name; } set { m_Name = value; } }

        public string label { get { return m_Label; } set { m_Label = value; } }

        public string reference { get { return m_Reference; } set { m_Reference = value; } }

        public Properties properties { get { return m_Properties; } set { m_Properties = value; } }

        public string configType { get { return m_ConfigType; } set { m_ConfigType = value; } }
    }
}
