using System.Xml.Linq;

namespace Installer
{
    /// <summary>
    /// The calls that the Broker makes on its user. The Broker calls them from its own threads,
    /// but for LocalizeXml and the calls made inside ExecuteNextRequest.
    /// </summary>
    public interface IBrokerUser
    {
        void LocalizeXml(XContainer container);

        void BrokerRequestStart(XElement x);

        void RequestStart(XElement x);

        void BrokerProgress(XElement x);

        /// <summary>
        /// A request has ended. The user answers by calling Broker.ExecuteNextRequest(result).
        /// </summary>
        void RequestComplete(RequestResult result);

        /// <summary>
        /// A request failed and more are left. The user answers with Broker.SetUserSetContinueNextRequestOnFail.
        /// </summary>
        void PromptContinueNextRequestOnFail();

        void BrokerRequestComplete(XElement x);
    }
}
