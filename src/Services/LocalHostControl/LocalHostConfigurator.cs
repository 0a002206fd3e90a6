using Newtonsoft.Json;
using Torteza.Data;
using Torteza.Src.Data;

namespace Torteza.Services.LocalHostControl;

/// <summary>
/// Changes the agent's settings through its gate; each change is sent as the JSON of its partial
/// config struct.
/// </summary>
public class LocalHostConfigurator : ILocalHostConfigurator
{
    /// <summary>
    /// A VNC password holds at most 8 characters; a longer one is stored as an SRP verifier.
    /// </summary>
    private const int MaxVncPasswordLength = 8;
    private const string SrpUserName = "torteza";

    private readonly LocalHostPipeGate _gate;

    public LocalHostConfigurator(LocalHostPipeGate gate)
    {
        _gate = gate;
    }

    public void SetPrimaryPassword(string password)
    {
        password ??= string.Empty;
        var longPassword = password.Length > MaxVncPasswordLength;
        Send(new PartialLocalHostConfigPasword
        {
            AcceptRfbConnections = true,
            UseVncAuthentication = password.Length > 0,
            UseLongPassword = longPassword,
            Password = password.Length == 0 ? string.Empty
                : longPassword ? SRPPassword.Encode(password, SrpUserName)
                : VNCPassword.WriteHex(VNCPassword.Encode1(password))
        });
    }

    public void SetQueryLocalUser(bool queryLocalUser) =>
        Send(new PartialLocalHostConfigQueryLocalUser { QueryLocalUser = queryLocalUser });

    public void SetLogLevel(int logLevel) => Send(new PartialLocalHostConfigSetLogLevel { LogLevel = logLevel });

    public void SetRtcConfig(SignalServerConnectionConfig rtcConfig) =>
        Send(new PartialLocalHostConfigRtcConfig { RtcConfig = rtcConfig });

    private void Send<T>(T partialConfig) => _gate.SetServerConfig(JsonConvert.SerializeObject(partialConfig));
}
