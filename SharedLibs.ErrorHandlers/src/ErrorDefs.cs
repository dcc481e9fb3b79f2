/*
 * Holds one error number and its message as a pair that callers can read, which only SetErrorDefs
 * can change.
 */
namespace SharedLibs.ErrorHandlers
{
    /// <summary>
    /// Class is self contained unit of error definitions for error numbers
    /// and messages.
    /// </summary>
    public class ErrorDefs
    {
        #region Private Variables

        private int     errorNumber;
        private string  errorMessage;

        #endregion

        #region Public Properties

        public int ErrorNumber
        {
            get{ return errorNumber; }
        }
        public string ErrorMessage
        {
            get{ return errorMessage; }
        }

        #endregion

        #region Public Commands

        public ErrorDefs()
        {
            // The default is error 0 with an empty message.
            SetErrorDefs(0, "");
        }
        public ErrorDefs( int  errorNumber
                        , string errorMessage
                        , string errorTitle )
        {
            SetErrorDefs( errorNumber, errorMessage );
        }
        /// <summary>
        /// Overwrites both values together; both constructors set their values through it.
        /// </summary>
        public void SetErrorDefs( int  errorNumber, string errorMessage )
        {
            this.errorNumber    = errorNumber;
            this.errorMessage   = errorMessage;
        }

        #endregion
    }
}
