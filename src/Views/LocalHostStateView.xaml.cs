/*
 * Code-behind for a user control whose only work is loading its XAML in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Torteza.Views
{
    /// <summary>
    /// Interaction logic for LocalHostStateView.xaml
    /// </summary>
    public partial class LocalHostStateView : UserControl
    {
        public LocalHostStateView()
        {
            InitializeComponent();
        }
    }
}
