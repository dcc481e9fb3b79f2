using System;

namespace Mercury.Lib.HighLevel
{
    /// <summary>
    /// Failure bits a quartz tool reports; bit 0 is "Error 1" through bit 7, "Error 8".
    /// </summary>
    [Flags]
    public enum QuartzErrorFlags : byte
    {
        LFXTFail = 0x01,
        HFXTFail = 0x02,
        Sensor0Fail = 0x04,
        Sensor1Fail = 0x08,
        Sensor2Fail = 0x10,
        Failure6 = 0x20,
        Failure7 = 0x40,
        DataFlashFail = 0x80
    }
}
