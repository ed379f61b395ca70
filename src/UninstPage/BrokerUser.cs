using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;
using System.Resources;
using System.Windows.Threading;
using Installer.InstallerUtil;
using InstallTools.Utility;

namespace Installer
{
    /// <summary>
    ///  BorkerUser will manage Broker and RequestUiListControl, provide interface for them to call
    ///  This clas act user of Broker. This job is to process Broker initialization, provide IBrokerUser callback
    ///  and coordinate with RequestUiListControl.
    ///  
    ///  BrokerUser exist when UI page is ready and end when user click Proceed in that page. It should be instance of UI page.
    /// </summary>
    public class BrokerUser : IBrokerUser
    {
        #region field

        private readonly ResourceManager _resourceManager;
        private readonly ResourceManager _resourceManagerCustom;
        private readonly TextBlock _progressInfoText;
        private readonly ListView _requestListView;
        private readonly IBrokerUserPage _interfaceBrokerUserPage;
        private readonly Broker _broker;

        /// <summary>
        /// Filled by SetReadyExecuteRequest in PresetRequestList and handed back to
        /// GoExecuteRequest in RunBroker. It stays null until a list is loaded.
        /// </summary>
        private Object _reqListObj;
        private RequestUIListControl _requestUiListControl;

        #endregion

        #region public interface

        public BrokerUser(IBrokerUserPage interfaceBrokerUserPage, ListView requestListView, TextBlock progressInfoText,
                          ResourceManager resourceManager, ResourceManager resourceManagerCustom)
        {
            _interfaceBrokerUserPage = interfaceBrokerUserPage;
            _requestListView = requestListView;
            _progressInfoText = progressInfoText;
            _resourceManager = resourceManager;
            _resourceManagerCustom = resourceManagerCustom;

            // The broker gets this object as its callback user. It exists from construction,
            // before any request list is loaded.
            _broker = new Broker(this);
        }

        public IBrokerUserPage BrokerUserPage
        {
            get; set;
        }

        public void BrokerRequestStart(XElement x)
        {
            // When called from a worker thread, this call re-runs itself on the UI thread and
            // returns. The line below runs only on the UI thread. _requestUiListControl is set
            // only by PresetRequestList.
            if (DispatchRequired(GetDispatcher(), BrokerRequestStart, x)) return; // marshal to UI thread

            _requestUiListControl.BrokerStartEventHandler(x);

        }

        /// <remarks>Called by Broker engagement's RequestEngine.</remarks>
        /// <param name="x"></param>
        public void BrokerProgress(XElement x)
        {
            // Make sure the delegate is invoked on the right thread.
            if (DispatchRequired(GetDispatcher(), BrokerProgress, x)) return; // marshall to UI thread
        
        
            // This check runs only on the UI thread, because the worker thread forwards x
            // unchecked.
            if (x == null) throw new ArgumentNullException("x");
           
            if (x.Name.ToString() == "ProgressInfo")
            {
                _requestUiListControl.ProgressEventHandler(x);
                return;
            }
            else
            {
                _requestUiListControl.ProgressEventHandler(x);
            }
               
        }

        
        /// <summary>
        /// Visual part of method to display start of request
        /// </summary>
        /// <seealso cref="RequestUIListControl"/>
        /// <seealso cref="ItemContainerGenerator"/>
        /// <seealso cref="BrokerXml"/>
        /// <param name="x">RequestStart XML.</param>
        public void RequestStart(XElement x)
        {
            // if later than the first go around, we must marshal to the UI thread using the Dispatcher
            if (DispatchRequired(GetDispatcher(), RequestStart, x)) return; // marshal to UI thread

            if (x == null) throw new ArgumentNullException("x");
            if (x.Name != "RequestStart") throw new ArgumentException("XElement Name attribute must be RequestStart");

            _requestUiListControl.RequestStartEventHandler(x);
            // Keeps the newly running request row visible in the list.
            _requestListView.ScrollIntoView(_requestUiListControl.CurrentRunningRequestUI);
        }

        /// <summary>
        /// Order matters. The finished row, the progress text and the page mode are updated before
        /// the broker is asked to start the next request.
        /// </summary>
        public void RequestComplete(RequestResult result)
        {
            if (DispatchRequired(GetDispatcher(), RequestComplete, result)) return; // marshal to UI thread

            _requestUiListControl.RequestCompletedEventHandler(result);
            _progressInfoText.Text = String.Empty;


            _interfaceBrokerUserPage.SetPassedMode(result);

            _broker.ExecuteNextRequest(result);
        }


        public void BrokerRequestComplete(XElement x)
        {
            if (DispatchRequired(GetDispatcher(), BrokerRequestComplete, x)) return; // marshal to UI thread

            _interfaceBrokerUserPage.NotifyAllReqExecCompleted();
        }


        /// <summary>
        /// The user is asked only when the "AdminInstall" application property is absent. Otherwise
        /// the answer stays false and the broker is told not to continue after a failure.
        /// </summary>
        public void PromptContinueNextRequestOnFail()
        {
            bool isContinueNextRequestOnFail = false;
            if (Application.Current.Properties["AdminInstall"] == null)
            {
                if (MessageBox.Show(LocalizationString.GetGeneralString("RequestFailContinue"),
                    LocalizationString.GetGeneralString("Error"),
                    MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    isContinueNextRequestOnFail = true;
            }
            _broker.SetUserSetContinueNextRequestOnFail(isContinueNextRequestOnFail);
        }


        /// <summary>
        /// Each load failure shows a message and requests shutdown with exit code 1. Shutdown is
        /// only requested, so execution continues. requestListXml is then still null and the check
        /// below throws.
        /// </summary>
        public void PresetRequestList(XElement xBrokerRequest)
        {
            XElement requestListXml = null;
            
            // load Broker - parse request list
            try
            {
                requestListXml = _broker.SetReadyExecuteRequest(xBrokerRequest, out _reqListObj);
            }

            catch (FileNotFoundException)
            {
                MessageBox.Show(_resourceManager.GetString("CouldNotLoadBroker"));
                Application.Current.Shutdown(1);
            }
            catch (XmlException)
            {
                MessageBox.Show(_resourceManager.GetString("BrokerHasMalformedXml"));
                Application.Current.Shutdown(1);
            }
            catch(NullReferenceException nullRefException)
            {
                MessageBox.Show(_resourceManager.GetString("BrokerFileMissingRequestsTag"));
                GlobalLog.Log(this, GlobalLog.LogLevel.Error, "Null Reference exception when using Broker: " + nullRefException);
                Application.Current.Shutdown(1);
            }

            if (requestListXml == null) throw new InvalidOperationException("Broker.SetReadyExecuteRequest returned null.");

            // Each Request element becomes one row. SeqId has no default, unlike UIName ("Unknown
            // UIName") and TimeOut ("0"), so it must parse as an integer. Select is deferred, so
            // parsing happens when the sequence is enumerated.
            var reqUIs = requestListXml.Elements("Request").Select(req =>
                                 new RequestUI()
                                     {
                                         SeqId = Int32.Parse(BrokerXml.GetAttributeValue(req, "SeqId")),
                                         RequestUIName = BrokerXml.GetAttributeValue(req, "UIName", "Unknown UIName"),
                                         Timeout = Int32.Parse(BrokerXml.GetAttributeValue(req, "TimeOut", "0"))
                                     }
                );

            _requestUiListControl = new RequestUIListControl(reqUIs);
            // The list view shows the control's RequestList, not reqUIs directly.
            _requestListView.ItemsSource = _requestUiListControl.RequestList;

        }

        /// <summary>
        /// This invokes the processing of the request list by calling Broker.GoExecuteRequest()
		/// To be called when user click the Proceed button
        /// </summary>
        /// <returns>True if request is processed, false if error occurs.</returns>   
        public bool RunBroker()
        {
            // In passed mode nothing is executed and the caller gets false.
            if (_interfaceBrokerUserPage.GetPassedMode())
                return false;

            int ret = _broker.GoExecuteRequest(_reqListObj);

            // The broker reports failure as 0; any other value counts as success.
            if (ret == 0)  // false if error
                return false;
            else
                return true;
        }

        /// <summary>
        /// Cancels the processing of the current request from the UI.
        /// </summary>
        public void CancelBroker()
        {
            _broker.Cancel();
        }

        /// <summary>
        /// For use by Browser host
        /// </summary>
        public void CancelRequest()
        {
            _broker.CancelCurrentRequest();
        }

        #endregion

        #region service provided internally

        /// <summary>
        /// Localize xml element from container with ResourceManager and ResourceManager Custom.
        /// </summary>
        /// <param name="container"></param>
        public void LocalizeXml(XContainer container)
        {
            var localizer = new XmlAttributeLocalizer(_resourceManager, _resourceManagerCustom);
            localizer.SubstituteResourceStrings(container);
        }
        

        /// <returns>The dispatcher for the current thread</returns>
        private Dispatcher GetDispatcher()
        {
            return _interfaceBrokerUserPage.GetDispatcher();
        }

        #endregion

        #region no UI related method, should be common version for all components

        /// <summary>
        /// The wait handle is set only after the page's QueryAndWait returns. If that call throws,
        /// the handle is never set.
        /// </summary>
        public void QueryAndWait(QueryRequest xQueryRequest, XElement xQueryInformation)
        {
            if (xQueryRequest == null) throw new ArgumentNullException("xQueryRequest");
            if (xQueryInformation == null) throw new ArgumentNullException("xQueryInformation");

            _interfaceBrokerUserPage.QueryAndWait(xQueryRequest, xQueryInformation);
            // mark request handled
            xQueryRequest.waitHandle.Set();
        }

        /// <summary>
        /// Returns true when the method has already been run on the dispatcher's thread. Invoke
        /// blocks the caller until that run ends, and exceptions from it propagate back through
        /// Invoke. Returns false when the caller is already on that thread and must do the work
        /// itself.
        /// </summary>
        public static bool DispatchRequired(Dispatcher dispatcher, Action method)
        {
            if (dispatcher == null) throw new ArgumentNullException("dispatcher");
            if (method == null) throw new ArgumentNullException("method");

            if (!dispatcher.CheckAccess())
            {
                // Not in right dispatcher
                dispatcher.Invoke(method); // marshal to UI thread
                return true;
            }
            return false; // already in UI thread
        }


        public static bool DispatchRequired<T>(Dispatcher dispatcher, Action<T> method, T argument)
        {
            // The argument is checked here because the wrapping lambda is never null. A null
            // method would otherwise fail only when invoked.
            if (method == null) throw new ArgumentNullException("method");
            return DispatchRequired(dispatcher, () => method(argument));
        }

        public static bool DispatchRequired<T1, T2>(Dispatcher dispatcher, Action<T1, T2> method, T1 argument1, T2 argument2)
        {
            if (method == null) throw new ArgumentNullException("method");
            return DispatchRequired(dispatcher, () => method(argument1, argument2));
        }

        #endregion

    }

}
