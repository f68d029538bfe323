// Stand-in for XmlLayout's element component (UI.Xml.XmlElement).
using UnityEngine;

namespace UI.Xml
{
	public class XmlElement : MonoBehaviour
	{
	}
}
