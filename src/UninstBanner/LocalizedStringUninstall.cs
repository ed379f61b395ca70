/*
 * Exposes two resource-string sets, a standard one and a custom one. Each is created when an
 * instance's field initializers run, and is then handed out unchanged through a get-only property.
 */
using UninstResourcesCustom;

namespace Installer
{
    public class LocalizedStringUninstall
    {
        private UninstResources.ResourceUninst _ResourceString = new UninstResources.UninstallResources().ResourceStrings;
        private UninstResourcesCustom.ResourceUninst _CustomResourceString = new UninstResourcesCustom.UninstallResourcesCustom().ResourceStrings;

        public UninstResources.ResourceUninst ResourceString
        {
            get
            {
                return _ResourceString;
            }

        }

        public UninstResourcesCustom.ResourceUninst CustomResourceString
        {
            get
            {
                return _CustomResourceString;
            }

        }
    }
}
