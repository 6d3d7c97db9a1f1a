/*
 * Wraps any failure in PasswordEncryption under one fixed message and keeps the original exception
 * as the inner exception.
 */
using System;

namespace VELNENEX.Core.ConnectionConfiguration
{
    public class PasswordEncryptionException : Exception
    {
        public PasswordEncryptionException(Exception innerException = null)
            : base("Encryption/decryption of a password failed.", innerException)
        {
        }
    }
}
