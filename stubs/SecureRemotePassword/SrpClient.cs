// Stand-in for the SecureRemotePassword package (not served here): SRP-6a client; only salt generation.
using System.Security.Cryptography;

namespace SecureRemotePassword;

public class SrpClient
{
    public SrpClient(SrpParameters parameters)
    {
        ArgumentNullException.ThrowIfNull(parameters);
    }

    public string GenerateSalt(int saltLength)
    {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(saltLength);
        return Convert.ToHexString(RandomNumberGenerator.GetBytes(saltLength)).ToLowerInvariant();
    }
}
