/*
 * Implements IDelimiter by appending a comma to each value, so 5 becomes "5,".
 */
namespace Mercury.Lib.HighLevel.Conversion
{
    public class CommaDelimiter: IDelimiter
    {
        public string GetDelimitedString(string sVal)
        {
            return string.Format("{0},", sVal);
        }
    }
}
