using System.Windows;
using System.Windows.Controls;

namespace Torteza.Views
{
    /// <summary>
    /// Interaction logic for LocalHostInfoView.xaml
    /// </summary>
    public partial class LocalHostInfoView : UserControl
    {
        public LocalHostInfoView()
        {
            // Must run before any element named in the XAML is used.
            InitializeComponent();
        }
    }
}
