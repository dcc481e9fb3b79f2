/*
 * Error 1318 verification failure with LibString.verificationError text and no inner exception.
 */
namespace Mercury.Lib.HighLevel.DepthTension.Exceptions
{
    public class DTSettingsVerificationError : LibException
    {
        public DTSettingsVerificationError() : base("Error 1318: Verification Error", LibString.verificationError) { }
    }
}
