/*
 * Encrypts passwords for storage with the Windows data protection API in the current-user scope,
 * so only the same Windows user account can decrypt them. Encrypt turns the text into UTF-8 bytes,
 * protects them and returns Base64, and Decrypt reverses each step. Null or empty input is
 * returned unchanged in both directions. Expected failures in each step are wrapped in
 * PasswordEncryptionException, and any other exception is rethrown with its stack intact.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace VELNENEX.Core.ConnectionConfiguration
{
    public static class PasswordEncryption
    {
        /// <summary>
        /// Protect and Unprotect must receive the same entropy bytes, or decryption fails with a
        /// CryptographicException. Changing this array makes already stored passwords unreadable.
        /// </summary>
        private static readonly byte[] Entropy = {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};

        public static string Encrypt(string cleartext)
        {
            if (string.IsNullOrEmpty(cleartext))
            {
                return cleartext;
            }

            var input = Encoding.UTF8.GetBytes(cleartext);
            var encryptedBytes = EncryptBytes(input);
            var cyphertext = Convert.ToBase64String(encryptedBytes);
            return cyphertext;
        }

        private static byte[] EncryptBytes(byte[] input)
        {
            try
            {
                return ProtectedData.Protect(input, Entropy, DataProtectionScope.CurrentUser);
            }
            catch (Exception e)
            {
                // NotSupportedException also covers PlatformNotSupportedException, which is raised
                // where the data protection API is unavailable.
                if (e is CryptographicException || e is NotSupportedException || e is OutOfMemoryException)
                {
                    throw new PasswordEncryptionException(e);
                }
                throw;
            }
        }

        /// <summary>
        /// Only text produced by Encrypt can be decrypted. Invalid Base64 fails at the first step,
        /// and ciphertext from another user account fails in DecryptBytes.
        /// </summary>
        public static string Decrypt(string cyphertext)
        {
            if (string.IsNullOrEmpty(cyphertext))
            {
                return cyphertext;
            }

            var encryptedBytes = DecodeBase64(cyphertext);
            var decryptedBytes = DecryptBytes(encryptedBytes);
            var cleartext = DecodeUTF8(decryptedBytes);
            return cleartext;
        }

        private static byte[] DecodeBase64(string input)
        {
            try
            {
                return Convert.FromBase64String(input);
            }
            catch (Exception e)
            {
                if (e is FormatException)
                {
                    throw new PasswordEncryptionException(e);
                }
                throw;
            }
        }

        private static byte[] DecryptBytes(byte[] input)
        {
            try
            {
                return ProtectedData.Unprotect(input, Entropy, DataProtectionScope.CurrentUser);
            }
            catch (Exception e)
            {
                if (e is CryptographicException || e is NotSupportedException || e is OutOfMemoryException)
                {
                    throw new PasswordEncryptionException(e);
                }
                throw;
            }
        }

        private static string DecodeUTF8(byte[] input)
        {
            try
            {
                return Encoding.UTF8.GetString(input);
            }
            catch (Exception e)
            {
                if (e is ArgumentException)
                {
                    throw new PasswordEncryptionException(e);
                }
                throw;
            }
        }
    }
}
