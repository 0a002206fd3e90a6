/*
 * Code-behind for a notification dialog user control; the constructor only loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Torteza.Views
{
    /// <summary>
    /// Interaction logic for NotificationDialog.xaml
    /// </summary>
    public partial class NotificationDialog : UserControl
    {
        public NotificationDialog()
        {
            InitializeComponent();
        }
    }
}
