// Stand-in for the vendor's WPF UI kit (not available): the remote-desktop control plus the session's auth state.
using GlavSoft.RemoteCoreSDK.Viewer.WPF;

namespace GlavSoft.UI.WPF.Controls;

public class RemoteScreen : RemoteDesktopControl
{
    public string Password { get; set; }

    public bool AuthErrorProcessed { get; set; }

    public bool IsTwoStepsTightAuthProcessing { get; set; }
}
