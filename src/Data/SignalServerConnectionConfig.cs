namespace Torteza.Data;

/// <summary>
/// What the agent needs to reach the commutator for RTC connections.
/// </summary>
public struct SignalServerConnectionConfig
{
  public string Url { get; set; }
  public string License { get; set; }
}
