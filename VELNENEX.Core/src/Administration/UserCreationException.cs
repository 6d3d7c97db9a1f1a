/*
 * Exception type for failed user creation; both constructor arguments are optional.
 */
using System;

namespace VELNENEX.Core.Administration
{
    public class UserCreationException : Exception
    {
        public UserCreationException(string message = null, Exception innerException = null)
        : base(message, innerException) { }
    }
}
