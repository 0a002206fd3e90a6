// Stand-in for Prism's ContainerProviderExtensions (Prism is not served here): only what Torteza calls.
namespace Prism.Ioc;

public static class ContainerProviderExtensions
{
    public static T Resolve<T>(this IContainerProvider provider)
    {
        return (T)provider.Resolve(typeof(T));
    }
}
