/*
 * Thrown by DepthWriter.Open when creating a file fails; carries the file name and Error 1313.
 */
namespace Mercury.Lib.HighLevel.DepthTension.Exceptions
{
    public class DTCantOpenFileException : LibException
    {
        public DTCantOpenFileException(string filename, System.Exception ex) : base("Error 1313", string.Format(LibString.cantOpenFile, filename), ex) { }
    }
}
