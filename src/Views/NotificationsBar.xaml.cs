using System.Windows;
using System.Windows.Controls;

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
        }
    }
}
