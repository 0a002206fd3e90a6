// Stand-in for Prism's container interfaces (Prism is not served here): only what Torteza calls.
namespace Prism.Ioc;

public interface IContainerRegistry
{
    IContainerRegistry Register(Type from, Type to, string name);

    IContainerRegistry RegisterSingleton(Type from, Type to);

    IContainerRegistry RegisterSingleton(Type from, Type to, string name);

    IContainerRegistry RegisterInstance(Type type, object instance);
}

public interface IContainerProvider
{
    object Resolve(Type type);

    object Resolve(Type type, string name);
}

public interface IContainerExtension : IContainerRegistry, IContainerProvider
{
}
