/*
 * Converts passwords between text and DES-encrypted bytes and supplies hex helpers for storing
 * byte arrays. Encode and Decode are one pair: they use Unicode text, the default DES mode and
 * padding, and the key and IV set in CreateDES. Encode1 and Decode1 are another pair: they use
 * ASCII text cut or zero-filled to a single 8-byte block, ECB without padding, and a key that
 * MirrorBytes derives from the static Key field. ReadHex and WriteHex convert between byte arrays
 * and comma-separated hex.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using Torteza.Exceptions;

namespace Torteza.Src.Data
{
  public class VNCPassword
  {
    private static byte[] Key = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

    private static DES CreateDES()
    {
      var des = DES.Create();

      des.Key = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
      // A fixed IV, so that Decode reads what Encode wrote.
      des.IV = new byte[8];
      return des;
    }
    public static byte[] Encode(string plain)
    {
      var des = CreateDES();
      var enc = des.CreateEncryptor();

      // Unicode here means UTF-16, two bytes per character, so "ab" gives 4 bytes and the default
      // padding fills them out to one 8-byte block.
      var src = Encoding.Unicode.GetBytes(plain);
      return enc.TransformFinalBlock(src, 0, src.Length);
    }
    public static string Decode(byte[] encoded)
    {
      var des = CreateDES();
      var dec = des.CreateDecryptor();

      return Encoding.Unicode.GetString(dec.TransformFinalBlock(encoded, 0, encoded.Length));
    }

    public static string Decode1(byte[] password)
    {
      // Bytes are never negative, so a sum of 0 means every byte is zero or the array is empty,
      // and either case returns null.
      int sum = 0;
      foreach (var p in password)
      {
        sum += p;
      }
      if (sum == 0) { return null; }

      try
      {
        using DES des = DES.Create();
        des.Mode = CipherMode.ECB;
        des.Padding = PaddingMode.None;

        byte[] iv = new byte[8];
        using var decryptor = des.CreateDecryptor(MirrorBytes(Key), iv);
        // Trim removes NULs from both ends, including the zero fill that Encode1 adds to short
        // passwords.
        return Encoding.ASCII.GetString(decryptor.TransformFinalBlock(password, 0, password.Length)).Trim('\0');
      }
      catch (NullValueException){}
      catch (Exception) { throw; }

      return null;
    }
    public static byte[] Encode1(string plain)
    {
      byte[] password;

      using var des = DES.Create();
      des.Mode = CipherMode.ECB;
      des.Padding = PaddingMode.None;

      byte[] iv = new byte[8];
      byte[] plainBytes = Encoding.ASCII.GetBytes(plain);
      byte[] toEncrypt = new byte[8];
      // "secret123" keeps only "secret12", while "abc" is followed by five zero bytes.
      Array.Copy(plainBytes, toEncrypt, Math.Min(toEncrypt.Length, plainBytes.Length));

      using (var encryptor = des.CreateEncryptor(MirrorBytes(Key), iv))
      {
        password = encryptor.TransformFinalBlock(toEncrypt, 0, toEncrypt.Length);
      }

      return password;
    }

    public static byte[] ReadHex(string value, int maxlen = 8)
    {
      // Splits on comma, tab and newline and reads at most maxlen parts; an empty part leaves a
      // zero byte, so "0A,,FF" gives {0x0A, 0x00, 0xFF}.
      string[] parts = value.Split(new char[] { ',', '\x9', '\xa' });

      int num = Math.Min(parts.Length, maxlen);
      byte[] result = new Byte[num];

      for (int i = 0; i < num; i++)
      {
        if (parts[i].Length == 0)
        {
          continue;
        }
        int val = int.Parse(parts[i], System.Globalization.NumberStyles.HexNumber);
        // The cast keeps only the low byte, so "1FF" becomes 0xFF.
        result[i] = (byte)val;
      }

      return result;
    }

    public static string WriteHex(byte[] password, int maxlen = 8)
    {
      string result = "";

      int i=0;
      // Emits at most maxlen bytes, each except the last followed by a comma, and the byte at i
      // then closes the string, so {0x0A, 0xFF} gives "0A,FF". An empty array throws
      // IndexOutOfRangeException at password[0].
      for (; i < maxlen - 1 && i < password.Length - 1; i++)
      {
        result += string.Format("{0:X2},", password[i]);
      }

      result += String.Format("{0:X2}", password[i]);
      return result;
    }

    //Mirror each bit
    private static byte[] MirrorBytes(byte[] key)
    {
      byte[] newKey = new byte[8];

      for (int i = 0; i < 8; i++)
      {
        key[i] &= 0x7f;
        byte bit_index = 0x80;
        byte new_byte = 0;

        // The first loop moves bits 0 to 3 up to bits 7 to 4, and the second moves bits 4 to 7
        // down to bits 3 to 0, reversing the bit order of each byte; for example 0x01 becomes 0x80
        // and 0x06 becomes 0x60.
        for (int b = 0; b < 4; b++)
        {
          new_byte += (byte)((key[i] << (7 - 2 * b)) & bit_index);
          bit_index >>= 1;
        }

        for (int b = 4; b < 8; b++)
        {
          new_byte += (byte)((key[i] >> (2 * b - 7)) & bit_index);
          bit_index >>= 1;
        }

        newKey[i] = new_byte;
      }
      return newKey;
    }
  }
}
