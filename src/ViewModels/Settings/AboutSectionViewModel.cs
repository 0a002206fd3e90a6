/*
 * Supplies the About section's title, product name and current version, which is read once from
 * the versions provider when the section is built.
 */
using GlavSoft.UI.WPF.MVVM;
using Torteza.Data.State;

namespace Torteza.ViewModels.Settings;

public class AboutSectionViewModel : ISideSectionViewModel
{
    public AboutSectionViewModel(IVersionsInfoProvider versionsInfoProvider)
    {
        Version = versionsInfoProvider.GetVersionsInfo().Current.Version;
    }

    public string Title => "About";
    public string ProductName => "Torteza";
    public string Version { get; }
}
