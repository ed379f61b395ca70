/*
 * Code-behind for the uninstall button panel page, whose finish button ends the whole application
 * at once through Application.Current.Shutdown.
 */
using System.Windows;
using System.Windows.Controls;

namespace Installer
{
    /// <summary>
    /// UninstallButtonPanel.xaml 的交互逻辑
    /// </summary>
    public partial class UninstallButtonPanel : Page
    {
        public UninstallButtonPanel()
        {
            InitializeComponent();
        }

        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }
    }
}
