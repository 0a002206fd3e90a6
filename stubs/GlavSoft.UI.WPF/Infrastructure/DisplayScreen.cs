// Stand-in for the vendor's WPF UI kit (not available): display screens, reduced to the primary one that WPF reports.
using System.Windows;

namespace GlavSoft.UI.WPF.Infrastructure;

public class DisplayScreen
{
    private DisplayScreen(bool isPrimary, Rect workingArea)
    {
        IsPrimary = isPrimary;
        WorkingArea = workingArea;
    }

    public static IEnumerable<DisplayScreen> AllScreens => new[] { new DisplayScreen(true, SystemParameters.WorkArea) };

    public bool IsPrimary { get; }

    public Rect WorkingArea { get; }
}
