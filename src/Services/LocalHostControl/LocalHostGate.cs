namespace Torteza.Services.LocalHostControl;

/// <summary>
/// One gate for the agent run as an application and one for the agent run as a service.
/// </summary>
internal class LocalHostGate : ILocalHostGate
{
    private readonly bool _serviceMode;
    private readonly LocalHostPipeGate _applicationGate = new(false);
    private readonly LocalHostPipeGate _serviceGate = new(true);

    public LocalHostGate(bool serviceMode)
    {
        _serviceMode = serviceMode;
    }

    public LocalHostPipeGate MainGate =>
        GetGate(!_serviceMode).IsConected() && !GetGate(_serviceMode).IsConected() ? GetGate(!_serviceMode) : GetGate(_serviceMode);

    public LocalHostPipeGate GetGate(bool forService) => forService ? _serviceGate : _applicationGate;
}
