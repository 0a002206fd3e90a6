using System.Collections.Generic;
using Torteza.Converters;

namespace Torteza.Services.LocalHostControl;

/// <summary>
/// The agent's state as its pipe reports it in JSON.
/// </summary>
public class ServerInfo
{
    public List<DispatcherInfo> DispatcherInfos { get; set; }
}

/// <summary>
/// One commutator link of the agent; ConnectionId is this computer's ID there.
/// </summary>
public class DispatcherInfo
{
    public uint? ConnectionId { get; set; }
    public string DisplayId => ConnectionId?.ToString().Hyphenate();
}

/// <summary>
/// One ID this computer had on a commutator, newest first in the agent's list.
/// </summary>
public class ConnectionHistoryItem
{
    public uint id { get; set; }
    public string DisplayId => id.ToString().Hyphenate();
}
