/*
 * Code-behind for a recent-sessions list that handles row selection, alias editing and linking to
 * a ConnectionViewModel. The RecentSessionsViewModel is read from DataContext once, in the
 * constructor, so the XAML must already have set it. A click on a session row updates the
 * selection and passes the row's connection id to ConnectionViewModel.SetSwitches. The
 * ConnectionViewModel dependency property copies every new value into the view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GlavSoft.UI.WPF.Controls;
using Torteza.Models;
using Torteza.ViewModels;

namespace Torteza.Views
{
    /// <summary>
    /// Interaction logic for RecentSessions.xaml
    /// </summary>
    public partial class RecentSessions : UserControl
    {
        private RecentSessionsViewModel viewModel;

        public RecentSessions()
        {
            InitializeComponent();
            viewModel = (RecentSessionsViewModel)DataContext;
            viewModel.ConnectionViewModel = ConnectionViewModel;
        }

        private void OnWorkStationMouseClicked(object sender, MouseButtonEventArgs e)
        {
            if (sender is not DockPanel panel)
                return;

            // Clicks inside the alias block while it is being edited are left to the editor, so
            // editing does not change the selection.
            if ((panel.FindName("WorkStationBlock") is EditableTextBlock block) &&
                !block.IsReadOnly &&
                (e.OriginalSource is DependencyObject src) &&
                (src == block || block.IsAncestorOf(src)))
                return;

            if (panel.Tag is not ListBoxItem item)
                return;

            bool shift = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
            bool ctrl = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);

            if (e.LeftButton == MouseButtonState.Pressed)
                item.IsSelected = !item.IsSelected;

            // A plain click makes this row the only selection: with rows 1 and 3 selected, a plain
            // left click on unselected row 2 selects it and clears rows 1 and 3, while Ctrl or
            // Shift keeps them.
            if (item.IsSelected && !shift && !ctrl)
            {
                for (int i = 0; i < RecentSessionsList?.ItemContainerGenerator?.Items.Count; i++)
                {
                    if (RecentSessionsList?.ItemContainerGenerator?.ContainerFromIndex(i) is ListBoxItem otherItem)
                        otherItem.IsSelected = false;
                }
                item.IsSelected = true;
            }

            if (item.DataContext is SessionModel session)
            {
                var newConnectionId = session.Session.RemoteHost.ConnectionId;

                // Rows without a connection id return here, which also skips the Ctrl handling
                // below.
                if (newConnectionId == null)
                    return;

                if (viewModel.ConnectionViewModel == null)
                    viewModel.ConnectionViewModel = ConnectionViewModel;

                ConnectionViewModel.SetSwitches((uint)newConnectionId);
            }

            // Only Ctrl clicks are marked handled; plain and Shift clicks keep routing to other
            // handlers.
            if (ctrl)
                e.Handled = true;
        }

        private void OnEditAliasClicked(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn || btn.Tag is not EditableTextBlock block)
                return;

            // Selects the row, then unlocks, focuses and selects the text so typing replaces the
            // alias at once.
            if (block.Tag is ListBoxItem item)
                item.IsSelected = true;

            block.IsReadOnly = false;
            block.Focus();
            block.SelectAll();
            e.Handled = true;
        }

        private void OnEditAliasDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        #pragma warning disable 1591
        public ConnectionViewModel? ConnectionViewModel
        {
            get => (ConnectionViewModel?)GetValue(ConnectionViewModelProperty);
            set => SetValue(ConnectionViewModelProperty, value);
        }

        public static readonly DependencyProperty ConnectionViewModelProperty =
            DependencyProperty.Register(
                nameof(ConnectionViewModel),
                typeof(ConnectionViewModel),
                typeof(RecentSessions),
                new PropertyMetadata(null, (d, e) =>
                    ((RecentSessions)d).viewModel.ConnectionViewModel = (ConnectionViewModel?)e.NewValue));
        #pragma warning restore 1591
    }
}
