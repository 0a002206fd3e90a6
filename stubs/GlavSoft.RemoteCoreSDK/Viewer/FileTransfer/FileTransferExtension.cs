// Stand-in for the vendor's remote-viewer SDK (not available): the file-transfer extension, holding its options only.
namespace GlavSoft.RemoteCoreSDK.Viewer.FileTransfer;

public class FileTransferExtension
{
    public FileTransferExtension(FileTransferPacingOptions options)
    {
        Options = options;
    }

    public FileTransferPacingOptions Options { get; }
}
