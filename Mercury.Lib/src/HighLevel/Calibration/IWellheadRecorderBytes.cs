namespace Mercury.Lib.HighLevel.Calibration
{
    /// <summary>
    /// A calibration with a pressure image for a wellhead recorder.
    /// </summary>
    public interface IWellheadRecorderBytes
    {
        byte[] GetWellHeadRecorderPressureBytes();
    }
}
