/*
 * Builds Prism delegate commands that navigate a region or close a tab in the ShellTabs region.
 * Each navigate command keeps its region manager, region name, path and optional parameters, and
 * calls RequestNavigate every time it runs. A null region manager throws when the command is
 * built, not when it runs. The shell overloads fix the region to ShellTabs.
 */
using Prism.Commands;
using Prism.Regions;
using System;
using System.Windows;
using System.Windows.Controls;
using NLog;
using GlavSoft.UI.WPF.Data;
using Prism.Ioc;

namespace Torteza.Navigation;

static class NavigationEx
{
    /// <summary>
    /// The region and its views are looked up each time the command runs, so it finds a view added
    /// after the command was built. Every view in the region must be a UserControl or the Cast
    /// throws.
    /// </summary>
    public static DelegateCommand CreateCloseCommand<T>(this T tab, IRegionManager regionManager, ILogger logger = null)
        where T: IShellTabContext
    {
        return new DelegateCommand(() =>
        {
            logger?.Info("Removing tab");
            var region = regionManager.Regions["ShellTabs"];
            // Single throws if no view or several views share this DataContext. A view without a
            // DataContext, such as the start page, is never the one.
            var uc     = region.Views.Cast<UserControl>().Single(uc => Equals(uc.DataContext, tab));
            region.Remove(uc);
            // Disposal comes after removal, so the region no longer holds the view when it is torn
            // down.
            if (uc is IDisposable disposable)
            {
                disposable.Dispose();
            }
        });
    }

    public static DelegateCommand CreateShellNavigateCommand(this IRegionManager regionManager, string path)
        => CreateNavigateCommand(regionManager,"ShellTabs", path);

    public static DelegateCommand CreateShellNavigateCommand(this IRegionManager regionManager, string path,
        NavigationParameters navigationParameters)
    {
        return CreateNavigateCommand(regionManager, "ShellTabs", path, navigationParameters);
    } 

    public static DelegateCommand CreateNavigateCommand(this IRegionManager regionManager, string hostRegion, string path,
        NavigationParameters navigateParameters)
    {
        if (regionManager == null)
        {
            throw new InvalidOperationException("Unable create delegate command as Region Manager is not set");
        }
        return new DelegateCommand(() => regionManager.RequestNavigate(hostRegion, path, navigateParameters));
    }
    
    public static DelegateCommand CreateNavigateCommand(this IRegionManager regionManager, string hostRegion, Uri path,
        NavigationParameters navigateParameters)
    {
        if (regionManager == null) throw new InvalidOperationException("Unable create delegate command as Region Manager is not set");
        return new DelegateCommand(() => regionManager.RequestNavigate(hostRegion, path, navigateParameters));
    }

    public static DelegateCommand CreateNavigateCommand(this IRegionManager regionManager, string hostRegion, string path)
    {
        if (regionManager == null) throw new InvalidOperationException("Unable create delegate command as Region Manager is not set");
        return new DelegateCommand(() => regionManager.RequestNavigate(hostRegion, path));
    }
}
