/*
 * Ends each value with a tab, so each cell is tab-terminated.
 */
namespace Mercury.Lib.HighLevel.Conversion
{
	public class TabDelimiter : IDelimiter
	{
		public string GetDelimitedString(string sVal)
		{
			return string.Format("{0}\t", sVal);
		}
	}
}
