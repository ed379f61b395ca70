/*
 * Collects the database server, login mode and credentials for an installer page, checks that the
 * needed fields are filled, and tests them against a server through a progress dialog. Callers
 * first fill the server list and the login-mode list, then call one of the two Verify methods.
 * Each of those runs IsValid, builds a connection string from the current field values, writes it
 * into the given request element, and shows a modal AutoProgressDlg over the main window. The
 * dialog's result and error code decide which message box, if any, the user sees. Picking Windows
 * login in the mode list fills the login box with the current Windows account name and locks both
 * credential boxes.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using CommonFuncs;
using Installer.InstallerUtil;

namespace Installer
{
    public partial class DatabaseLoginPrompt : UserControl
    {
        /// <summary>
        /// Gets or sets the database server.
        /// </summary>
        /// <value>
        /// The database server.
        /// </value>
        public string Server
        {
            get
            {
                // Returns the box's Text rather than its selection, so a server name typed into
                // the editable box is returned even when it is not in the list.
                return this.SelectDbServer.Text;
            }

            set
            {
                this.SelectDbServer.SelectedValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the authentication mode.
        /// </summary>
        /// <value>
        /// The authentication mode.
        /// </value>
        public string AuthenticationMode
        {
            get
            {
                string authMode = string.Empty;

                // With nothing selected, the getter yields an empty string, which IsValid treats
                // as a missing login mode.
                if (this.ServerLoginTypeCombo.SelectedValue != null)
                {
                    authMode = this.ServerLoginTypeCombo.SelectedValue.ToString();
                }

                return authMode;
            }

            set
            {
                this.ServerLoginTypeCombo.SelectedValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>
        /// The username.
        /// </value>
        public string Username
        {
            get
            {
                return this.DbLoginID.Text;
            }

            set
            {
                this.DbLoginID.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        public string Password
        {
            get
            {
                return this.DbLoginPassword.Password;
            }

            set
            {
                this.DbLoginPassword.Password = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseLoginPrompt"/> class.
        /// </summary>
        public DatabaseLoginPrompt()
        {
            this.InitializeComponent();
            this.SetDbServerSortOrder();
        }

        #region Public Methods

        /// <summary>
        /// Binds the server list.
        /// </summary>
        /// <param name="databases">The database list</param>
        /// <param name="selectedServer">The selected database.</param>
        public void BindServerList(IEnumerable<string> databases, string selectedServer)
        {
            this.SelectDbServer.IsDropDownOpen = false;

            if (databases != null)
            {
                // Items are appended to what is already there, so a second call keeps the earlier
                // servers. The sort set up in the constructor keeps them in ascending order.
                foreach (string server in databases)
                {
                    this.SelectDbServer.Items.Add(server);
                }
            }

            // Falls back to the first sorted entry when the wanted server is empty or not listed;
            // e.g. with items A and C and selectedServer B, A is selected.
            if (!string.IsNullOrEmpty(selectedServer) && this.SelectDbServer.Items.Contains(selectedServer))
            {
                this.SelectDbServer.SelectedValue = selectedServer;
            }
            else
            {
                this.SelectDbServer.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Enable or disable the server box.
        /// </summary>
        /// <param name="enabled">if set to <c>true</c> [enabled].</param>
        public void EnableServer(bool enabled)
        {
            this.SelectDbServer.IsEnabled = enabled;
            // Disabling also makes the box non-editable, so the server can then only come from the
            // current selection.
            this.SelectDbServer.IsEditable = enabled;
        }

        /// <summary>
        /// Determines whether this instance has servers.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance has servers; otherwise, <c>false</c>.
        /// </returns>
        public bool HasServers()
        {
            return this.SelectDbServer.Items.Count > 0;
        }

        /// <summary>
        /// Binds the authentication modes.
        /// </summary>
        /// <param name="items">The items.</param>
        public void BindAuthenticationModes(IEnumerable<ComboListItem> items)
        {
            // The modes come in through ItemsSource, so SetAuthenticationMode can only match names
            // after this call.
            this.ServerLoginTypeCombo.ItemsSource = items;
        }

        /// <summary>
        /// Sets the authentication mode.
        /// </summary>
        /// <param name="mode">The mode.</param>
        public void SetAuthenticationMode(string mode)
        {
            // An empty mode selects the first entry. Otherwise the first item whose Name equals
            // the mode is selected, and a mode with no match leaves the selection unchanged.
            if (string.IsNullOrEmpty(mode))
            {
                this.ServerLoginTypeCombo.SelectedIndex = 0;
            }
            else
            {
                foreach (ComboListItem item in this.ServerLoginTypeCombo.Items)
                {
                    if (item.Name == mode)
                    {
                        this.ServerLoginTypeCombo.SelectedItem = item;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether this instance is valid.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </returns>
        public bool IsValid()
        {
            // The checks run in order and stop at the first failure, showing one tooltip for three
            // seconds at the offending control.
            if (string.IsNullOrEmpty(this.Server))
            {
                ToolTipFunctions.ShowToolTipsOnDemand(
                    this.SelectDbServer, 
                    LocalizationString.GetGeneralString("PleaseSelectDatabaseServer"),
                    3,
                    "Center");                    
                
                return false;
            }

            if (string.IsNullOrEmpty(this.AuthenticationMode))
            {
                ToolTipFunctions.ShowToolTipsOnDemand(
                      this.ServerLoginTypeCombo,
                      LocalizationString.GetGeneralString("PleaseSelectLogOnMode"),
                      3,
                      "Right");
                return false;
            }

            // Windows login needs no user name or password, so only the other modes check the two
            // credential fields.
            if (this.AuthenticationMode != "WindowsAuthenticationMode")
            {
                if (string.IsNullOrEmpty(this.Username))
                {
                    ToolTipFunctions.ShowToolTipsOnDemand(
                          this.DbLoginID,
                          LocalizationString.GetGeneralString("PleaseEnterDatabaseServerLoginId"),
                          3,
                          "Right");
                    return false;
                }

                if (string.IsNullOrEmpty(this.Password))
                {
                    ToolTipFunctions.ShowToolTipsOnDemand(
                          this.DbLoginPassword,
                          LocalizationString.GetGeneralString("PleaseEnterDatabaseServerLoginPassword"),
                          3,
                          "Right");
                    return false;
                }
            }

            return true;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Use SQL authentication.
        /// </summary>
        private void UseSqlAuthentication()
        {
            // Clears the login box, which Windows mode filled with the account name, and leaves
            // the password box as it is.
            this.DbLoginID.Text = string.Empty;
            this.DbLoginID.IsEnabled = true;
            this.DbLoginPassword.IsEnabled = true;
        }

        /// <summary>
        /// Use Windows authentication.
        /// </summary>
        private void UseWindowsAuthentication()
        {
            // Shows the running process's Windows account name in the disabled login box.
            // GenerateConnectionString does not use this value in Windows mode.
            this.DbLoginID.Text = WindowsIdentity.GetCurrent().Name;
            this.DbLoginPassword.Password = string.Empty;
            this.DbLoginID.IsEnabled = false;
            this.DbLoginPassword.IsEnabled = false;
        }

        /// <summary>
        /// Handles the SelectionChanged event of the ServerLoginTypeCombo control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void ServerLoginTypeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The value compared comes from the items bound by BindAuthenticationModes. Any value
            // other than the Windows one switches to the editable SQL login fields.
            if (string.Equals(this.ServerLoginTypeCombo.SelectedValue.ToString(), "WindowsAuthenticationMode"))
            {
                this.UseWindowsAuthentication();
            }
            else
            {
                this.UseSqlAuthentication();
            }
        }

        /// <summary>
        /// Verifies that the server is configured for SQL authentication
        /// </summary>
        /// <param name="brokerRequest">The broker request.</param>        
        public bool VerifySQLAuthMode(XElement brokerRequest)
        {
            // Incomplete fields end the check here, without contacting the server.
            if (!IsValid())
            {
                return false;
            }

            Tuple<bool, AutoProgressDlg.ErrorCode> retVal = ExecuteDatabaseCommand(brokerRequest);

            bool result = retVal.Item1;
            AutoProgressDlg.ErrorCode errCode = retVal.Item2;

            if (result)
            {
                return true;
            }

            // A Fail result lets the user go on anyway: answering Yes to the change-authentication
            // prompt makes the method report success.
            if (errCode == AutoProgressDlg.ErrorCode.Fail)
            {
                // no sysadmin rights or change SQL authentication mode is needed
                if (MessageBox.Show(
                    LocalizationString.GetGeneralString("ChangeAuth"),
                    LocalizationString.GetGeneralString("SqlAuthentication"),
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
                    return true;
                }
            }
            else if (errCode == AutoProgressDlg.ErrorCode.BrokerBusy)
            {
                MessageBox.Show(LocalizationString.GetGeneralString("BrokerBusyTryagain"));
            }
            else if (errCode == AutoProgressDlg.ErrorCode.Timeout)
            {
                MessageBox.Show(LocalizationString.GetGeneralString("DbServerNoResponse"));
            }
            else
            {
                // wrong operation
            }

            // A No answer, a busy broker, a timeout or any other error code all end here with
            // false.
            return false;
        }


        /// <summary>
        /// Verifies the connection to the database server
        /// </summary>
        public bool VerifyDbConnection(XElement brokerRequest)
        {
            // Runs the same steps as VerifySQLAuthMode, except that a Fail result only shows an
            // error box and never turns into success.
            if (!IsValid())
            {
                return false;
            }

            Tuple<bool, AutoProgressDlg.ErrorCode> retVal = ExecuteDatabaseCommand(brokerRequest);

            bool result = retVal.Item1;
            AutoProgressDlg.ErrorCode errCode = retVal.Item2;

            if (result)
            {
                return true;
            }

            if (errCode == AutoProgressDlg.ErrorCode.Fail)
            {
                MessageBox.Show(
                    LocalizationString.GetGeneralString("DatabaseConnectionTestFailDlgContent"),
                    LocalizationString.GetGeneralString("DatabaseConnectionTestFailDlgTitle"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            else if (errCode == AutoProgressDlg.ErrorCode.BrokerBusy)
            {
                MessageBox.Show(LocalizationString.GetGeneralString("BrokerBusyTryagain"));
            }
            else if (errCode == AutoProgressDlg.ErrorCode.Timeout)
            {
                MessageBox.Show(LocalizationString.GetGeneralString("DbServerNoResponse"));
            }
            else
            {
                // other errors are ignored
            }

            return false;
        }

        private Tuple<bool, AutoProgressDlg.ErrorCode> ExecuteDatabaseCommand(XElement brokerRequest)
        {
            // The request element is changed in place. It must already carry a ConnectionString
            // attribute, because Attribute returns null when the attribute is absent.
            string connStr = this.GenerateConnectionString();
            brokerRequest.Attribute("ConnectionString").Value = connStr;
            var progressBarDlg = new AutoProgressDlg(brokerRequest);
            // The dialog is owned by the main window. That window is dimmed while the modal dialog
            // runs and restored once ShowDialog returns.
            progressBarDlg.Owner = Application.Current.MainWindow;
            progressBarDlg.Info.Text = LocalizationString.GetGeneralString("VerifyDatabase");

            Application.Current.MainWindow.Opacity = 0.7;
            bool result = false;
            // ShowDialog returns a nullable bool, so only an explicit true counts as success;
            // false or null both give false.
            if (progressBarDlg.ShowDialog() == true)
            {
                result = true;
            }

            Application.Current.MainWindow.Opacity = 1.0;

            // The error code is read after the dialog has closed. Callers look at it only when the
            // result is false.
            return Tuple.Create(result, progressBarDlg.DialogErrorCode);
        }

        public string GenerateConnectionString()
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            // For example, server db1 with a SQL login of sa and password x yields the entries
            // server=db1, database=master, uid=sa and pwd=x, followed by an added trailing
            // semicolon.
            builder["server"] = this.Server ?? string.Empty;
            builder["database"] = "master";

            // Windows mode sends integrated security only, and ignores any text left in the user
            // name and password boxes.
            if (this.AuthenticationMode == "WindowsAuthenticationMode")
            {
                builder["Integrated Security"] = "true";
            }
            else
            {
                builder["uid"] = this.Username ?? string.Empty;
                builder["pwd"] = this.Password ?? string.Empty;
            }

            return builder.ConnectionString + ";";
        }

        /// <summary>
        /// Sets the database server sort order.
        /// </summary>
        private void SetDbServerSortOrder()
        {
            // A SortDescription with no property name sorts on the items themselves, so the server
            // strings are kept in ascending order as they are added.
            SortDescription databaseServerSortDescription = new SortDescription
            {
                Direction = System.ComponentModel.ListSortDirection.Ascending
            };

            this.SelectDbServer.Items.SortDescriptions.Add(databaseServerSortDescription); 
        }

        #endregion Private Methods
    }
}
