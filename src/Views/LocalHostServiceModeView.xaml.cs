/*
 * Code-behind for a user control that forwards its OK and Unset button clicks to SetPassword and
 * UnsetPassword on the view model in DataContext. It also mirrors a bool dependency property onto
 * the IsEnabled of the ServiceOption element. The view model is looked up on every click, so
 * DataContext may change after construction.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Torteza.Views
{
    /// <summary>
    /// Interaction logic for LocalHostServiceModeView.xaml
    /// </summary>
    public partial class LocalHostServiceModeView : UserControl
    {
        /// <summary>
        /// Throws InvalidOperationException instead of returning null when DataContext is missing
        /// or of another type, so a click handler fails loudly.
        /// </summary>
        private ViewModels.LocalHostServiceModeViewModel ViewModel
        {
            get
            {
                return DataContext as ViewModels.LocalHostServiceModeViewModel
                    ?? throw new InvalidOperationException("Invalid DataContext");
            }
        }

        public LocalHostServiceModeView()
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        private void Button_Ok_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.SetPassword();
        }

        private void Button_Unset_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.UnsetPassword();
        }

        public bool ServiceOptionIsEnabled
        {
            get => (bool)GetValue(ServiceOptionIsEnabledProperty);
            set => SetValue(ServiceOptionIsEnabledProperty, value);
        }

        public static readonly DependencyProperty ServiceOptionIsEnabledProperty =
            DependencyProperty.Register(
                nameof(ServiceOptionIsEnabled),
                typeof(bool),
                typeof(LocalHostServiceModeView),
                new PropertyMetadata(true, ServiceOptionIsEnabledChangedCallback));

        /// <summary>
        /// WPF does not run this for the default value true, so ServiceOption is only touched once
        /// the property is set to a different value.
        /// </summary>
        private static void ServiceOptionIsEnabledChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (LocalHostServiceModeView)d;
            bool newValue = (bool)e.NewValue;

            view.ServiceOption.IsEnabled = newValue;
        }
    }
}
