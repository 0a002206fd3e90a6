namespace Torteza.Services.LocalHostControl;

public interface ILocalHostGate
{
    /// <summary>
    /// The gate whose pipe is connected; the gate of the start-up mode while neither is.
    /// </summary>
    LocalHostPipeGate MainGate { get; }

    LocalHostPipeGate GetGate(bool forService);
}
