using System.Linq;
using System.Resources;
using System.Xml.Linq;

namespace InstallTools.Utility
{
    /// <summary>
    /// Replaces each resource reference, !(loc.Name), in the text of a container's elements with its string,
    /// the custom managers' strings first.
    /// </summary>
    public class XmlTextLocalizer
    {
        private readonly ResourceManager[] _resourceManagers;

        public XmlTextLocalizer(ResourceManager resourceManager, ResourceManager[] customResourceManagers)
        {
            _resourceManagers = customResourceManagers.Concat(new ResourceManager[] { resourceManager }).ToArray();
        }

        public void SubstituteResourceStrings(XContainer container)
        {
            foreach (XText text in container.DescendantNodes().OfType<XText>().ToList())
            {
                text.Value = XmlAttributeLocalizer.Substitute(text.Value, _resourceManagers);
            }
        }
    }
}
