/*
 * Declares a state type whose only member is a private get-only running flag.
 */
namespace Torteza.Services.LocalHostControl;

class ServerState
{
    private bool IsRunnig { get; }
}
