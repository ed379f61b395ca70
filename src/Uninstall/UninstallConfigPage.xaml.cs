/*
 * Uninstall page that runs the page's preset request list through a BrokerUser and then reports
 * whether it passed. Page_Initialized reads this page's config from the main window, merges it
 * with the shared GlobalXml element into a request list, starts the broker and enters checking
 * mode; TryAgain_Click repeats the same steps. Through the IBrokerUserPage callbacks,
 * SetPassedMode folds each RequestResult into passedMode, and NotifyAllReqExecCompleted ends
 * checking and shows either the pass or the fail panel. While isChecking is true, the Finish
 * button is disabled, Next is blocked and Cancel asks the broker to stop.
 */
namespace Installer
{
    using System;
    using System.Windows.Threading;
    using System.Xml.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Linq;

    using System.Diagnostics;
    using System.ComponentModel;

    using Installer.InstallerUtil;
    using Microsoft.Win32;

    /// <summary>
    /// Interaction logic for UninstallConfigPage.xaml
    /// </summary>
    public partial class UninstallConfigPage : Page, IBrokerUserPage, IPageInFrame
    {
        private XElement xmlPageConfig;
        private BrokerUser brokerUser;
        /// <summary>
        /// NotSet means no result has been recorded since the last run started.
        /// </summary>
        private enum PassedMode { NotSet, Success, Fail, Warning };

        private PassedMode passedMode;
        /// <summary>
        /// Key used to fetch this page's section from the main window's page configuration.
        /// </summary>
        private string pageName ="UninstallPage";
        
        private bool m_isChecking;

        /// <summary>
        /// Changing this also updates the UI: entering checking hides both result panels, and the
        /// Finish button is enabled exactly when not checking; setting the current value again does
        /// nothing.
        /// </summary>
        private bool isChecking
        {
            get
            {
                return m_isChecking;
            }
            set
            {
                if (m_isChecking == value)
                {
                    return;
                }

                m_isChecking = value;
                if (m_isChecking == true)
                {
                    this.CheckPassStack.Visibility = Visibility.Hidden;
                    this.CheckFailStack.Visibility = Visibility.Hidden;
                }

                // Requires the main window to be an UninstWindow1 whose ButtonFrame holds an
                // UninstallButtonPanel, otherwise the cast throws.
                UninstWindow1 mainWindow = (UninstWindow1)Application.Current.MainWindow;
                var buttonFrame = (UninstallButtonPanel)mainWindow.ButtonFrame.Content;
                if (m_isChecking == true)
                {
                    buttonFrame.FinishButton.IsEnabled = false;
                }
                else
                {
                    buttonFrame.FinishButton.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// This function is the Initialize Component for xaml
        /// </summary>
        public UninstallConfigPage()
        {
            GlobalLog.Log(GlobalLog.LogLevel.Debug, string.Format("UninstallConfigPage constructor"));
            // Errors from InitializeComponent are logged and swallowed, so construction goes on
            // with whatever controls were created.
            try
            {
                this.InitializeComponent();
            }
            catch (Exception ex)
            {
                GlobalLog.Log(GlobalLog.LogLevel.Error, string.Format("UninstallConfigpage InitializeComponent() has exception:{0}", ex));
            }
            // The broker user is normally created here; the same null checks in Page_Initialized
            // and TryAgain_Click create it only if it is still missing.
            if (this.brokerUser == null)
            {
                this.brokerUser = new BrokerUser(this, this.RequestListView, this.ProgressInfoText,
                    UninstResources.ResourceUninst.ResourceManager,
                    UninstResourcesCustom.ResourceUninst.ResourceManager);
            }

            GlobalLog.Log(GlobalLog.LogLevel.Debug, string.Format("UninstallConfigPage constructor completed"));

            // The request list is for display only: any selection is cleared.
            this.RequestListView.SelectionChanged +=
                (object obj, SelectionChangedEventArgs e) =>
                {
                    // Deferred through BeginInvoke at Render priority, so the selection is cleared
                    // after the current SelectionChanged finishes and not inside it.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,
                        new Action(() =>
                        {
                            this.RequestListView.UnselectAll();
                            return;
                        }));
                    return;
                };
        }


        /// <summary>
        /// this is the Page Initialized event Handle to the UI update, once the page is initalized
        /// </summary>
        /// <param name="sender">Page object</param>
        /// <param name="e">no arg</param>
        private void Page_Initialized(object sender, EventArgs e)
        {
            GlobalLog.Log(GlobalLog.LogLevel.Debug, string.Format("Uninstall UninstallConfigPage initalizing"));
            UninstWindow1 mainWindow = (UninstWindow1)Application.Current.MainWindow;

            this.xmlPageConfig = mainWindow.PageConfig(this.pageName);
            GlobalLog.Log(GlobalLog.LogLevel.Debug, string.Format("xmlPageconfig is got from mainFramework.PageConfig({0})", this.pageName));

            // Resets the result so that nothing carries over from an earlier run.
            this.passedMode = PassedMode.NotSet;
            if (this.brokerUser == null)
            {
                this.brokerUser = new BrokerUser(this, this.RequestListView, this.ProgressInfoText,
                    UninstResources.ResourceUninst.ResourceManager,
                    UninstResourcesCustom.ResourceUninst.ResourceManager);
            }
            GlobalLog.Log(GlobalLog.LogLevel.Debug, string.Format("brokerUser is set"));
            // Call BrokerRequestFactory to read the preset request list for this page
            XElement requestListConfigXml = this.GetPresetRequestListParm();
            GlobalLog.Log(this, GlobalLog.LogLevel.Debug, "Attach xBrokerElemenet", requestListConfigXml);

            this.brokerUser.PresetRequestList(requestListConfigXml);

            // Only a broker that actually starts puts the page into checking mode; otherwise the
            // page stays idle and Finish stays as it was.
            if (this.brokerUser.RunBroker() == true)
            {
                this.isChecking = true;
                this.CheckPassStack.Visibility = Visibility.Hidden;
                // The list is made taller while the result panels are hidden;
                // NotifyAllReqExecCompleted shrinks it to 295 to make room for them.
                this.RequestListView.Height = 380.0;
                
            }
            GlobalLog.Log(GlobalLog.LogLevel.Debug, string.Format("Uninstall UninstallConfigPage is initalized"));
        }

        /// <summary>
        /// Reads the preset request list from the global settings and the page configuration
        /// </summary>
        /// <returns>the preset request list configuration</returns>
        private XElement GetPresetRequestListParm()
        {

            // Requires Application_Startup to have stored GlobalXml. The attributes are written
            // onto that shared element, so every later reader sees them, and repeated calls only
            // overwrite the same values.
            XElement xGlobal = Application.Current.Properties["GlobalXml"] as XElement;

            xGlobal.SetAttributeValue("globalAction","Uninstall"); //notice that global section will be inserted into all request table.
            xGlobal.SetAttributeValue("globalSetupPath", Application.Current.Properties["MainPath"]);
            return BrokerRequestFactory.ReadPresetRequestList(xGlobal, this.xmlPageConfig);
        }

        /// <summary>
        /// Once the user click the TryAgain link
        /// this is handled similar to initalize: the request list is read again and passed to PresetRequestList().
        /// </summary>
        /// <param name="sender">return value</param>
        /// <param name="e">no arg</param>
        private void TryAgain_Click(object sender, RoutedEventArgs e)
        {
            // Repeats the Page_Initialized sequence but reuses the page config already loaded.
            if (this.brokerUser == null)
            {
                this.brokerUser = new BrokerUser(this, this.RequestListView, this.ProgressInfoText,
                    UninstResources.ResourceUninst.ResourceManager,
                    UninstResourcesCustom.ResourceUninst.ResourceManager);
            }
            this.passedMode = PassedMode.NotSet;
            XElement requestListConfigXml = this.GetPresetRequestListParm();
            this.brokerUser.PresetRequestList(requestListConfigXml);
            if (this.brokerUser.RunBroker() == true)
            {
                this.isChecking = true;
                this.CheckPassStack.Visibility = Visibility.Hidden;
                this.RequestListView.Height = 380.0;
            }
        }

        /// <summary>
        /// Combines results into one mode: Fail cannot be replaced, Warning replaces anything but
        /// Fail, and Completed only fills NotSet. Completed, Warning, Completed gives Warning;
        /// Completed, Failed, Warning gives Fail. Null and other result states change nothing.
        /// </summary>
        public void SetPassedMode(RequestResult requestResult)
        {
            if (requestResult == null)
            {
                return;
            }

            switch (requestResult.Result)
            {
                case RequestResultState.Completed:
                    if (this.passedMode == PassedMode.NotSet)
                    {
                        this.passedMode = PassedMode.Success;
                    }
                    break;

                case RequestResultState.Failed:
                case RequestResultState.TimeOut:
                case RequestResultState.Canceled:
                    GlobalLog.Log(this, GlobalLog.LogLevel.Warning, "In Config Page request fail. Attached xArg.", requestResult.RequestElement);
                    this.passedMode = PassedMode.Fail;
                    break;

                case RequestResultState.Warning:
                    if (this.passedMode == PassedMode.Fail)
                    {
                        break;
                    }

                    this.passedMode = PassedMode.Warning;
                    break;
            }
        }

        /// <summary>
        /// Success and Warning count as passed; NotSet, meaning no result was recorded, counts as
        /// failed.
        /// </summary>
        public bool GetPassedMode()
        {
            if (this.passedMode == PassedMode.Success || this.passedMode == PassedMode.Warning)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Leaves checking mode, which enables Finish again, shrinks the list and shows exactly one
        /// of the pass or fail panels.
        /// </summary>
        public void NotifyAllReqExecCompleted()
        {
            this.isChecking = false;
            this.CheckPassStack.Visibility = Visibility.Visible;
            this.RequestListView.Height = 295.0;

            if (this.GetPassedMode() == true)
            {
                this.CheckPassStack.Visibility = Visibility.Visible;
                this.CheckFailStack.Visibility = Visibility.Hidden;
            }
            else
            {
                this.CheckFailStack.Visibility = Visibility.Visible;
                this.CheckPassStack.Visibility = Visibility.Hidden;
            }
        }

        public void NotifyBrokerRequestStarted()
        {
        }

        public Dispatcher GetDispatcher()
        {
            return this.Dispatcher;
        }

        public void QueryAndWait(QueryRequest xQueryRequest, XElement xQueryInformation)
        {
            return;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #region IPageInFrame Members
        /// <summary>
        /// Going back is never allowed from this page.
        /// </summary>
        public bool CanExecuteBackPage()
        {
            return false;
        }

        public bool CanExecuteNextPage()
        {
            if (this.isChecking)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        
        /// <summary>
        /// While checking, this asks the broker to cancel and returns false so the caller does not
        /// go on; once the run has ended, cancelling is allowed.
        /// </summary>
        public bool CanCancel()
        {
            if (this.isChecking == true)
            {
                this.brokerUser.CancelBroker();
                return false;
            }
            return true;
        }

        #endregion

        /// <summary>
        /// FindResource throws when the key is not found; that is caught here, so a missing
        /// resource gives null.
        /// </summary>
        public object GetResource(object resourceObject)
        {
            object obj = null;
            try
            {
                obj = FindResource(resourceObject);
            }
            catch
            {
            }
            return obj;
        }
    }
}
