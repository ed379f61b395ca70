using System.Xml.Linq;

namespace Installer
{
    public static class BrokerRequestFactory
    {
        /// <summary>
        /// Reads the PresetRequestList of a page of setup.xml, with a copy of the global element in every request.
        /// </summary>
        /// <returns>a BrokerRequest element for Broker.SetReadyExecuteRequest</returns>
        public static XElement ReadPresetRequestList(XElement xGlobal, XElement xmlPageConfig)
        {
            XElement brokerRequest = new XElement("BrokerRequest");
            foreach (XElement request in xmlPageConfig.Element("PresetRequestList").Elements())
            {
                XElement copy = new XElement(request);
                copy.Add(new XElement(xGlobal));
                brokerRequest.Add(copy);
            }
            return brokerRequest;
        }
    }
}
