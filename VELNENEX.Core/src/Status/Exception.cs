/*
 * Exception that carries a status ObjectID. Constructors called without a status ID use
 * ID.Success, and the ID-only constructor leaves the message at the System.Exception default.
 */
using System;

namespace VELNENEX.Core.Status
{
    public class Exception : System.Exception
    {
        public ObjectID StatusID;
        
        public Exception() : this(ID.Success) {}

        public Exception(string message) : this(ID.Success, message) {}

        public Exception(ObjectID statusID, string message)
            : base(message)
        {
            this.StatusID = statusID;
        }

        public Exception(ObjectID statusID)
        {
            this.StatusID = statusID;
        }
    }
}
