using System.Windows.Controls;

namespace Torteza.Views
{
    /// <summary>
    /// Логика взаимодействия для FooterView.xaml
    /// </summary>
    public partial class FooterView : UserControl
    {
        /// <summary>
        /// Only loads the XAML. The footer has no code-behind logic.
        /// </summary>
        public FooterView()
        {
            InitializeComponent();
        }
    }
}
