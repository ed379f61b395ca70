using System.Xml.Linq;

namespace Installer
{
    public static class BrokerXml
    {
        /// <summary>
        /// The value of the element's attribute, else defaultValue.
        /// </summary>
        public static string GetAttributeValue(XElement element, string name, string defaultValue = null)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute == null ? defaultValue : attribute.Value;
        }
    }
}
