using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using BrokerRequests;

namespace Installer
{
    /// <summary>
    /// Runs lists of the requests that Broker.xml (beside this assembly) defines, one after another,
    /// each on a thread of its own, and tells its IBrokerUser how each goes.
    /// </summary>
    public class Broker
    {
        #region field

        private readonly IBrokerUser _user;
        private readonly object _sync = new object();

        private List<Request> _requests;
        private int _nextRequest;
        private bool _running;
        private bool _canceled;
        private bool _continueNextRequestOnFail;
        private CancellationTokenSource _currentCancel;

        #endregion

        public Broker(IBrokerUser user)
        {
            _user = user;
        }

        #region preparing requests

        /// <summary>
        /// Says whether Broker.xml defines the request's tag.
        /// </summary>
        public bool RequestExists(XElement x)
        {
            return LoadRequestsTag().Element(x.Name) != null;
        }

        /// <summary>
        /// Has the user localize the list and makes its requests.
        /// </summary>
        /// <param name="xBrokerRequest">an element whose children are the requests, in the order they run</param>
        /// <param name="reqList">the requests, for GoExecuteRequest</param>
        /// <returns>a RequestList element with a Request (SeqId, UIName, TimeOut) per request</returns>
        /// <exception cref="FileNotFoundException">there is no Broker.xml</exception>
        /// <exception cref="System.Xml.XmlException">Broker.xml is malformed</exception>
        /// <exception cref="NullReferenceException">Broker.xml has no Requests element</exception>
        public XElement SetReadyExecuteRequest(XElement xBrokerRequest, out object reqList)
        {
            XElement requestsTag = LoadRequestsTag();
            _user.LocalizeXml(xBrokerRequest);

            List<Request> requests = new List<Request>();
            XElement requestList = new XElement("RequestList");
            foreach (XElement x in xBrokerRequest.Elements())
            {
                Request request = CreateRequest(requestsTag.Element(x.Name));
                request.User = _user;
                request.SequenceId = requests.Count + 1;
                request.RequestElement = x;
                requests.Add(request);
                requestList.Add(new XElement("Request",
                    new XAttribute("SeqId", request.SequenceId),
                    x.Attribute("UIName"),
                    x.Attribute("TimeOut")));
            }
            reqList = requests;
            return requestList;
        }

        /// <summary>
        /// Runs one request alone.
        /// </summary>
        /// <returns>the requests it runs</returns>
        public List<Request> ExecuteRequest(XElement x)
        {
            object reqList;
            SetReadyExecuteRequest(new XElement("BrokerRequest", x), out reqList);
            GoExecuteRequest(reqList);
            return (List<Request>)reqList;
        }

        private static XElement LoadRequestsTag()
        {
            string brokerFile = Path.Combine(Path.GetDirectoryName(typeof(Broker).Assembly.Location), "Broker.xml");
            XElement requestsTag = XElement.Load(brokerFile).Element("Requests");
            if (requestsTag == null)
            {
                throw new NullReferenceException("No Requests element in " + brokerFile);
            }
            return requestsTag;
        }

        private static Request CreateRequest(XElement definition)
        {
            if (definition == null)
            {
                return new UndefinedRequest { ProgressBar = "None" };
            }
            Type requestType = typeof(Request).Assembly.GetType(definition.Attribute("Type").Value, true);
            Request request = (Request)Activator.CreateInstance(requestType);
            request.ProgressBar = BrokerXml.GetAttributeValue(definition, "ProgressBar", "None");
            return request;
        }

        #endregion

        #region running requests

        /// <summary>
        /// Starts running the list on a worker thread.
        /// </summary>
        /// <returns>non-zero, or 0 when a run is already going or the list is empty</returns>
        public int GoExecuteRequest(object reqList)
        {
            List<Request> requests = (List<Request>)reqList;
            lock (_sync)
            {
                if (_running || requests.Count == 0)
                {
                    return 0;
                }
                _running = true;
                _canceled = false;
                _requests = requests;
                _nextRequest = 0;
            }
            StartNextRequest(new XElement("BrokerRequestStart",
                requests.Select(r => new XElement("Request", new XAttribute("RequestID", r.SequenceId)))));
            return requests.Count;
        }

        /// <summary>
        /// The user's answer to RequestComplete: starts the next request, or ends the run with BrokerRequestComplete.
        /// </summary>
        public void ExecuteNextRequest(RequestResult result)
        {
            bool more;
            lock (_sync)
            {
                more = !_canceled && _nextRequest < _requests.Count;
            }
            if (more && (result.Result == RequestResultState.Failed || result.Result == RequestResultState.TimeOut))
            {
                _continueNextRequestOnFail = false;
                _user.PromptContinueNextRequestOnFail();
                more = _continueNextRequestOnFail;
            }
            if (more)
            {
                StartNextRequest(null);
                return;
            }
            lock (_sync)
            {
                _running = false;
            }
            _user.BrokerRequestComplete(new XElement("BrokerRequestComplete"));
        }

        /// <summary>
        /// The user's answer to PromptContinueNextRequestOnFail.
        /// </summary>
        public void SetUserSetContinueNextRequestOnFail(bool continueNextRequestOnFail)
        {
            _continueNextRequestOnFail = continueNextRequestOnFail;
        }

        /// <summary>
        /// Ends the running request as Canceled; the run goes on.
        /// </summary>
        public void CancelCurrentRequest()
        {
            lock (_sync)
            {
                if (_currentCancel != null)
                {
                    _currentCancel.Cancel();
                }
            }
        }

        /// <summary>
        /// Ends the running request as Canceled and starts no further request.
        /// </summary>
        public void Cancel()
        {
            lock (_sync)
            {
                _canceled = true;
                if (_currentCancel != null)
                {
                    _currentCancel.Cancel();
                }
            }
        }

        private void StartNextRequest(XElement brokerRequestStart)
        {
            Request request;
            CancellationTokenSource cancel = new CancellationTokenSource();
            lock (_sync)
            {
                request = _requests[_nextRequest++];
                _currentCancel = cancel;
                if (_canceled)
                {
                    cancel.Cancel();
                }
            }

            Thread thread = new Thread(() =>
                {
                    if (brokerRequestStart != null)
                    {
                        _user.BrokerRequestStart(brokerRequestStart);
                    }
                    RunRequest(request, cancel);
                });
            thread.IsBackground = true;
            thread.Start();
        }

        private void RunRequest(Request request, CancellationTokenSource cancel)
        {
            _user.RequestStart(new XElement("RequestStart",
                new XAttribute("RequestID", request.SequenceId),
                new XElement("Request", new XAttribute("ProgressBar", request.ProgressBar))));

            int timeOut = Int32.Parse(BrokerXml.GetAttributeValue(request.RequestElement, "TimeOut", "0"));
            string workReason = null;
            Task<RequestResultState> work = Task.Factory.StartNew(() => request.Execute(cancel.Token, out workReason),
                TaskCreationOptions.LongRunning);

            RequestResult result = new RequestResult
                {
                    SequenceId = request.SequenceId,
                    RequestElement = request.RequestElement
                };
            try
            {
                if (work.Wait(timeOut > 0 ? timeOut * 1000 : Timeout.Infinite, cancel.Token))
                {
                    result.Result = work.Result;
                    result.Reason = workReason;
                }
                else
                {
                    result.Result = RequestResultState.TimeOut;
                    cancel.Cancel();
                }
            }
            catch (OperationCanceledException)
            {
                result.Result = RequestResultState.Canceled;
            }
            catch (AggregateException ex)
            {
                result.Result = RequestResultState.Failed;
                result.Reason = ex.InnerException.Message;
            }
            _user.RequestComplete(result);
        }

        #endregion

        /// <summary>
        /// Stands for a tag that Broker.xml does not define: it ends Failed.
        /// </summary>
        private class UndefinedRequest : Request
        {
            protected internal override RequestResultState Execute(CancellationToken cancel, out string reason)
            {
                reason = string.Format("Broker.xml defines no request {0}.", RequestElement.Name);
                return RequestResultState.Failed;
            }
        }
    }
}
