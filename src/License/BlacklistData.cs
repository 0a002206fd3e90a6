/*
 * Loads an embedded resource of hashed ids into a set once, at construction, then checks an
 * integer id by MD5-hashing its bytes into lowercase hex and testing for absence from that set.
 */
using System.Reflection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using NLog;

namespace Torteza.License;

public class BlacklistData
{
    private const string BlacklistFilePath = "Torteza.Build.rev-stations.dat";

    private readonly HashSet<string> _blacklistIds = new();

    public BlacklistData()
    {
        InitBlacklist();
    }

    /// <summary>
    /// An id is valid when its digest is not listed, so if the resource failed to load, every id
    /// passes.
    /// </summary>
    public bool IsValidId(int id)
    {
        using var md5 = MD5.Create();
        var hash = md5.ComputeHash(BitConverter.GetBytes(id));
        var hashString = ByteArrayToString(hash);
        return !_blacklistIds.Contains(hashString);
    }

    private void InitBlacklist()
    {
        try
        {
            var asm = Assembly.GetExecutingAssembly();
            using var stream = asm.GetManifestResourceStream(BlacklistFilePath);
            // A missing resource leaves the set empty instead of throwing.
            if (stream == null) return;
            using var file = new StreamReader(stream);
            string? line;
            while ((line = file.ReadLine()) != null)
            {
                // Lines are stored verbatim, so they must match the lowercase hex form exactly.
                _blacklistIds.Add(line);
            }
        }
        catch (Exception e)
        {
            // Lines added before the failure stay in the set.
            Logger.Error(e, "Error parsing blacklist file: " + e.Message);
        }
    }

    private static string ByteArrayToString(byte[] input)
    {
        var sb = new StringBuilder(input.Length);
        foreach (var b in input)
        {
            // Each byte gives two lowercase hex digits, so a 16-byte MD5 digest becomes 32
            // characters.
            sb.Append(b.ToString("x2"));
        }

        return sb.ToString();
    }

    private static readonly ILogger Logger = LogManager.GetLogger(nameof(BlacklistData));
}
