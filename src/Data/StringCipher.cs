using System.Security.Cryptography;
using System.Text;

namespace CalriTia.Data
{
    /// <summary>
    /// Symmetric encryption of short texts with a pass phrase (AES, key from PBKDF2), for the keys
    /// that config.txt keeps. The output is Base64 of salt, IV and cipher text. Null or empty input
    /// gives an empty string.
    /// </summary>
    public static class StringCipher
    {
        private const int SaltSize = 16;
        private const int Iterations = 10000;

        public static string Encrypt(string plainText, string passPhrase)
        {
            if (string.IsNullOrEmpty(plainText)) return string.Empty;

            var salt = RandomNumberGenerator.GetBytes(SaltSize);
            using var aes = Aes.Create();
            aes.Key = DeriveKey(passPhrase, salt);
            aes.GenerateIV();
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
            return Convert.ToBase64String(salt.Concat(aes.IV).Concat(cipher).ToArray());
        }

        public static string Decrypt(string cipherText, string passPhrase)
        {
            if (string.IsNullOrEmpty(cipherText)) return string.Empty;

            var data = Convert.FromBase64String(cipherText);
            var salt = data.Take(SaltSize).ToArray();
            var iv = data.Skip(SaltSize).Take(16).ToArray();
            using var aes = Aes.Create();
            aes.Key = DeriveKey(passPhrase, salt);
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.Skip(SaltSize + 16).ToArray(), iv));
        }

        private static byte[] DeriveKey(string passPhrase, byte[] salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(passPhrase, salt, Iterations, HashAlgorithmName.SHA256, 32);
        }
    }
}
