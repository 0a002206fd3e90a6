// Stand-in for the vendor's WPF UI kit (not available): the kit's localized strings that the app uses.
namespace GlavSoft.UI.WPF.Properties;

public static class Resources
{
    public static string RecentSessions => "Recent sessions";
}
