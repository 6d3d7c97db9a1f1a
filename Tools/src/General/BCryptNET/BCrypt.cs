namespace Tools.General.BCryptNET
{
    /// <summary>
    /// BCrypt password hashing, done by the BCrypt.Net-Next package.
    /// </summary>
    public static class BCrypt
    {
        /// <summary>A new random salt for the given work factor (log2 of the rounds).</summary>
        public static string GenerateSalt(int workFactor)
        {
            return global::BCrypt.Net.BCrypt.GenerateSalt(workFactor);
        }

        /// <summary>The BCrypt hash of password with salt (the salt is part of the result).</summary>
        public static string HashPassword(string password, string salt)
        {
            return global::BCrypt.Net.BCrypt.HashPassword(password, salt);
        }
    }
}
