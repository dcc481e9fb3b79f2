namespace Mercury.Lib.HighLevel.Conversion
{
    /// <summary>
    /// Turns one value into the text of one delimited output field.
    /// </summary>
    public interface IDelimiter
    {
        string GetDelimitedString(string sVal);
    }

    /// <summary>
    /// Writes the header block of an exported file.
    /// </summary>
    public interface IHeaderWriter
    {
        void WriteHeader();
    }

    /// <summary>
    /// Raised with the percentage done while a file is converted.
    /// </summary>
    public delegate void ConvertProgressChanged(object sender, int progress);
}
