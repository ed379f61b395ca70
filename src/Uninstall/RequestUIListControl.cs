/*
 * Keeps a list of RequestUI rows in step with the XML events a request broker raises and the
 * RequestResult it returns. Each handler reads a request id, finds the row whose SeqId matches,
 * and updates that row's status, message and progress-bar fields. A row's status moves from
 * Pending (BrokerStartEventHandler) to Running (RequestStartEventHandler), may pass through
 * Canceling (RequestCancelEventHandler), and ends in a final state set by
 * RequestCompletedEventHandler. CurrentRunningRequestUI is the state the handlers share:
 * RequestStart sets it and completion clears it.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;

using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using Installer.InstallerUtil;

namespace Installer
{
    public class RequestUIListControl
    {
        private Collection<RequestUI> requestList = new Collection<RequestUI>();

        /// <summary>
        /// Copies each item of value into this control's own collection, so later changes to the
        /// source sequence do not affect it; an empty sequence gives an empty list, and null throws
        /// before anything is added.
        /// </summary>
        public RequestUIListControl(IEnumerable<RequestUI> value)
        {
            this.CurrentRunningRequestUI = null;
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            foreach (RequestUI requestUI in value)
            {
                RequestList.Add(requestUI);
            }
        }

        /// <summary>
        /// Returns the same collection instance every time, so rows a caller adds or removes are
        /// seen by every later id lookup.
        /// </summary>
        public Collection<RequestUI> RequestList
        {
            get { return requestList; }
        }

        /// <summary>
        /// Set by RequestStartEventHandler to the row that just started; set to null by
        /// RequestCompletedEventHandler, or by a start event whose id matches no row.
        /// </summary>
        public RequestUI CurrentRunningRequestUI { get; set; }

        /// <summary>
        /// Linear scan that returns the first row with a matching SeqId, so if ids repeat the
        /// earlier row wins; returns null when none matches.
        /// </summary>
        private RequestUI GetRequestUIBySeqID(int seqID)
        {
            foreach (RequestUI element in this.RequestList)
            {
                if (element.SeqId == seqID)
                {
                    return element;
                }
            }
            return null;
        }

        /// <summary>
        /// Applies one progress element to its row; an element whose RequestID matches no row is
        /// ignored without logging.
        /// </summary>
        public void ProgressEventHandler(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            int requestId = Int32.Parse(element.Attribute("RequestID").Value);
            RequestUI request = this.GetRequestUIBySeqID(requestId);

            if (request == null)
            {
                return;
            }

            switch (element.Name.ToString())
            {
                // The same text goes to both ProgressInfo and RequestMessage, so the row's message
                // always shows the latest progress text.
                case "ProgressInfo":
                    request.ProgressInfo = element.Attribute("ProgressInfo").Value;
                    request.RequestMessage = element.Attribute("ProgressInfo").Value;
                    break;

                case "ProgressChange":
                    // Rows showing an animation have no tick count, so tick updates for them are
                    // dropped.
                    if (request.IsIndeterminateProgress == true)
                    {
                        break;
                    }
                    // Both values are stored as they arrive: TotalTicks=200 and
                    // CurrentProgressStep=50 show the bar at 50 of 200, a quarter full.
                    int total = Int32.Parse(element.Attribute("TotalTicks").Value);
                    int step = Int32.Parse(element.Attribute("CurrentProgressStep").Value);

                    request.ProgressStep = step;
                    request.TotalProgressSteps = total;
                    break;

                case "ResetProgressBarTotalTicks":
                    // Restarts the bar with a new total: TotalTicks=40 gives 0 of 40 and makes the
                    // bar visible; a row in animation mode ignores this element.
                    if (request.IsIndeterminateProgress == false)
                    {
                        int totalTicks = Int32.Parse(element.Attribute("TotalTicks").Value);
                        // A TotalTicks of 0 is skipped, so the previous total and step stay as
                        // they were.
                        if (totalTicks == 0)
                        {
                            break;
                        }
                        request.TotalProgressSteps = totalTicks;
                        request.ProgressStep = 0;
                        request.IsIndeterminateProgress = false;
                        request.VisibilityProgress = Visibility.Visible;
                    }
                    break;
                // Any other element name is logged with the element attached, and the
                // NotImplementedException then escapes to the caller of this handler.
                default:
                    GlobalLog.Log(this, GlobalLog.LogLevel.Error, "New progress type not recognized. See attachment", element);
                    throw new NotImplementedException();
            }

        }

        public void RequestStartEventHandler(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            int requestId = Int32.Parse(element.Attribute("RequestID").Value);
            RequestUI request = this.GetRequestUIBySeqID(requestId);
            // An unknown id also clears CurrentRunningRequestUI, so no stale row stays marked as
            // the one running.
            if (request == null)
            {
                GlobalLog.Log(this, GlobalLog.LogLevel.Error, "Cannot find Request by the ReqID in xElement", element);
                this.CurrentRunningRequestUI = null;
                return;
            }

            request.Status = RequestStatus.Running;
            this.CurrentRunningRequestUI = request;

            // The ProgressBar attribute of the child Request element picks the bar mode: Progress
            // uses ticks, Animation is indeterminate, and None hides the bar.
            XElement requestElement = element.Element("Request");

            String requestProgressBar = requestElement.Attribute("ProgressBar").Value;
            switch (requestProgressBar)
            {
                case "Progress":
                    request.IsIndeterminateProgress = false;
                    request.VisibilityProgress = Visibility.Visible;
                    break;
                case "Animation":
                    request.IsIndeterminateProgress = true;
                    request.VisibilityProgress = Visibility.Visible;
                    break;
                // None only collapses the bar; IsIndeterminateProgress keeps whatever value it
                // had.
                case "None":
                    request.VisibilityProgress = Visibility.Collapsed;
                    break;
                // An unknown style is logged, and the row stays Running with its previous bar
                // settings.
                default:
                    GlobalLog.Log(this, GlobalLog.LogLevel.Error, "New progressBar stype not implemented. Attach requestElement", requestElement);
                    break;
            }
        }

        public void RequestCompletedEventHandler(RequestResult requestResult)
        {
            if (requestResult == null)
            {
                throw new ArgumentNullException("requestResult");
            }
            // Cleared before the lookup, so even a result with an unknown id ends the running
            // state.
            this.CurrentRunningRequestUI = null;
            int requestId = requestResult.SequenceId;

            RequestUI request = this.GetRequestUIBySeqID(requestId);
            if (request == null)
            {
                GlobalLog.Log(this, GlobalLog.LogLevel.Error, "Cannot find Request by the ReqID in xElement", requestResult.RequestElement);
                return;
            }

            request.ReturnAttach = requestResult;
            // Stops any animation so that the finished row no longer shows an indeterminate bar.
            if (request.IsIndeterminateProgress == true)
            {
                request.IsIndeterminateProgress = false;
            }

            switch (requestResult.Result)
            {
                case RequestResultState.Completed:
                    request.Status = RequestStatus.Completed;
                    // An empty Reason keeps the last progress text as the row message; for
                    // Completed, Failed, Canceled and Warning a non-empty Reason replaces it.
                    if (!String.IsNullOrEmpty(requestResult.Reason))
                    {
                        request.RequestMessage = requestResult.Reason;
                    }
                    break;

                case RequestResultState.Failed:
                    request.Status = RequestStatus.Failed;
                    if (!String.IsNullOrEmpty(requestResult.Reason))
                    {
                        request.RequestMessage = requestResult.Reason;
                    }
                    break;
                case RequestResultState.Canceled:
                    request.Status = RequestStatus.Canceled;
                    if (!String.IsNullOrEmpty(requestResult.Reason))
                    {
                        request.RequestMessage = requestResult.Reason;
                    }
                    break;
                case RequestResultState.Warning:
                    request.Status = RequestStatus.Warning;
                    if (!String.IsNullOrEmpty(requestResult.Reason))
                    {
                        request.RequestMessage = requestResult.Reason;
                    }
                    break;
                // TimeOut has no status of its own: it is shown as Failed with the localized
                // TimeOut text, and Reason is not used.
                case RequestResultState.TimeOut:
                    request.Status = RequestStatus.Failed;
                    request.RequestMessage = LocalizationString.GetGeneralString("TimeOut");
                    break;
                // An unrecognised result is logged, and the row keeps its current status, usually
                // Running.
                default:
                    GlobalLog.Log(this, GlobalLog.LogLevel.Error, "New notimplemented 'Reason' found in XML. attached xElement", requestResult.RequestElement);
                    break;
            }
        }

        /// <summary>
        /// Marks a row as Canceling with a localized message; the final Canceled status is set only
        /// when RequestCompletedEventHandler gets a Canceled result.
        /// </summary>
        public void RequestCancelEventHandler(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            int requestId = Int32.Parse(element.Attribute("RequestID").Value);
            RequestUI request = this.GetRequestUIBySeqID(requestId);
            if (request == null)
            {
                return;
            }
            request.Status = RequestStatus.Canceling;
            request.RequestMessage = LocalizationString.GetGeneralString("Cancelling");
        }

        /// <summary>
        /// Resets each Request child listed in the broker start element to a fresh Pending row.
        /// </summary>
        public void BrokerStartEventHandler(XContainer element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            IEnumerable<XElement> elements = element.Elements("Request");
            foreach (XElement requestElem in elements)
            {
                string requestIDstr = requestElem.Attribute("RequestID").Value;

                try
                {
                    // An id that is not a valid Int32 skips only that element: "abc" raises
                    // FormatException and "3000000000" raises OverflowException, and both are
                    // caught.
                    int requestId = Int32.Parse(requestIDstr);
                    RequestUI requestUI = this.GetRequestUIBySeqID(requestId);
                    requestUI.Status = RequestStatus.Pending;
                    requestUI.ProgressInfo = string.Empty;
                    requestUI.ProgressStep = 0;
                    // The bar starts at 0 of 100 until a ProgressChange or
                    // ResetProgressBarTotalTicks element gives real values.
                    requestUI.TotalProgressSteps = 100;
                    requestUI.IsIndeterminateProgress = false;
                    requestUI.RequestMessage = string.Empty;
                }
                catch (ArgumentNullException)
                {
                    continue;
                }
                catch (FormatException)
                {
                    continue;
                }
                catch (OverflowException)
                {
                    continue;
                }
            }
        }
    }
}
