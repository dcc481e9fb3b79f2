/*
 * A LibException that pairs the caller's error title with the fixed invalidJobHeader message.
 */
namespace Mercury.Lib.HighLevel.Tool.Exceptions
{
    public class InvalidHeaderException : LibException
    {
        public InvalidHeaderException(string errorNumTitle)
            : base(errorNumTitle, LibString.invalidJobHeader)
        {

        }
    }
}
