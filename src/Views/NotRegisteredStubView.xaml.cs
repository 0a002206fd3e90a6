using System.Windows.Controls;

namespace Torteza.Views
{
    /// <summary>
    /// Interaction logic for NotRegisteredStubView.xaml
    /// </summary>
    public partial class NotRegisteredStubView : UserControl 
    {
        public NotRegisteredStubView()
        {
            // Must run before any element named in the XAML is used.
            InitializeComponent();
        }
    }
}
