using Torteza.Data;

namespace Torteza.Services.LocalHostControl;

public interface ILocalHostConfigurator
{
    /// <summary>
    /// An empty or null password clears it.
    /// </summary>
    void SetPrimaryPassword(string password);
    void SetQueryLocalUser(bool queryLocalUser);
    void SetLogLevel(int logLevel);
    void SetRtcConfig(SignalServerConnectionConfig rtcConfig);
}
