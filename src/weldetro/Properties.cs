/*
 * Keeps named string values in one dictionary and offers lookups, insert-or-overwrite writes,
 * merging, and loading from XML text or from a json Properties object. Lookups and writes run
 * inside try blocks, so an exception is logged through Debug.LogError and the method returns its
 * fallback instead of throwing. Merge and FromJson both go through SetPropertyValue, so an
 * incoming name replaces the value already stored under it.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;

namespace weldetro
{
	[Serializable]
	public class Properties 
	{
		[SerializeField]
		protected Dictionary<string, string> m_Properties = new Dictionary<string, string>();

		public int count
		{
			get 
			{
				return m_Properties.Count;
			}
		}

		public void Clear()
		{
			m_Properties.Clear();
		}

		public List<Property> GetPropertiesAsList()
		{
			List<Property> properties = new List<Property>();

			foreach (KeyValuePair<string, string> kvp in m_Properties)
			{
				properties.Add(new Property(kvp.Key, kvp.Value));
			}

			return properties;
		}

		public void Merge(Properties other)
		{
			// Values from other win on a shared name, because SetPropertyValue overwrites existing
			// keys.
			foreach (KeyValuePair<string, string> kvp in other.m_Properties)
			{
				SetPropertyValue(kvp.Key, kvp.Value);
			}
		}

        public Property GetProperty(string name)
        {
            try
                {
                    string s;

                    // A null name makes TryGetValue throw ArgumentNullException, which the catch
                    // logs before the method falls back to returning a parameterless Property.
                    bool isSuccesStringFound = m_Properties.TryGetValue(name, out s);
                    if (isSuccesStringFound)
                    {
                        return new Property(name, s);
                    }
                }
            catch(Exception e){
                Debug.LogError(e.Message + " trace: " + e.StackTrace);
            }

            return new Property();
        }

		public bool HasPropertyValue(string name)
		{
            try
                {
                    string s;

                    bool isSuccesStringFound = m_Properties.TryGetValue(name, out s);
                    if (isSuccesStringFound)
                    {
                        return true;
                    }
                }
            catch(Exception e){
                Debug.LogError(e.Message + " trace: " + e.StackTrace);
            }
            return false;
		}

		public string GetPropertyValue(string name)
		{
            try
                {
                    string s;

                    bool isSuccesStringFound = m_Properties.TryGetValue(name, out s);
                    if (isSuccesStringFound)
                    {
                        // A stored null or empty string is reported as string.Empty, so callers
                        // cannot tell it apart from a missing name.
                        if(!string.IsNullOrEmpty(s))
                            return s;
                        else 
                            return string.Empty;
                    }
                }
            catch(Exception e){
                Debug.LogError(e.Message + " trace: " + e.StackTrace);
            }

            return string.Empty;
		}

        public string GetPropertyValue(string name,string defaultValue )
		{
            try
                {
                    string s;

                    bool isSuccesStringFound = m_Properties.TryGetValue(name, out s);
                    if (isSuccesStringFound)
                    {
                        // Missing, null and empty values all yield defaultValue; for example, a
                        // name stored as "" with default "5" returns "5".
                        if(!string.IsNullOrEmpty(s))
                            return s;
                        else 
                            return defaultValue;
                    }
                }
            catch(Exception e){
                Debug.LogError(e.Message + " trace: " + e.StackTrace);
            }

            return defaultValue;
		}

		public void SetPropertyValue(string name, string value)
		{
            try
                {
                    // Adds the name if it is new, otherwise replaces its value; a null name
                    // throws, and the catch logs it so nothing is stored.
                    if (!m_Properties.ContainsKey(name))
                    {
                        m_Properties.Add(name, value);
                    }
                    else
                    {
                        m_Properties[name] = value;
                    }
                }
            catch(Exception e){
                Debug.LogError(e.Message + " trace: " + e.StackTrace);
            }
		}

		public void FromXML(string xmlString)
		{
            try
                {
                    using (XmlReader reader = XmlReader.Create(new StringReader(xmlString)))
                    {
                        // Holds the most recent element's name, which is never reset. Each text
                        // node is stored under the nearest preceding element, so
                        // <root><a>1</a><b>2</b></root> yields a=1 and b=2, while root gets no
                        // entry.
                        string name = null;
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                                name = reader.Name;
                            else if (reader.NodeType == XmlNodeType.Text && name != null)
                            {
                                string value = reader.Value;
                                // Add throws on a name that is already stored, whether it came
                                // from earlier in this XML or from before the call. The catch logs
                                // the exception and reading stops, keeping the pairs added so far.
                                m_Properties.Add(name, value);
                            }
                        }
                    }
                }
            catch(Exception e){
                Debug.LogError(e.Message + " trace: " + e.StackTrace);
            }
		}

		public string toXML()
		{
			string xmlString = string.Empty;

			return xmlString;
		}
		public void FromJson(weldetro.json.Properties properties)
		{
			// Each item passes through SetPropertyValue, so a repeated name keeps its last value.
			foreach (var item in properties.properties)
			{
				SetPropertyValue(item.name,item.value);
			}
		}

	}
}
