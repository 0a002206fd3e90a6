using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Torteza.ViewModels;

namespace Torteza.Views
{
    /// <summary>
    /// Interaction logic for LicenseNotificationDialog.xaml
    /// </summary>
    public partial class LicenseNotificationDialog
    {
        public LicenseNotificationDialog()
        {
            InitializeComponent();

            // AutoWireViewModel sets DataContext during InitializeComponent, so the cast must
            // follow it. The view model closes the window through RequestClose.
            var vm = (LicenseNotificationDialogViewModel)DataContext;
            vm.RequestClose += Close;
        }

        private void OnCloseNotification(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
