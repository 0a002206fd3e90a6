/*
 * Settings record for one remote host, with auto-scale on by default and both file transfer paths
 * starting at "/".
 */
namespace Torteza.Data;

public record RemoteHostSettings
{
    /// <summary>
    /// Nullable, so an unset value (null) stays separate from an explicit false.
    /// </summary>
    public System.Nullable<bool> IgnoreInput { get; set; }

    public System.Nullable<bool> LowQuality { get; set; }

    public bool IsAutoScale { get; set; } = true;

    public int CurrentDisplay { get; set; }

    public string FileTransferRemotePath { get; set; } = "/";

    public string FileTransferLocalPath { get; set; } = "/";
}
