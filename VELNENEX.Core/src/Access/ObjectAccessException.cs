/*
 * Abstract base exception that passes an optional message and inner exception through.
 */
using System;

namespace VELNENEX.Core.Access
{
	public abstract class ObjectAccessException : Exception
	{
		protected ObjectAccessException(string message = null, Exception innerException = null) : base(message, innerException) { }
	}
}
