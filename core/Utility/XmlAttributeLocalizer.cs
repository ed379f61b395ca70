using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace InstallTools.Utility
{
    /// <summary>
    /// Replaces each resource reference, !(loc.Name), in the attribute values of a container's elements
    /// with its string, a custom manager's string first.
    /// </summary>
    public class XmlAttributeLocalizer
    {
        private static readonly Regex ResourceReference = new Regex(@"!\(loc\.(\w+)\)");

        private readonly ResourceManager[] _resourceManagers;

        public XmlAttributeLocalizer(ResourceManager resourceManager, ResourceManager customResourceManager)
        {
            _resourceManagers = new ResourceManager[] { customResourceManager, resourceManager };
        }

        public void SubstituteResourceStrings(XContainer container)
        {
            foreach (XAttribute attribute in container.Descendants().Attributes())
            {
                attribute.Value = Substitute(attribute.Value, _resourceManagers);
            }
        }

        /// <summary>
        /// The text with each reference replaced by the first manager's string that is not empty;
        /// a reference that no manager holds stays.
        /// </summary>
        internal static string Substitute(string text, ResourceManager[] resourceManagers)
        {
            return ResourceReference.Replace(text, match =>
                resourceManagers.Select(m => m.GetString(match.Groups[1].Value))
                                .FirstOrDefault(s => !string.IsNullOrEmpty(s)) ?? match.Value);
        }
    }
}
