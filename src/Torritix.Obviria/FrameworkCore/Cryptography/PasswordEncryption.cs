using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Torritix.Obviria.FrameworkCore.Cryptography
{
    /// <summary>
    /// The cipher of the encrypted BIOS password: the CLI's /generateEncryptedPassword encrypts a password with a
    /// user's encryption key, /applyUpdates hands the encrypted password and the key to the update service, which
    /// recovers the password with <see cref="Decrypt"/>. The text is Base64 of a version byte, a random salt, the
    /// AES-256-CBC initialization vector, the cipher text and an HMAC-SHA256 over all of it; both keys are derived
    /// from the encryption key and the salt (PBKDF2), so a wrong key or changed text is detected.
    /// </summary>
    public static class PasswordEncryption
    {
        /// <summary>
        /// The extended parameter of an apply operation that carries the encrypted BIOS password.
        /// </summary>
        public const string BIOS_PASSWORD_BLOB_PARAMETER = "BIOS_PASSWORD_BLOB";

        /// <summary>
        /// The extended parameter of an apply operation that carries the key of the encrypted BIOS password.
        /// </summary>
        public const string ENCRYPTION_KEY_PARAMETER = "ENCRYPTION_KEY";

        private const byte VERSION = 1;
        private const int SALT_SIZE = 16;
        private const int IV_SIZE = 16;
        private const int MAC_SIZE = 32;
        private const int ITERATIONS = 10000;

        /// <summary>
        /// Encrypts a password with an encryption key.
        /// </summary>
        /// <param name="password">The password.</param>
        /// <param name="encryptionKey">The encryption key.</param>
        /// <returns>The encrypted password as Base64 text.</returns>
        public static string Encrypt(string password, string encryptionKey)
        {
            if (password == null)
            {
                throw new ArgumentNullException(nameof(password));
            }

            byte[] salt = new byte[SALT_SIZE];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }

            DeriveKeys(encryptionKey, salt, out byte[] cipherKey, out byte[] macKey);
            using (var aes = Aes.Create())
            {
                aes.Key = cipherKey;
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(password);
                byte[] cipherText;
                using (var encryptor = aes.CreateEncryptor())
                {
                    cipherText = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                }

                using (var stream = new MemoryStream())
                {
                    stream.WriteByte(VERSION);
                    stream.Write(salt, 0, salt.Length);
                    stream.Write(aes.IV, 0, aes.IV.Length);
                    stream.Write(cipherText, 0, cipherText.Length);
                    byte[] mac = ComputeMac(macKey, stream.ToArray());
                    stream.Write(mac, 0, mac.Length);
                    return Convert.ToBase64String(stream.ToArray());
                }
            }
        }

        /// <summary>
        /// Recovers the password that <see cref="Encrypt"/> encrypted with the same key.
        /// </summary>
        /// <param name="encryptedPassword">The encrypted password as Base64 text.</param>
        /// <param name="encryptionKey">The encryption key.</param>
        /// <returns>The password.</returns>
        /// <exception cref="CryptographicException">The text is not an encrypted password or the key is not the one it was encrypted with.</exception>
        public static string Decrypt(string encryptedPassword, string encryptionKey)
        {
            byte[] data;
            try
            {
                data = Convert.FromBase64String((encryptedPassword ?? string.Empty).Trim());
            }
            catch (FormatException e)
            {
                throw new CryptographicException("The encrypted password is not valid.", e);
            }

            if (data.Length < 1 + SALT_SIZE + IV_SIZE + 16 + MAC_SIZE || data[0] != VERSION)
            {
                throw new CryptographicException("The encrypted password is not valid.");
            }

            byte[] salt = data.Skip(1).Take(SALT_SIZE).ToArray();
            DeriveKeys(encryptionKey, salt, out byte[] cipherKey, out byte[] macKey);

            int macOffset = data.Length - MAC_SIZE;
            byte[] expectedMac = ComputeMac(macKey, data.Take(macOffset).ToArray());
            int difference = 0;
            for (int i = 0; i < MAC_SIZE; i++)
            {
                difference |= expectedMac[i] ^ data[macOffset + i];
            }

            if (difference != 0)
            {
                throw new CryptographicException("The encrypted password does not match the encryption key.");
            }

            using (var aes = Aes.Create())
            {
                aes.Key = cipherKey;
                aes.IV = data.Skip(1 + SALT_SIZE).Take(IV_SIZE).ToArray();
                int cipherOffset = 1 + SALT_SIZE + IV_SIZE;
                using (var decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, cipherOffset, macOffset - cipherOffset));
                }
            }
        }

        /// <summary>
        /// Determines whether <paramref name="encryptedPassword"/> was encrypted with <paramref name="encryptionKey"/>.
        /// </summary>
        /// <param name="encryptedPassword">The encrypted password as Base64 text.</param>
        /// <param name="encryptionKey">The encryption key.</param>
        /// <returns>True when <see cref="Decrypt"/> recovers the password.</returns>
        public static bool IsMatchingKey(string encryptedPassword, string encryptionKey)
        {
            try
            {
                Decrypt(encryptedPassword, encryptionKey);
                return true;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        private static void DeriveKeys(string encryptionKey, byte[] salt, out byte[] cipherKey, out byte[] macKey)
        {
            if (string.IsNullOrEmpty(encryptionKey))
            {
                throw new ArgumentNullException(nameof(encryptionKey));
            }

            using (var deriveBytes = new Rfc2898DeriveBytes(encryptionKey, salt, ITERATIONS, HashAlgorithmName.SHA256))
            {
                cipherKey = deriveBytes.GetBytes(32);
                macKey = deriveBytes.GetBytes(32);
            }
        }

        private static byte[] ComputeMac(byte[] macKey, byte[] data)
        {
            using (var hmac = new HMACSHA256(macKey))
            {
                return hmac.ComputeHash(data);
            }
        }
    }
}
