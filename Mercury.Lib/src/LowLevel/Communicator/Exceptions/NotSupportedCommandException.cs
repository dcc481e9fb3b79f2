/*
 * Code "Error 2003". The message is LibString.notSupportedCommandError with another LibString
 * entry filling its placeholder.
 */
using System;

namespace Mercury.Lib.LowLevel.Communicator.Exceptions
{
    public class NotSupportedCommandException : LibException
    {
        public NotSupportedCommandException()
            : base("Error 2003", String.Format(LibString.notSupportedCommandError, LibString.melnoZoServicesCorp))
        {
        }
    }
}
