using System.Threading;
using System.Xml.Linq;
using Installer;

namespace BrokerRequests
{
    /// <summary>
    /// One step that the Broker runs: the class that Broker.xml names for a request's tag.
    /// </summary>
    public abstract class Request
    {
        internal IBrokerUser User { get; set; }

        internal int SequenceId { get; set; }

        /// <summary>
        /// The request's element in the list that the Broker runs.
        /// </summary>
        protected internal XElement RequestElement { get; internal set; }

        /// <summary>
        /// Progress, Animation or None, as Broker.xml sets it for the request.
        /// </summary>
        internal string ProgressBar { get; set; }

        /// <summary>
        /// True when the request reports its steps, so that a determinate bar can show them.
        /// </summary>
        public bool MultiStep
        {
            get { return ProgressBar == "Progress"; }
        }

        /// <summary>
        /// Does the request's work on a thread of the Broker's. An exception ends it Failed with its message.
        /// </summary>
        /// <param name="cancel">set when the request times out or is canceled: the work must stop</param>
        /// <param name="reason">what the user is shown of the result</param>
        protected internal abstract RequestResultState Execute(CancellationToken cancel, out string reason);

        /// <summary>
        /// Sends a line of progress text to the Broker's user.
        /// </summary>
        protected void ReportProgress(string progressInfo)
        {
            User.BrokerProgress(new XElement("ProgressInfo",
                new XAttribute("RequestID", SequenceId),
                new XAttribute("ProgressInfo", progressInfo)));
        }
    }
}
