// Stand-in for Prism's NavigationContext and INavigationAware (Prism is not served here): only what Torteza calls.
namespace Prism.Regions;

public class NavigationContext
{
    public NavigationContext(Uri uri, NavigationParameters parameters)
    {
        Parameters = parameters;
    }

    public NavigationParameters Parameters { get; }
}

/// <summary>
/// Implemented by a view or its DataContext to take part in region navigation.
/// </summary>
public interface INavigationAware
{
    void OnNavigatedTo(NavigationContext navigationContext);

    bool IsNavigationTarget(NavigationContext navigationContext);

    void OnNavigatedFrom(NavigationContext navigationContext);
}
