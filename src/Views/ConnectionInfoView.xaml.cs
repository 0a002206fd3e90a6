using Torteza.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Torteza.Views
{
    /// <summary>
    /// Логика взаимодействия для ConnectionInfoView.xaml
    /// </summary>
    public partial class ConnectionInfoView : UserControl
    {
        /// <summary>
        /// Only loads the XAML. This view has no code-behind logic.
        /// </summary>
        public ConnectionInfoView()
        {
            InitializeComponent();
        }
    }
}
