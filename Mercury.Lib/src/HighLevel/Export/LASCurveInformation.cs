/*
 * Carries one exported curve's mnemonic, unit text and description; the constructor sets all
 * three, and each stays writable afterwards.
 */
namespace Mercury.Lib.HighLevel.Export
{
    public class LASCurveInformation
    {
        public string Mnem { get; set; }
        public string UnitString { get; set; }
        public string CurveDescription { get; set; }

        public LASCurveInformation(string mnem, string unitString, string curveDesc)
        {
            Mnem = mnem;
            UnitString = unitString;
            CurveDescription = curveDesc;
        }
    }
}
