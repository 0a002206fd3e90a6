/*
 * Checks a saved window placement against the connected displays and repairs it when it no longer
 * fits. A placement is returned unchanged if it lies wholly inside any screen's working area.
 * Otherwise it is resized to half of the primary working area and moved to a quarter offset within
 * it. If that is not possible, it is replaced by a default taken from the system's primary screen
 * metrics.
 */
using System.Linq;
using GlavSoft.UI.WPF.Infrastructure;
using Torteza.Data.State;

namespace Torteza.Extensions
{
    public static class WindowStateExtensions
    {
        public static WindowState GetCorrectWindowPosition(this WindowState windowState)
        {
            var allScreens = DisplayScreen.AllScreens.ToList();
            foreach (var currentScreen in allScreens)
            {
                if (CheckWindowLocationOnScreen(windowState, currentScreen)) return windowState;

            }
            var primaryScreen = allScreens.FirstOrDefault(m => m.IsPrimary);
            if (primaryScreen is not null)
            {
                // Resizing onto the primary screen happens only when the window's right and bottom
                // edges still fall within the primary working area. For a 1920x1040 area at the
                // origin, the window becomes 960x520 at (480, 260).
                if (primaryScreen.WorkingArea.Right >= windowState.Right && primaryScreen.WorkingArea.Bottom >= windowState.Bottom)
                {
                    var position = new System.Windows.Point(primaryScreen.WorkingArea.Right / 4, primaryScreen.WorkingArea.Bottom / 4);
                    windowState.Height = primaryScreen.WorkingArea.Height / 2;
                    windowState.Width = primaryScreen.WorkingArea.Width / 2;
                    windowState.Position = position;
                    return windowState;
                }
            }
            return GetDefaultWindowPosition();
        }


        private static WindowState GetDefaultWindowPosition()
        {

            // Half of the primary screen's size, offset by a quarter: a 1920x1080 screen gives a
            // 960x540 window at (480, 270).
            double wHeight = System.Windows.SystemParameters.PrimaryScreenHeight / 2;
            double wWidth = System.Windows.SystemParameters.PrimaryScreenWidth / 2;
            double wPosX = System.Windows.SystemParameters.PrimaryScreenWidth / 4;
            double wPosY = System.Windows.SystemParameters.PrimaryScreenHeight / 4;
            return new WindowState(wWidth, wHeight, new System.Windows.Point(wPosX, wPosY));
        }

        private static bool CheckWindowLocationOnScreen(WindowState windowState, DisplayScreen currentDisplayScreen)
        {
            var workingArea = currentDisplayScreen.WorkingArea;
            // Fits only if all four edges lie inside the working area, with touching edges counted
            // as inside.
            if (windowState.Right <= workingArea.Right && windowState.Position.X >= workingArea.Left && windowState.Position.Y >= workingArea.Top)
                if (windowState.Bottom <= workingArea.Bottom) return true;
            return false;
        }
    }
}
