/*
 * Test double for IBrokerUser that owns a Broker and keeps it moving by calling ExecuteNextRequest
 * from each RequestComplete, while logging every callback as a string in Calls. XML callbacks are
 * recorded unformatted so tests can compare exact single-line strings. Progressed and Completed
 * let a waiting test thread know that progress, or the final completion, has arrived. One lock on
 * Calls guards both lists, so concurrent callbacks never interleave their writes.
 */
using System.Collections.Generic;
using System.Threading;
using System.Xml.Linq;
using Installer;

namespace Installer.Core.Tests
{
    /// <summary>
    /// Drives a Broker as BrokerUser does: answers RequestComplete with ExecuteNextRequest,
    /// and records every call the Broker makes, in order.
    /// </summary>
    public class RecordingBrokerUser : IBrokerUser
    {
        /// <summary>
        /// Ordered log of every callback.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        public readonly List<RequestResult> Results = new List<RequestResult>();
        /// <summary>
        /// A ManualResetEvent stays set after the first BrokerProgress, so a later wait returns at
        /// once.
        /// </summary>
        public readonly ManualResetEvent Progressed = new ManualResetEvent(false);
        public readonly ManualResetEvent Completed = new ManualResetEvent(false);
        public Broker Broker;
        /// <summary>
        /// Null leaves the prompt unanswered; true or false is passed on as the user's choice.
        /// </summary>
        public bool? ContinueOnFail;

        public RecordingBrokerUser()
        {
            // The Broker gets this instance as its user, so its callbacks land here.
            Broker = new Broker(this);
        }

        public virtual void LocalizeXml(XContainer container)
        {
        }

        public void BrokerRequestStart(XElement x)
        {
            Record(x.ToString(SaveOptions.DisableFormatting));
        }

        public void RequestStart(XElement x)
        {
            Record(x.ToString(SaveOptions.DisableFormatting));
        }

        public void BrokerProgress(XElement x)
        {
            Record(x.ToString(SaveOptions.DisableFormatting));
            Progressed.Set();
        }

        public void RequestComplete(RequestResult result)
        {
            // Results shares the Calls lock.
            lock (Calls)
            {
                Results.Add(result);
            }
            Record("RequestComplete " + result.SequenceId + " " + result.Result);
            // The completion is recorded before advancing, so it precedes anything the next
            // request records.
            Broker.ExecuteNextRequest(result);
        }

        public void PromptContinueNextRequestOnFail()
        {
            Record("PromptContinueNextRequestOnFail");
            if (ContinueOnFail.HasValue)
            {
                Broker.SetUserSetContinueNextRequestOnFail(ContinueOnFail.Value);
            }
        }

        public void BrokerRequestComplete(XElement x)
        {
            Record(x.ToString(SaveOptions.DisableFormatting));
            Completed.Set();
        }

        private void Record(string call)
        {
            lock (Calls)
            {
                Calls.Add(call);
            }
        }
    }
}
