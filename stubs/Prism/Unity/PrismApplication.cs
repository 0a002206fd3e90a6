// Stand-in for Prism's PrismApplication (Prism is not served here): only what Torteza calls.
using System.Windows;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Prism.Unity;

/// <summary>
/// Application root: OnStartup builds the container, lets the subclass register its types, then
/// creates and shows the shell.
/// </summary>
public abstract class PrismApplication : Application
{
    private IContainerExtension _container;

    protected IContainerProvider Container => _container;

    protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

    protected abstract Window CreateShell();

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        var container = new UnityContainerExtension();
        _container = container;
        ContainerLocator.Container = container;

        // The same manager that regions declared in XAML register with.
        var regionManager = RegionManager.Default;
        container.RegisterInstance(typeof(IRegionManager), regionManager);
        container.RegisterInstance(typeof(IDialogService), new DialogService(container));

        RegisterTypes(container);

        var shell = CreateShell();
        if (shell != null)
        {
            MainWindow = shell;
            shell.Show();
        }
    }
}
