// Stand-in for the SecureRemotePassword package (not served here): an immutable, non-negative
// big integer for SRP-6a arithmetic, wrapping System.Numerics.BigInteger.
using System.Numerics;

namespace SecureRemotePassword;

/// <summary>
/// This stub offers only hex and byte conversion and ModPow, unlike the package's SrpInteger, which
/// also has arithmetic operators and hex output such as ToHex.
/// </summary>
public class SrpInteger
{
    private readonly BigInteger _value;

    // Byte length to keep when converting back to bytes/hex (from the original hex or byte array); 0 = minimal.
    private readonly int _byteLength;

    private SrpInteger(BigInteger value, int byteLength)
    {
        if (value.Sign < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(value), "SrpInteger must be non-negative.");
        }

        _value = value;
        _byteLength = byteLength;
    }

    public static SrpInteger FromHex(string hex)
    {
        ArgumentNullException.ThrowIfNull(hex);
        var digits = string.Concat(hex.Where(c => !char.IsWhiteSpace(c)));
        if (digits.Length == 0)
        {
            throw new FormatException("Empty hex string.");
        }

        var bytes = Convert.FromHexString(digits.Length % 2 == 0 ? digits : "0" + digits);
        return FromByteArray(bytes);
    }

    public static SrpInteger FromByteArray(byte[] bytes)
    {
        ArgumentNullException.ThrowIfNull(bytes);
        var number = new BigInteger(bytes, isUnsigned: true, isBigEndian: true);
        return new SrpInteger(number, bytes.Length);
    }

    public byte[] ToByteArray()
    {
        var minimal = _value.ToByteArray(isUnsigned: true, isBigEndian: true);
        if (minimal.Length >= _byteLength)
        {
            return minimal;
        }

        var padded = new byte[_byteLength];
        Buffer.BlockCopy(minimal, 0, padded, _byteLength - minimal.Length, minimal.Length);
        return padded;
    }

    public SrpInteger ModPow(SrpInteger exponent, SrpInteger modulus)
    {
        ArgumentNullException.ThrowIfNull(exponent);
        ArgumentNullException.ThrowIfNull(modulus);
        return new SrpInteger(BigInteger.ModPow(_value, exponent._value, modulus._value), 0);
    }
}
