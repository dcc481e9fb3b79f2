/*
 * An exception that keeps a separate title and text and builds Message once, at construction, as
 * "title - text", so the no-argument form gives " - ". The protected setters let subclasses change
 * ErrorTitle and ErrorText later without changing Message.
 */
using System;

namespace Mercury.Lib
{
    public class LibException : Exception
    {
        public string ErrorTitle
        {
            get;
            protected set;
        }

        public string ErrorText
        {
            get;
            protected set;
        }

        public LibException() : this(string.Empty, string.Empty, null)
        {
        }

        public LibException(string errorTitle, string errorText) : this(errorTitle, errorText, null)
        {
        }

        public LibException(string errorTitle, string errorText, Exception innerException) : base(string.Format("{0} - {1}", errorTitle, errorText), innerException)
        {
            ErrorTitle = errorTitle;
            ErrorText = errorText;
        }
    }
}
