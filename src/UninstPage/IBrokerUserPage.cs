using System.Windows.Threading;
using System.Xml.Linq;

namespace Installer
{
    /// <summary>
    /// The page that a BrokerUser shows its requests on.
    /// </summary>
    public interface IBrokerUserPage
    {
        Dispatcher GetDispatcher();

        void SetPassedMode(RequestResult requestResult);

        bool GetPassedMode();

        void NotifyAllReqExecCompleted();

        void QueryAndWait(QueryRequest xQueryRequest, XElement xQueryInformation);
    }
}
