/*
 * Internal contracts to clear a held element or read an element's form value.
 */
namespace UI.Xml
{
	internal interface IXmlElementReference
	{
		void ClearElement();
	}
}
namespace UI.Xml.Tags
{
	internal interface IHasXmlFormValue
	{
		string GetValue(XmlElement element);
	}
}
