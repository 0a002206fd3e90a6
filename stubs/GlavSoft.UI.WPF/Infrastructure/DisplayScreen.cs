// Stand-in for the vendor's WPF UI kit (not available): display screens, each monitor's working area from Windows Forms.
using System.Windows;
using Screen = System.Windows.Forms.Screen;

namespace GlavSoft.UI.WPF.Infrastructure;

public class DisplayScreen
{
    private DisplayScreen(bool isPrimary, Rect workingArea)
    {
        IsPrimary = isPrimary;
        WorkingArea = workingArea;
    }

    /// <summary>
    /// Windows Forms counts pixels; the areas are scaled to WPF units as the primary screen is.
    /// </summary>
    public static IEnumerable<DisplayScreen> AllScreens
    {
        get
        {
            var scale = SystemParameters.PrimaryScreenWidth / Screen.PrimaryScreen.Bounds.Width;
            return Screen.AllScreens.Select(s => new DisplayScreen(s.Primary, new Rect(s.WorkingArea.X * scale,
                s.WorkingArea.Y * scale, s.WorkingArea.Width * scale, s.WorkingArea.Height * scale)));
        }
    }

    public bool IsPrimary { get; }

    public Rect WorkingArea { get; }
}
