/*
 * Code-behind for the uninstall banner page; the constructor only builds the page's XAML-defined
 * elements.
 */
using System.Windows;
using System.Windows.Controls;

namespace Installer
{
    /// <summary>
    /// UninstallBanner.xaml 的交互逻辑
    /// </summary>
    public partial class UninstallBanner : Page
    {
        public UninstallBanner()
        {
            InitializeComponent();
        }
    }  
}
