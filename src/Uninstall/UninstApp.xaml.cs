/*
 * Runs the uninstaller's startup before any window opens. It reads setup.xml and InstallInfo.xml
 * from the executable's folder, sets up logging from the LogOption section, builds the
 * GlobalPropertyStore and sets the thread culture from it, then asks the user to confirm the
 * uninstall. The folder path, the config element, the global element and the property store go
 * into Application.Current.Properties under MainPath, ConfigXml, GlobalXml and GlobalProp, where
 * later pages read them. StartupOK tells whether startup got through every step and the user
 * agreed.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using System.Globalization;
using Installer.InstallerUtil;

namespace Installer
{
    /// <summary>
    /// Interaction logic for UninstApp.xaml
    /// </summary>
    public partial class UninstApp : Application
    {
        /// <summary>
        /// True only after both XML files load and the user answers Yes; false after a missing file
        /// or a No.
        /// </summary>
        public bool StartupOK;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            string mainConfigXmlFile = null;
            // Files are found relative to the folder of the running assembly, not the current
            // working directory.
            string path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            Application.Current.Properties["MainPath"] = path;
            string configFileFullName;
            if (mainConfigXmlFile != null)
            {
                configFileFullName = path + "\\" + mainConfigXmlFile;
            }
            else
            {
                configFileFullName = path + "\\" + "setup.xml";
            }

            GlobalLog.Log(GlobalLog.LogLevel.Debug, string.Format("configFileFullName is {0}", configFileFullName));
            XElement xMainConfig = this.ReadConfigxml(configFileFullName);
            // If the main config cannot be loaded, a message names the file, StartupOK is false,
            // and nothing after MainPath is stored.
            if (xMainConfig == null)
            {
                MessageBox.Show(LocalizationString.GetGeneralString("CannotFindConfigXml", configFileFullName));
                this.StartupOK = false;
                return;
            }

            Application.Current.Properties["ConfigXml"] = xMainConfig;
            XElement xGlobalInfo = xMainConfig.Element("LogOption");

            // Logging options are applied before InstallInfo.xml is read, so the log lines that
            // follow use them.
            GlobalLog.SetLogOptionBySetupXml(xGlobalInfo);

            string prodInfoFileFullName = System.IO.Path.Combine(path, "InstallInfo.xml");
            XElement xInstallInfo = this.ReadConfigxml(prodInfoFileFullName);

            if (xInstallInfo == null)
            {
                MessageBox.Show(LocalizationString.GetGeneralString("CannotFindConfigXml", prodInfoFileFullName));
                this.StartupOK = false;
                return;
            }
            GlobalLog.Log(GlobalLog.LogLevel.Debug, string.Format("InstallInfo.xml read no problem"));

            XElement xGlobal = xInstallInfo.Element("InstallGlobal");
            GlobalPropertyStore global = new GlobalPropertyStore(xGlobal, true);

            Application.Current.Properties["GlobalXml"] = global.GlobalElement;
            Application.Current.Properties["GlobalProp"] = global;
            GlobalLog.Log(GlobalLog.LogLevel.Debug, string.Format("Global is set."), global.GlobalElement);

            // The culture is set before any resource string is looked up, so the confirmation box
            // follows the configured language.
            this.SetLanguage(global);

            // A missing first argument is only logged; startup goes on to the confirmation anyway.
            if (e.Args.Count<string>() > 0)
            {
                string action = e.Args[0];
            }
            else
            {
                GlobalLog.Log(this, GlobalLog.LogLevel.Error, string.Format("Uninstall is called, but it is called with less than 1 Arg. The Args are supposed to be Args[0] = IONEEM"));
            }

            string productUninstTitle = UninstResourcesCustom.ResourceUninst.ResourceManager.GetString("UninstallProduct");

            if (String.IsNullOrEmpty(productUninstTitle))
            {
                productUninstTitle = UninstResources.ResourceUninst.ResourceManager.GetString("UninstallProduct");
            }

            MessageBoxResult result = MessageBox.Show(UninstResources.ResourceUninst.ResourceManager.GetString("ConfirmUninstall"),
                UninstResources.ResourceUninst.ResourceManager.GetString("Confirmation"), MessageBoxButton.YesNo);
            // Answering No stops startup with StartupOK false.
            if (result == MessageBoxResult.No)
            {
                this.StartupOK = false;
                return;
            }

            this.StartupOK = true;
        }

        /// <summary>
        /// Leaves the culture unchanged when there is no store or the language is empty; otherwise
        /// sets both cultures, so number formats and resource lookups agree.
        /// </summary>
        private void SetLanguage(GlobalPropertyStore global)
        {
            if (global == null || String.IsNullOrEmpty(global.GlobalApplicationLanguage))
            {
                return;
            }
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo(global.GlobalApplicationLanguage);
            System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(global.GlobalApplicationLanguage);
        }

        /// <summary>
        /// Any load failure, whether a missing file or malformed XML, is logged as a warning and
        /// returns null; both callers treat null as fatal.
        /// </summary>
        private XElement ReadConfigxml(string xmlConfigFileName)
        {
            try
            {
                return XElement.Load(xmlConfigFileName);
            }
            catch (Exception ex)
            {
                GlobalLog.Log(GlobalLog.LogLevel.Warning, string.Format("missing {0} file. This should not happen. App should make sure this xml file exist when App start. Exception is {1}", xmlConfigFileName, ex));
                return null;
            }
        }
    }
}
