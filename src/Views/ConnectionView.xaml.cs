using System.Windows;
using System.Windows.Controls;
using Torteza.Properties;
using Torteza.ViewModels;
using GlavSoft.UI.WPF.Controls;

namespace Torteza.Views
{
    /// <summary>
    /// Логика взаимодействия для ConnectionView.xaml
    /// </summary>
    public partial class ConnectionView : UserControl
    {
        public ConnectionView()
        {
            InitializeComponent();
            // Debug details always start hidden, whatever the XAML sets.
            DebugInfo.Visibility = Visibility.Collapsed;
        }

        private void OnShowDebugInfoChanged(object sender, RoutedEventArgs e)
        {
            DebugInfo.Visibility = ShowDebugInfoCheckBox.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
