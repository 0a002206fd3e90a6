// Stand-in for Prism's ContainerLocator (Prism is not served here): only what Torteza calls.
namespace Prism.Ioc;

/// <summary>
/// The application's container, set by PrismApplication; null until then.
/// </summary>
public static class ContainerLocator
{
    public static IContainerProvider Container { get; set; }
}
