// Stand-in for the vendor's remote-viewer SDK (not available): Tight authentication capabilities.
namespace GlavSoft.RemoteCoreSDK.Viewer.Constants;

public enum TightSecurityTypes
{
    TightNoAuthentication,
    TightVncAuthentication,
    TightMsLogonIIAuthentication,
}
