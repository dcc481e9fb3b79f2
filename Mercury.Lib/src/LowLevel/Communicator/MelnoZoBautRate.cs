namespace MelnoZo.Modbus
{
    /// <summary>
    /// Baud rates a tool's serial link runs at, probed in turn when a port is opened.
    /// </summary>
    public enum MelnoZoBautRate
    {
        LowRate = 9600,
        MediumRate = 57600,
        HighRate = 115200,
        BrokenCrystalRate = 19200
    }
}
