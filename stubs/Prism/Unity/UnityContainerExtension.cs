// Stand-in for Prism's UnityContainerExtension (Prism is not served here): only what Torteza calls.
using Prism.Ioc;
using Unity;

namespace Prism.Unity;

/// <summary>
/// Prism's container interfaces over a Unity container. Registrations take effect at once, and
/// unregistered concrete classes are built by constructor injection.
/// </summary>
public class UnityContainerExtension : IContainerExtension
{
    private readonly IUnityContainer _container = new UnityContainer();

    public IContainerRegistry Register(Type from, Type to, string name)
    {
        _container.RegisterType(from, to, name);
        return this;
    }

    public IContainerRegistry RegisterSingleton(Type from, Type to)
    {
        _container.RegisterSingleton(from, to);
        return this;
    }

    public IContainerRegistry RegisterSingleton(Type from, Type to, string name)
    {
        _container.RegisterSingleton(from, to, name);
        return this;
    }

    public IContainerRegistry RegisterInstance(Type type, object instance)
    {
        _container.RegisterInstance(type, instance);
        return this;
    }

    public object Resolve(Type type)
    {
        return _container.Resolve(type);
    }

    public object Resolve(Type type, string name)
    {
        return _container.Resolve(type, name);
    }
}
