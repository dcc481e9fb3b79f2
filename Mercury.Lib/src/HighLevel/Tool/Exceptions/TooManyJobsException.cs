/*
 * A LibException that pairs the caller's error title with a fixed too-many-jobs message.
 */
namespace Mercury.Lib.HighLevel.Tool.Exceptions
{
    public class TooManyJobsException : LibException
    {
        public TooManyJobsException(string errorNumTitle)
            : base(errorNumTitle, "More jobs on tool than the software can handle.")
        {

        }
    }
}
