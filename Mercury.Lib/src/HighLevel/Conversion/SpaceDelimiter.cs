/*
 * Left-aligns each value in a field at least 20 characters wide; longer values are not truncated.
 */
namespace Mercury.Lib.HighLevel.Conversion
{
	public class SpaceDelimiter : IDelimiter
	{
		public string GetDelimitedString(string sVal)
		{
			return string.Format("{0,-20}", sVal);
		}
	}
}
