/*
 * Value type wrapping a single SignalServerConnectionConfig under the name RtcConfig.
 */
using Torteza.Converters;

namespace Torteza.Data;

public struct PartialLocalHostConfigRtcConfig
{
  public SignalServerConnectionConfig RtcConfig { get; set; }
}
