// Stand-in for the vendor's remote-viewer SDK (not available): event data asking the app to pick a Tight authentication type.
using GlavSoft.RemoteCoreSDK.Viewer.Constants;

namespace GlavSoft.RemoteCoreSDK.Viewer;

public class RequestTightAuthCapabilityEventArgs : EventArgs
{
    public RequestTightAuthCapabilityEventArgs(IEnumerable<TightSecurityTypes> supportedTightAuthCapabilities)
    {
        SupportedTightAuthCapabilities = new List<TightSecurityTypes>(
            supportedTightAuthCapabilities ?? Enumerable.Empty<TightSecurityTypes>());
    }

    public List<TightSecurityTypes> SupportedTightAuthCapabilities { get; }

    public TightSecurityTypes? SelectedCapability { get; set; }
}
