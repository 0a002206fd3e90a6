/*
 * Encrypts and decrypts password strings with AES and stores the results as Base64. The 32-byte
 * key is built by SetMasterPassword from the UTF-8 bytes of the master password, or of DefaultKey
 * when none is given. Longer input is truncated and shorter input is zero-filled. The IV is a
 * static array that never changes, so Decrypt reads only what was encrypted under the same master
 * password. Null input passes through as null in both directions.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Torteza.Encryption;

public class PasswordEncryptor : IPasswordEncryptor
{
  private const string DefaultKey = "DEFAULT_MASTER_KEY_PLACEHOLDER";
  /// <summary>
  /// Delegates with null, which selects DefaultKey.
  /// </summary>
  public PasswordEncryptor() : this(null)
  {
  }

  private static readonly byte[] InitVector = new byte[16];

  private byte[] _masterKey = new byte[32];

  public PasswordEncryptor(string masterPassword = null)
  {
    var pwd = masterPassword ?? DefaultKey;

    SetMasterPassword(pwd);
  }

  public string Encrypt(string password)
  {
    if (password == null) return null;

    using var aes = Aes.Create();

    using var encryptor = aes.CreateEncryptor(_masterKey, InitVector);
    var data = Encoding.UTF8.GetBytes(password);
    var encryptedData = encryptor.TransformFinalBlock(data, 0, data.Length);
    return Convert.ToBase64String(encryptedData);
  }

  public string Decrypt(string password)
  {
    if (password == null) return null;

    // Input that is not valid Base64 throws FormatException before any decryption takes place.
    var data = Convert.FromBase64String(password);

    using var aes = Aes.Create();

    using var decryptor = aes.CreateDecryptor(_masterKey, InitVector);
    byte[] decryptedData = decryptor.TransformFinalBlock(data, 0, data.Length);
    return Encoding.UTF8.GetString(decryptedData);
  }

  private void SetMasterPassword(string masterPassword)
  {
    var src = Encoding.UTF8.GetBytes(masterPassword);
    // "abc" fills bytes 0 to 2 and the remaining 29 are zero-filled, while a 40-byte password
    // keeps only its first 32 bytes.
    var len = Math.Min(src.Length, 32);
    Array.Copy(src, 0, _masterKey, 0, len);
    Array.Fill<byte>(_masterKey, 0, len, 32 - len);
  }
}
