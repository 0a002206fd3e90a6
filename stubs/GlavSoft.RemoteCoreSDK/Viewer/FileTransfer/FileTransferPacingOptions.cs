// Stand-in for the vendor's remote-viewer SDK (not available): block sizes for file transfer.
namespace GlavSoft.RemoteCoreSDK.Viewer.FileTransfer;

public class FileTransferPacingOptions
{
    public int MinimumBlockSize { get; set; }

    public int InitialBlockSize { get; set; }
}
