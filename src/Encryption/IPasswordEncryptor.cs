namespace Torteza.Encryption;

public interface IPasswordEncryptor
{
  string Encrypt(string password);
  string Decrypt(string password);
}
