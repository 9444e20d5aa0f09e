/*
 * String encryption contract whose Encrypt and Decrypt methods both take an optional salt.
 */
namespace VelviNex.BuildTool.Core.Serialization
{
    public interface IEncryptionProvider
    {
        string Encrypt(string value, string salt = null);
        string Decrypt(string value, string salt = null);
    }
}
