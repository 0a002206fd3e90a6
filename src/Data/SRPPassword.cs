/*
 * Turns a plain password into a "username:salt:verifier" string using the 4096-bit SRP parameters
 * with SHA-256 from the SecureRemotePassword library. Encode draws a random 16-byte salt and has
 * Verifier compute generator raised to H(salt, H(username:password)) modulo the prime. It then
 * writes the salt and the verifier as comma-separated hex through VNCPassword.WriteHex.
 */
using SecureRemotePassword;
using System.Security.Cryptography;
using Torteza;

namespace Torteza.Src.Data
{
  public class SRPPassword
  {
    private static readonly int SaltLen = 16;
    public static string Encode(string plain, string username)
    {
      if (plain == "")
      {
        return "";
      }
      var param = SrpParameters.Create4096<SHA256>();
      var client = new SrpClient(param);

      // GenerateSalt returns hex text, and parsing it through SrpInteger gives the raw salt bytes.
      var saltBytes = SrpInteger.FromHex(client.GenerateSalt(SaltLen)).ToByteArray();

      var verifierBytes = Verifier(saltBytes, plain, username, param);
      // The full array length is passed as maxlen, so WriteHex does not cut either value.
      var result = username + ":" + VNCPassword.WriteHex(saltBytes, saltBytes.Length)
                                  + ":" + VNCPassword.WriteHex(verifierBytes, verifierBytes.Length);
      return result;
    }
    private static byte[] Verifier(byte[] salt, string plain, string username, SrpParameters Parameters)
    {
      var hashFunction = Parameters.Hash;

      var prime = Parameters.Prime;
      var generator = Parameters.Generator;

      var exponent = SrpInteger.FromByteArray(salt);
      var uPlusMachine = username + string.Empty;
      var pPlusMachine = plain + string.Empty;

      var innerHash = hashFunction(uPlusMachine + ":" + pPlusMachine);
      var verifier = hashFunction(exponent, innerHash);

      SrpInteger result = generator.ModPow(verifier, prime);

      return result.ToByteArray();
    }
  }
}
