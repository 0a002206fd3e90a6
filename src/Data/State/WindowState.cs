using System.Windows;

namespace Torteza.Data.State;

/// <summary>
/// Size and top-left position of a window, in device-independent pixels.
/// </summary>
public class WindowState
{
    public WindowState(double width, double height, Point position)
    {
        Width = width;
        Height = height;
        Position = position;
    }

    public double Width { get; set; }
    public double Height { get; set; }
    public Point Position { get; set; }
    public double Right => Position.X + Width;
    public double Bottom => Position.Y + Height;
}
