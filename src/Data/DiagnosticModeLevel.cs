namespace Torteza.Data;

/// <summary>
/// How much the app, the viewer and the agent log; Off logs nothing.
/// </summary>
public enum DiagnosticModeLevel
{
  Off,
  Error,
  Warning,
  Detail,
  Debug
}
