/*
 * Two-value switch telling shared crypto code whether to encrypt or decrypt.
 */
namespace Ionic.Zip
{
    internal enum CryptoMode
    {
        Encrypt,
        Decrypt
    }
}
