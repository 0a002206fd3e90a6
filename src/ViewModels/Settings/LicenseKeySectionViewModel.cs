/*
 * Backs the License Key section. The editable key text starts from the stored licence's raw text,
 * Activate passes it to the licence service and shows the returned text, and Status is announced
 * again on every LicenseChanged.
 */
using System.Windows.Input;
using GlavSoft.UI.WPF.MVVM;
using Prism.Commands;
using Prism.Mvvm;
using Torteza.License;

namespace Torteza.ViewModels.Settings;

public class LicenseKeySectionViewModel : BindableBase, ISideSectionViewModel
{
    private readonly ILicenseService _licenseService;
    private string _licenseText;
    private string _result;

    public LicenseKeySectionViewModel(ILicenseService licenseService)
    {
        _licenseService = licenseService;
        // Null when there is no licence data, which leaves the key box empty.
        _licenseText = licenseService.LicenseInfo.Data?.Raw;
        ActivateCommand = new DelegateCommand(Activate);
        licenseService.LicenseChanged += _ => RaisePropertyChanged(nameof(Status));
    }

    public string Title => "License Key";

    public string LicenseText
    {
        get => _licenseText;
        set => SetProperty(ref _licenseText, value);
    }

    public string Status
    {
        get
        {
            var info = _licenseService.LicenseInfo;
            // A licensed state wins. Otherwise an expired trial reports expiry, and a running
            // trial shows its end in the short date format "d".
            if (info.IsLicensed) return "Licensed";
            return info.IsRestricted
                ? "The trial period has expired."
                : $"Trial version until {info.TrialPeriodEnd:d}.";
        }
    }

    public string Result
    {
        get => _result;
        private set => SetProperty(ref _result, value);
    }

    public ICommand ActivateCommand { get; }

    private void Activate()
    {
        // The service's answer is shown as it is, and the text is passed on untrimmed.
        Result = _licenseService.Activate(LicenseText);
    }
}
