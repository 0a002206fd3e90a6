/*
 * Value type holding the two TCP dispatcher connection flags from LocalHostConfig, plus an
 * EnableRtc flag that LocalHostConfig lacks.
 */
using Torteza.Converters;

namespace Torteza.Data;

public struct PartialLocalHostConfigTCPDispatcherReconnect
{
  public bool TcpDispatcherConnectOnStartup { get; set; }
  public bool TcpDispatcherMaintainConnection { get; set; }

  public bool EnableRtc { get; set; }
}
