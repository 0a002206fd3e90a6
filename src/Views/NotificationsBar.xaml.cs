using System.Windows;
using System.Windows.Controls;
using Torteza.ViewModels;

namespace Torteza.Views
{
    /// <summary>
    /// Interaction logic for NotificationsBar.xaml
    /// </summary>
    public partial class NotificationsBar : UserControl
    {
        public NotificationsBar()
        {
            // Must run before any element named in the XAML is used.
            InitializeComponent();
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Updates are checked once, the first time the bar is loaded; a tab switch loads it again.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoaded;
            (DataContext as NotificationsBarViewModel)?.CheckUpdatesCommand.Execute(null);
        }
    }
}
