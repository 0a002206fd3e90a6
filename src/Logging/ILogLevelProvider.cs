namespace Torteza.Logging;

internal interface ILogLevelProvider
{
    NLog.LogLevel GetAppLevel();
    GlavSoft.RemoteCoreSDK.LogLevel GetSdkLevel();
    int GetAgentLevel();
    uint GetLibDataChannelLevel();
}
