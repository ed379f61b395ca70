using System.Xml.Linq;

namespace Installer.InstallerUtil
{
    /// <summary>
    /// The global properties of an install: the attributes of InstallInfo.xml's InstallGlobal element.
    /// </summary>
    public class GlobalPropertyStore
    {
        /// <param name="xGlobal">the InstallGlobal element</param>
        /// <param name="copy">true to keep a copy of the element, false to keep the element itself</param>
        public GlobalPropertyStore(XElement xGlobal, bool copy)
        {
            GlobalElement = copy ? new XElement(xGlobal) : xGlobal;
        }

        public XElement GlobalElement { get; private set; }

        public string GlobalApplicationLanguage
        {
            get { return (string)GlobalElement.Attribute("GlobalApplicationLanguage"); }
        }

        public string GlobalBrandProductTitle
        {
            get { return (string)GlobalElement.Attribute("GlobalBrandProductTitle"); }
        }

        /// <summary>
        /// Sets on the global element every attribute of a SetGlobalProp query.
        /// </summary>
        public void SetValueByXml(XElement query)
        {
            foreach (XAttribute attribute in query.Attributes())
            {
                GlobalElement.SetAttributeValue(attribute.Name, attribute.Value);
            }
        }
    }
}
