using System.Windows;
using System.Windows.Controls;

namespace Installer
{
    /// <summary>
    /// Interaction logic for banner.xaml
    /// </summary>
    public partial class banner : Page
    {
        public banner()
        {
            // Loads banner.xaml; named XAML elements stay null until this runs.
            InitializeComponent();
        }
    }
}
