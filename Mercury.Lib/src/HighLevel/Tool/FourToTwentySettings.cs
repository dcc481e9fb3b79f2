/*
 * Plain settings holder; Min and Max start as NaN rather than zero until a caller sets them, and
 * the output choice defaults to Pressure1.
 */
namespace Mercury.Lib.HighLevel.Tool
{
    public class FourToTwentySettings
    {
        public bool Enabled;
        public float Min = float.NaN;
        public float Max = float.NaN;
        public bool OutputOptionSupported;
        public FourToTwentyOutput OutputSetting = FourToTwentyOutput.Pressure1;
        public bool DualSensorSupported;
    }
}
