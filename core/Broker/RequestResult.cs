using System.Xml.Linq;

namespace Installer
{
    public enum RequestResultState
    {
        Completed,
        Warning,
        Failed,
        Canceled,
        TimeOut,
    }

    /// <summary>
    /// How one request of a Broker run ended.
    /// </summary>
    public class RequestResult
    {
        /// <summary>
        /// The request's SeqId in its list.
        /// </summary>
        public int SequenceId { get; set; }

        public RequestResultState Result { get; set; }

        public string Reason { get; set; }

        public XElement RequestElement { get; set; }
    }
}
