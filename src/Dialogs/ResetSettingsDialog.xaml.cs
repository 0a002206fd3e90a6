/*
 * Both buttons set DialogResult to true and close the dialog, but only the full-reset button sets
 * FullResetSelected.
 */
using System.Windows;

namespace Torteza.Src.Dialogs;

public partial class ResetSettingsDialog : Window
{
    /// <summary>
    /// Stays null after an OK click, so callers must treat null as a plain reset.
    /// </summary>
    public bool? FullResetSelected { get; set; }

    public ResetSettingsDialog()
    {
        InitializeComponent();
    }

    private void OnOkClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }

    private void OnFullResetClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        FullResetSelected = true;
        Close();
    }
}
