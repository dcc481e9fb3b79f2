namespace Mercury.Lib.LowLevel.Communicator.Exceptions
{
    /// <summary>
    /// Represents errors that occur when checksum (CRC) in response stream does not match calculated checksum.
    /// </summary>
    public class ChecksumMismatchException : LibException
    {
        /// <summary>
        /// Contains reference to modbus data that triggered ChecksumMismatch.
        /// </summary>
        public byte[] buffer;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChecksumMismatchException"/> class.
        /// </summary>
        public ChecksumMismatchException()
            : base("Error 2005", LibString.checksumMismatchError)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChecksumMismatchException"/> class.
        /// </summary>
        /// <param name="b">The raw data packet.</param>
        public ChecksumMismatchException(byte[] b)
            : base("Error 2005", LibString.checksumMismatchError)
        {
            buffer = b;
        }

        /// <summary>
        /// Carries the raw packet plus the expected and received checksum bytes, each shown as two
        /// hex digits in the message, e.g. "Expected 3F Received A0".
        /// </summary>
        public ChecksumMismatchException(byte[] b, byte expected, byte rec)
            : base("Error 2005", string.Format("{0} - Expected {1} Received {2}", LibString.checksumMismatchError, expected.ToString("X2"), rec.ToString("X2")))
        {
            buffer = b;
        }
    }
}
