/*
 * Holds the application settings as bindable properties, and each setter goes through SetProperty
 * so that bound views are notified of changes. The constructor builds three preset dispatchers
 * from resources. Dispatchers orders those presets by IsLicensed, putting the production preset
 * first when licensed and the trial preset first otherwise. The Dispatcher property returns that
 * first element while UseDefaultCommutator is true, and returns the custom _dispatcher only when
 * it is false.
 */
using System;
using Prism.Mvvm;
using Torteza.Converters;
using Torteza.Logging;

namespace Torteza.Data;

public class AppConfig : BindableBase
{
  private bool _showDebugInfo;
  private string _localHostPassword;
  private bool _localHostServiceMode = true;
  private bool _useDefaultCommutator = true;
  private bool _isLicensed = false;
  private Dispatcher _demo = new Dispatcher();
  private Dispatcher _trial = new Dispatcher();
  private Dispatcher _prod = new Dispatcher();
  /// <summary>
  /// Custom dispatcher, read by the Dispatcher getter only when UseDefaultCommutator is false.
  /// </summary>
  private Dispatcher _dispatcher = new Dispatcher();
  private bool _queryLocalUser = true;
  private DiagnosticModeLevel _diagnosticModeLevel = DiagnosticModeLevel.Warning;

  public bool LocalHostStartOnAppLoad { get; set; } = false;

  public AppConfig()
  {
    _demo = Dispatcher.DemoDispatcher();
    _prod = Dispatcher.ProdDispatcher();
    _trial = Dispatcher.TrialDispatcher();
  }

  public bool LocalHostServiceMode
  {
    get => _localHostServiceMode;
    set => SetProperty(ref _localHostServiceMode, value);
  }

  public bool UseDefaultCommutator
  {
    get => _useDefaultCommutator;
    set => SetProperty(ref _useDefaultCommutator, value);
  }

  public bool ShowDebugInfo
  {
    get => _showDebugInfo;
    set => SetProperty(ref _showDebugInfo, value);
  }

  public bool IsLicensed
  {
    get => _isLicensed;
    set => SetProperty(ref _isLicensed, value);
  }

  public Dispatcher Dispatcher
  {
    get
    {
      // Dispatchers builds a new array on every read, so this always reflects the current
      // IsLicensed value.
      if (_useDefaultCommutator) return Dispatchers[0]; else
      {
        return _dispatcher;
      }
    }
    set
    {
      var newDispatcher = value;
      newDispatcher.Address = newDispatcher.Address.Replace("rtc://", "ws://").Replace("rtcs://", "wss://");
      SetProperty(ref _dispatcher, newDispatcher);
    }
  }

  public Dispatcher[] Dispatchers
  {
    get
    {
      // A fresh array is returned each time, so edits to the returned array are not kept.
      if (_isLicensed) return [_prod, _trial, _demo];
      else return [_trial, _prod, _demo];
    }
  }

  public string LocalHostPassword
  {
    get => _localHostPassword;
    set => SetProperty(ref _localHostPassword, value);
  }
  public bool QueryLocalUser
  {
    get => _queryLocalUser;
    set => SetProperty(ref _queryLocalUser, value);
  }
  public DiagnosticModeLevel DiagnosticModeLevel
  {
    get => _diagnosticModeLevel;
    set => SetProperty(ref _diagnosticModeLevel, value);
  }
}
