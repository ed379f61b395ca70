/*
 * A WPF window runs one broker request described by an XML element, shows its progress and closes
 * when the broker finishes. The constructor creates a Broker with the window as its callback
 * target, and when the window initializes it sets the title from the global property store and
 * starts the request. The broker then calls back. BrokerProgress updates the text and bar.
 * RequestComplete turns the result into DialogResult, DialogErrorCode and RequestResult before
 * asking the broker for the next request, and BrokerRequestComplete closes the window.
 * SetGlobalProp queries raised by a request are answered here without user input, and the waiting
 * thread is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using BrokerRequests;
using Installer.InstallerUtil;
using System.Xml;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using InstallTools.Utility;
using System.Resources;

namespace Installer
{
    /// <summary>
    /// Interaction logic for AutoProgressDlg.xaml
    /// </summary>
    public partial class AutoProgressDlg : Window, IBrokerUser
    {
        /// <summary>
        /// Outcome exposed through DialogErrorCode; set by the cancel button and by
        /// RequestComplete. NoError is 0 and the rest follow in order.
        /// </summary>
        public enum ErrorCode
        {
            NoError = 0,
            UserCancel,
            BrokerBusy,
            Fail,
            Timeout
        }
        /// <summary>
        /// The request description handed to the broker; fixed for the window's life.
        /// </summary>
        private readonly XElement _clientRequestElement;
        /// <summary>
        /// Created in the constructor with this window as the object receiving broker callbacks.
        /// </summary>
        private readonly Broker _broker;

        /// <summary>
        /// A null request is rejected up front. The broker is created before InitializeComponent,
        /// so it exists when Window_Initialized starts the request.
        /// </summary>
        public AutoProgressDlg(XElement clientRequest)
        {
            if (clientRequest == null)
            {
                throw new ArgumentNullException("clientRequest");
            }

            DialogErrorCode = ErrorCode.NoError;
            _clientRequestElement = clientRequest;
            RequestResult = null;
            IgnoreResult = false;
            _broker = new Broker(this);
            InitializeComponent();
        }

        /// <summary>
        /// When true, RequestComplete leaves DialogResult, DialogErrorCode and RequestResult
        /// untouched but still moves the broker to the next request.
        /// </summary>
        public bool IgnoreResult { get; set; }

        /// <summary>
        /// Set only for a request that ended in a state other than timeout, cancel or failure;
        /// stays null otherwise.
        /// </summary>
        public RequestResult RequestResult { get; private set; }

        public ErrorCode DialogErrorCode { get; private set; }

        /// <summary>
        /// Cancel button handler. It records UserCancel before asking the broker to cancel. A later
        /// RequestComplete can overwrite that code with the state the request actually ended in.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // canceling takes time, update the info text before canceling
            Info.Text = InstResources.ResourceStrings.Canceling;
            // cancel button is disabled until the request is done
            CancelClose.IsEnabled = false;
            DialogErrorCode = ErrorCode.UserCancel;
            CancelRequest();
        }
        /// <summary>
        /// Reads the store from Application.Current.Properties under 'GlobalProp'; when none is
        /// present the title stays as defined in XAML.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {
            GlobalPropertyStore rGlobalProperties = (GlobalPropertyStore)System.Windows.Application.Current.Properties["GlobalProp"];  
            if( rGlobalProperties != null )
            {
                this.Title = rGlobalProperties.GlobalBrandProductTitle;
            }
            InitBroker();
        }

        /// <summary>
        /// Asks the broker whether it knows this dialog's request, without running it.
        /// </summary>
        public bool IsRequestAvailable()
        {
            return _broker.RequestExists(_clientRequestElement);
        }
        /// <summary>
        /// Starts the request and shows the bar: indeterminate for a single-step request,
        /// determinate for a multi-step one, which then takes its ticks from BrokerProgress. A
        /// missing file, malformed broker XML or a null reference is logged, shown in a message
        /// box, and the application ends with exit code 1.
        /// </summary>
        private void InitBroker()
        {
            Info.Text = InstResources.ResourceStrings.Pleasewait;
            try
            {
                // Only the first request returned sets up the bar; if none is returned the bar
                // stays as defined in XAML.
                var requestCandidate = _broker.ExecuteRequest(_clientRequestElement).FirstOrDefault();
                if (requestCandidate != null)
                {
                    ProgressBar1.IsIndeterminate = !requestCandidate.MultiStep;
                    ProgressBar1.Visibility = Visibility.Visible;
                }
            }
            catch (FileNotFoundException ex)
            {
                // file not found, are we pointed to the right location? need to write to file log
                GlobalLog.Log(this,
                              GlobalLog.LogLevel.Emergency,
                              "Missing File, unable to load Broker: " + ex.Message);
                System.Windows.MessageBox.Show(InstResources.ResourceStrings.CouldNotLoadBroker);
                System.Windows.Application.Current.Shutdown(1);
            }
            catch (XmlException ex)
            {
                // malformed xml in broker, what the hell happened to it? need to write to file log
                GlobalLog.Log(this,
                              GlobalLog.LogLevel.Emergency,
                              "Malformed Xml, unable to load Broker: " + ex.Message);
                System.Windows.MessageBox.Show(InstResources.ResourceStrings.BrokerHasMalformedXml);
                System.Windows.Application.Current.Shutdown(1);
            }
            catch (NullReferenceException ex)
            {
                // Broker functions should return 'false' if they can't find a request for the XML tag, they should not be throwing exceptions!
                // need to write to file log
                System.Windows.MessageBox.Show(InstResources.ResourceStrings.BrokerFileMissingRequestsTag);
                GlobalLog.Log(this,
                              GlobalLog.LogLevel.Emergency,
                              "Null Reference exception when using Broker: " + ex.ToString());
                System.Windows.Application.Current.Shutdown(1);
            }
        }
        // ReSharper disable UnusedParameter.Global
        public void BrokerRequestStart(XElement arg)
        {
        }

        /// <summary>
        /// Single-argument form of the callback; forwards with no request list.
        /// </summary>
        public void BrokerProgress(XElement xElement)
        {
            BrokerProgress(xElement, null);
        }

        /// <summary>
        /// Acts on the element name. ProgressInfo sets the text; ResetProgressBarTotalTicks sets
        /// Maximum from TotalTicks and zeroes the bar; ProgressChange sets Value from
        /// CurrentProgressStep. The two bar updates apply only while the bar is determinate.
        /// </summary>
        public void BrokerProgress(XElement xElement, List<Request> requestList)
        {
            // A true result from DispatchRequired ends this invocation. The switch below runs only
            // when it returns false, which is expected on the Dispatcher's thread.
            if (BrokerUser.DispatchRequired<XElement>(Dispatcher, BrokerProgress, xElement))
            {
                return;
            }

            string progressType = xElement.Name.ToString();
            switch (progressType)
            {
                case "ProgressInfo":
                    string updateMessage = xElement.Attribute("ProgressInfo").Value;
                    Info.Text = updateMessage;
                    break;
                case "ResetProgressBarTotalTicks":
                    if (!ProgressBar1.IsIndeterminate)
                    {
                        ProgressBar1.IsIndeterminate = false;
                        // int.Parse throws on a non-numeric TotalTicks. A value of '40' gives a
                        // bar running from 0 to 40.
                        ProgressBar1.Maximum = int.Parse(xElement.Attribute("TotalTicks").Value); 
                        ProgressBar1.Value = 0.0;
                    }
                    break;
                case "ProgressChange":
                    if (!ProgressBar1.IsIndeterminate)
                    {
                        ProgressBar1.Value = int.Parse(xElement.Attribute("CurrentProgressStep").Value);
                    }
                    break;
                // Any other tag is logged with the element attached and then throws, so a new
                // progress tag must get its own case here.
                default:
                    GlobalLog.Log(this,
                        GlobalLog.LogLevel.Emergency,
                        "In BrokerProgress, found new tag in XML. Attach xElement", xElement);

                    throw new NotImplementedException();
            }
        }
 
        public void RequestStart(XElement x)
        {
        }

        /// <summary>
        /// Unless IgnoreResult is set, maps the result state to the dialog outcome, then asks the
        /// broker for the next request. Setting DialogResult closes a window shown with ShowDialog.
        /// Any exception, including one from setting DialogResult on a window not shown modally, is
        /// logged and not rethrown.
        /// </summary>
        public void RequestComplete(RequestResult arg)
        {
            if (BrokerUser.DispatchRequired<RequestResult>(Dispatcher, RequestComplete, arg))
            {
                return;
            }

            try
            {
                if (IgnoreResult == false)
                {
                    switch (arg.Result)
                    {
                        // On timeout the bar becomes determinate at 0 of 100, showing that no
                        // progress was made.
                        case RequestResultState.TimeOut:
                            Info.Text = InstResources.ResourceStrings.Timeout;
                            ProgressBar1.IsIndeterminate = false;
                            this.ProgressBar1.Maximum = 100;
                            ProgressBar1.Value = 0;
                            DialogResult = false;
                            DialogErrorCode = ErrorCode.Timeout;
                            GlobalLog.Log(GlobalLog.LogLevel.Warning,
                                                        "AutoProgressDlg, " +
                                                        "Request Timeout. " +
                                                        "Attached request return XML",
                                                        arg.RequestElement);
                            break;
                        case RequestResultState.Canceled:
                            DialogResult = false;
                            DialogErrorCode = ErrorCode.UserCancel;
                            break;
                        case RequestResultState.Failed:
                            DialogResult = false;
                            DialogErrorCode = ErrorCode.Fail;
                            GlobalLog.Log(GlobalLog.LogLevel.Warning, 
                                                        "AutoProgressDlg, Request Failed. Attached request return XML",
                                                        arg.RequestElement);
                            break;
                        // Every other state counts as success; only here is RequestResult kept and
                        // DialogResult set to true.
                        default:
                            RequestResult = arg;
                            DialogResult = true;
                            DialogErrorCode = ErrorCode.NoError;
                            break;
                    }
                }
                // Runs whether or not the result was ignored, so the broker's sequence continues
                // after every completion that reaches this point.
                _broker.ExecuteNextRequest(arg);
            }
            catch(Exception ex)
            {
                GlobalLog.Log(this,
                              GlobalLog.LogLevel.Error,
                              "Unexpected Exception in AutoProgressDlg: " + ex.Message);
                
            }
        }

        /// <summary>
        /// Called when the broker reports that its requests are done; closes the window.
        /// </summary>
        public void BrokerRequestComplete(XElement x)
        {
            Close();
        }

        public void PromptContinueNextRequestOnFail()
        {
        }

        public void PresetRequestList(XElement xBrokerRequest)
        {
            throw new NotImplementedException();
        }

        public bool RunBroker()
        {
            throw new NotImplementedException();
        }

        public void CancelBroker()
        {
            throw new NotImplementedException();
        }
        // ReSharper restore UnusedParameter.Global

        public void CancelRequest()
        {
            // The outcome of the cancel arrives later through RequestComplete.
            _broker.CancelCurrentRequest();
        }

        /// <summary>
        /// Replaces resource references in the container using the standard resource strings, with
        /// the custom resource manager supplied as an additional source.
        /// </summary>
        public void LocalizeXml(XContainer container)
        {
            XmlTextLocalizer localizer = new XmlTextLocalizer(InstResources.ResourceStrings.ResourceManager,
                                                              new ResourceManager[] { InstResourcesCustom.ResourceStrings.ResourceManager });
            localizer.SubstituteResourceStrings(container);
        }

        /// <summary>
        /// Answers the query on the calling thread, then sets the request's wait handle to release
        /// the thread waiting for xResult. Failures inside the handler's try block become an
        /// exception reply, so the handle is still set. Null arguments throw before anything is
        /// set.
        /// </summary>
        public void QueryAndWait(QueryRequest xQueryRequest, XElement xQueryInformation)
        {
            if (xQueryRequest == null)
            {
                throw new ArgumentNullException("xQueryRequest");
            }
            if (xQueryInformation == null)
            {
                throw new ArgumentNullException("xQueryInformation");
            }

            // this dialog should be the only PageControl that automatically handle Query,
            // all others are intended to be used in the frame work, let the user page handle the query
            AutoProgressQueryAndWait(xQueryRequest, xQueryInformation);
            xQueryRequest.waitHandle.Set(); // let the other thread going
        }

        /// <summary>
        /// Query handling for UI being automatically.
        /// Any Query based on an active request will auto fail on this thread other thread must be raise
        /// </summary>
        /// <param name="xQueryRequest"></param>
        /// <param name="xQueryInformation"></param>
        public void AutoProgressQueryAndWait(QueryRequest xQueryRequest, XElement xQueryInformation)
        {
            // Logs the incoming query before it is handled.
            GlobalLog.Log(this,
                            GlobalLog.LogLevel.Debug,
                            "Global State Dump",
                            xQueryRequest.xQuery);
            try
            {
                // Only a QueryFromRequest carrying a SetGlobalProp query is handled: the
                // properties are updated from the query XML, and the whole global element is
                // returned with Result='true'. Any other combination throws
                // NotImplementedException, which the catch turns into a Result='exception' reply.
                if (xQueryInformation.Name == "QueryFromRequest")
                {
                    XElement query = xQueryRequest.xQuery;
                    if (query.Name == "SetGlobalProp")
                    {
                        // If 'GlobalProp' is missing, globalProps is null and the resulting
                        // exception is answered as an exception reply too.
                        GlobalPropertyStore globalProps = (GlobalPropertyStore)System.Windows.Application.Current.Properties["GlobalProp"];
                        globalProps.SetValueByXml(query);

                        XElement returnElement = new XElement("QueryReturn",
                                                                    new XAttribute("Result", "true"),
                                                                    globalProps.GlobalElement);

                        xQueryRequest.xResult = returnElement;
                    }
                    else
                    {
                        throw new NotImplementedException("The xQuery.Name is not SetGlobalProp");
                    }
                }
                else
                {
                    throw new NotImplementedException("The xQueryInformation.Name is not QueryFromRequest");
                }
                GlobalLog.Log(this,
                              GlobalLog.LogLevel.Debug,
                              "PreInstCheckPage.QueryAndWait() returns. Attached xQueryRequest.xResult",
                              xQueryRequest.xResult);
            }
            catch (Exception ex)
            {
                // The exception is embedded as an Exception child, so the waiting thread receives
                // a reply it can inspect.
                XElement returnElement = new XElement("QueryReturn",
                                                                new XAttribute("Result", "exception"),
                                                                new XElement("Exception", ex)
                                                     );

                xQueryRequest.xResult = returnElement; 

                GlobalLog.Log(this,
                              GlobalLog.LogLevel.Debug,
                              "PreInstCheckPage.QueryAndWait() has exception. Attached xQueryRequest.xResult",
                              xQueryRequest.xResult);
            }
        
        }
    }
}
