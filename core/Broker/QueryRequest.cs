using System.Threading;
using System.Xml.Linq;

namespace Installer
{
    /// <summary>
    /// A question that a request asks its Broker's user, and the user's answer.
    /// </summary>
    public class QueryRequest
    {
        public XElement xQuery;
        public XElement xResult;
        public EventWaitHandle waitHandle = new ManualResetEvent(false);
    }
}
