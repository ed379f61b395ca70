/*
 * Main uninstall window. It refuses to build itself when the application reports a failed startup.
 * Otherwise it fills three frames: the banner, the button panel and the configuration page, which
 * loads only after the button panel's navigation completes. It also looks up a page's XML settings
 * by name and lets the current page block the window from closing.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml.Linq;

using Installer.InstallerUtil;
using Uninstall.Properties;

namespace Installer
{
    /// <summary>
    /// UninstWindow1.xaml 的交互逻辑
    /// </summary>
    public partial class UninstWindow1 : Window
    {
        public UninstWindow1()
        {
            // The 'as' cast gives null when the current application is not an UninstApp, and the
            // next line would then throw.
            UninstApp theApp = Application.Current as UninstApp; 
            // The constructor returns before InitializeComponent, so no XAML elements exist for a
            // window whose startup failed.
            if (!theApp.StartupOK)
            {
                GlobalLog.Log(GlobalLog.LogLevel.Fatal, string.Format("theApp.StartupOK is false. Something wrong with startup. Exit now"));
                Application.Current.Shutdown(1);
                return;
            }
            InitializeComponent();   

            BannerFrame.Navigate(new UninstallBanner());
            // the page reads the button panel while it initializes, and a frame shows its content only once its navigation completes
            ButtonFrame.Navigated += (sender, e) => NavPageFrame.Navigate(new UninstallConfigPage());
            // The Navigated handler stays attached, so any later navigation of ButtonFrame would
            // load a new configuration page again.
            ButtonFrame.Navigate(new UninstallButtonPanel());
        }

        private void NaviFrame_Navigated(object sender, NavigationEventArgs e)
        {

        }

        /// <summary>
        /// Find XElement in current Application.Properties["ConfigXml"] by Page Name
        /// </summary>
        /// <param name="pageName"></param>
        /// <returns></returns>
        public XElement PageConfig(string pageName)
        {

            // A missing ConfigXml property, or one that is not an XElement, makes the query below
            // throw, and the catch turns that into null.
            XElement configXml = Application.Current.Properties["ConfigXml"] as XElement;
            GlobalLog.Log(GlobalLog.LogLevel.Debug, String.Format("xmlConfig is loaded for page {0}, attach xmlConfig", pageName), configXml);
            try
            {
                // Pages are checked in order, so a Page element without a Name attribute that
                // comes before the match throws, and the lookup returns null. If the match comes
                // first, it is returned.
                var page = (from p in configXml.Elements("Page")
                            where p.Attribute("Name").Value == pageName
                            select p).FirstOrDefault();
                return page;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            GlobalLog.Log(GlobalLog.LogLevel.Debug, string.Format("Uninstall UninstWindow1 is initalized"));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Once loaded, the window no longer stays above other windows.
            Topmost = false;
            GlobalLog.Log(GlobalLog.LogLevel.Debug, string.Format("Uninstall UninstWindow1 is not TopMost false in Window_Loaded"));
        }

        /// <summary>
        /// The window stays open while the page says it cannot cancel (a running uninstall is being canceled).
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing is never blocked when the frame's content is empty or does not implement
            // IPageInFrame.
            IPageInFrame page = NavPageFrame.Content as IPageInFrame;
            if (page != null && !page.CanCancel())
            {
                e.Cancel = true;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Closing the main window, rather than calling Shutdown, raises its Closing event, so
            // a page that cannot cancel yet can still stop the close.
            Application.Current.MainWindow.Close();
        }

    }
}
