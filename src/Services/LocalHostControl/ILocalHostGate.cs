namespace Torteza.Services.LocalHostControl;

public interface ILocalHostGate
{
    /// <summary>
    /// The gate of the configured mode.
    /// </summary>
    LocalHostPipeGate MainGate { get; }

    LocalHostPipeGate GetGate(bool forService);
}
