/*
 * Backs the local host service mode settings. A service-mode flag is persisted through the app
 * config repository, and a primary password is pushed to the host's configurator. A command
 * navigates the shell to the access settings section. The flag and config are read once in the
 * constructor; after that, the host's ServerConfigChanged event keeps Config current and refills
 * PrimaryPassword from the stored hex-encoded password.
 */
using System;
using System.Windows;
using Microsoft.Xaml.Behaviors.Core;
using NLog;
using Prism.Mvvm;
using Prism.Regions;
using Torteza.Data;
using Torteza.Persistence;
using Torteza.Services;
using Torteza.Src.Data;

namespace Torteza.ViewModels;

public class LocalHostServiceModeViewModel : BindableBase
{
    private static readonly ILogger Logger = LogManager.GetLogger(nameof(LocalHostServiceModeViewModel));

    private readonly ISingleEntryRepository<AppConfig> _appConfig;
    /// <summary>
    /// A single AppConfig object read at construction. ServiceFlag changes it and writes the whole
    /// object back, so its other fields keep the values from that one read.
    /// </summary>
    private readonly AppConfig _appConfigData;
    private LocalHostConfig? _serverConfig;
    private ILocalHost _localHost;
    private bool _serviceFlag;
    private string? _primaryPassword;

    public LocalHostServiceModeViewModel(ISingleEntryRepository<AppConfig> appConfig, ILocalHost localHost,
        IRegionManager regionManager)
    {
        GoToAccessSettingsCommand = new ActionCommand(GoToAccessSettings);
        _appConfig = appConfig;
        _appConfigData = appConfig.GetData();
        _serviceFlag = _appConfigData.LocalHostServiceMode;
        _localHost = localHost;
        _serverConfig = _localHost.Config;
        _regionManager = regionManager;
        _localHost.ServerConfigChanged += OnServerConfigChanged;
    }

    public System.Windows.Input.ICommand GoToAccessSettingsCommand { get; }

    public bool ServiceFlag
    {
        get => _serviceFlag;
        set
        {
            SetProperty(ref _serviceFlag, value);
            _appConfigData.LocalHostServiceMode = _serviceFlag;
            // Writes through on every set, including when SetProperty found the value unchanged.
            _appConfig.UpdateData(_appConfigData);
        }
    }

    public string? PrimaryPassword
    {
        get => _primaryPassword;
        set => SetProperty<string?>(ref _primaryPassword, value);
    }

    public void SetPassword()
    {
        _localHost.Configurator.SetPrimaryPassword(PrimaryPassword);
    }

    /// <summary>
    /// Clears the password by pushing an empty string, not null, to the configurator.
    /// </summary>
    public void UnsetPassword()
    {
        PrimaryPassword = "";
        SetPassword();
    }

    private LocalHostConfig? Config
    {
        get => _serverConfig;
        set => SetProperty(ref _serverConfig, value);
    }

    private void OnServerConfigChanged(LocalHostConfig config)
    {
        Config = config;

        UpdatePassword(config.Password);
    }

    private void UpdatePassword(string? password)
    {
        // A null or empty stored password leaves PrimaryPassword as it was rather than clearing
        // it.
        if (string.IsNullOrEmpty(password)) return;

        // The hex text is read as 8 bytes and decoded. A null decode result also leaves the
        // current PrimaryPassword in place.
        var bytes = VNCPassword.ReadHex(password, 8);
        var pwd = VNCPassword.Decode1(bytes);

        if (pwd != null)
        {
            PrimaryPassword = pwd;
        }
    }

    private IRegionManager _regionManager;

    private void GoToAccessSettings()
    {
        Logger.Debug($"Go to access settings command...");
        var url = new Uri("Settings", UriKind.Relative);
        var parameters = new NavigationParameters()
        {
            { "SectionName", "Access Settings" }
        };
        // Opens the Settings view in the ShellTabs region with SectionName set to "Access
        // Settings".
        _regionManager.RequestNavigate("ShellTabs", url, parameters);
    }
}
