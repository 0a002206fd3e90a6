using System.Windows.Controls;

namespace Torteza.Views
{
    /// <summary>
    /// Interaction logic for StubView.xaml
    /// </summary>
    public partial class StubView : UserControl
    {
        public StubView()
        {
            InitializeComponent();
        }
    }
}
