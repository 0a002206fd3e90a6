// Stand-in for the vendor's WPF UI kit (not available): a text box that looks like plain text until made editable.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GlavSoft.UI.WPF.Controls;

public class EditableTextBlock : TextBox
{
    static EditableTextBlock()
    {
        IsReadOnlyProperty.OverrideMetadata(
            typeof(EditableTextBlock),
            new FrameworkPropertyMetadata(true, (d, _) => ((EditableTextBlock)d).UpdateLook()));
    }

    public EditableTextBlock()
    {
        UpdateLook();
    }

    protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        base.OnLostKeyboardFocus(e);
        SetCurrentValue(IsReadOnlyProperty, true);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (!IsReadOnly && (e.Key == Key.Enter || e.Key == Key.Escape))
        {
            if (e.Key == Key.Enter)
            {
                GetBindingExpression(TextProperty)?.UpdateSource();
            }

            SetCurrentValue(IsReadOnlyProperty, true);
            e.Handled = true;
            return;
        }

        base.OnKeyDown(e);
    }

    private void UpdateLook()
    {
        // Read-only, it takes no clicks, so they reach the row it sits in.
        IsHitTestVisible = !IsReadOnly;
        if (IsReadOnly)
        {
            BorderThickness = new Thickness(0);
            Background = Brushes.Transparent;
        }
        else
        {
            ClearValue(BorderThicknessProperty);
            ClearValue(BackgroundProperty);
        }
    }
}
