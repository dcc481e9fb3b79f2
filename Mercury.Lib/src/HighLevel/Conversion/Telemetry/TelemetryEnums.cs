namespace Mercury.Lib.HighLevel.Conversion.Telemetry
{
    /// <summary>
    /// Sensor code of one telemetry reading, as the card stores it in its map. The high nibble is
    /// the device family and the low nibble the quantity (0 pressure, 1 temperature, 2-4 vibration
    /// X-Y-Z, 5 voltage, 6 pressure 2, 7 temperature 2, 8 magnitude, 9 barometer), as
    /// Enums.getDeviceSensorTypeDisplayString decodes unlisted codes. Codes 4 to 9 are the
    /// non-reading entries the reading counts leave out.
    /// </summary>
    public enum SBSensorType : byte
    {
        NONE = 0x00,
        FOUR_TWENTY_INPUT_VALUE = 0x02,
        SURFACE_BOX_INPUT_VOLTAGE = 0x04,
        SURFACE_BOX_TOOL_CURRENT = 0x05,
        FRAM_ADDRESS_420MA_OUTPUT = 0x06,
        SUCCESS_FAILURE_COUNTER = 0x07,

        SINGLE_GAUGE_PIEZO_PERMANENT_PRESSURE = 0x10,
        SINGLE_GAUGE_PIEZO_PERMANENT_TEMPERATURE = 0x11,
        // The header name row skips codes above TWENTY_MA_ASSOCIATED_VALUE up to
        // SINGLE_GAUGE_QUARTZ_PERMANENT_PRESSURE, so no other code lies between them.
        FOUR_MA_ASSOCIATED_VALUE = 0x1E,
        TWENTY_MA_ASSOCIATED_VALUE = 0x1F,

        SINGLE_GAUGE_QUARTZ_PERMANENT_PRESSURE = 0x20,
        SINGLE_GAUGE_QUARTZ_PERMANENT_TEMPERATURE = 0x21,

        SINGLE_GAUGE_PIEZO_PERMANENT_W_VIBRATION_PRESSURE = 0x30,
        SINGLE_GAUGE_PIEZO_PERMANENT_W_VIBRATION_TEMPERATURE = 0x31,
        SINGLE_GAUGE_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_X = 0x32,
        SINGLE_GAUGE_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_Y = 0x33,

        MULTI_GAUGE_PIEZO_PERMANENT_PRESSURE = 0x40,
        MULTI_GAUGE_PIEZO_PERMANENT_TEMPERATURE = 0x41,
        MULTI_GAUGE_PIEZO_PERMANENT_VIBRATION_X = 0x42,
        MULTI_GAUGE_PIEZO_PERMANENT_VIBRATION_Y = 0x43,
        MULTI_GAUGE_PIEZO_PERMANENT_VIBRATION_Z = 0x44,
        MULTI_GAUGE_PIEZO_PERMANENT_VOLTAGE = 0x45,
        MULTI_GAUGE_PIEZO_PERMANENT_PRESSURE_2 = 0x46,
        MULTI_GAUGE_PIEZO_PERMANENT_TEMPERATURE_2 = 0x47,
        MULTI_GAUGE_PIEZO_PERMANENT_MAGNITUDE = 0x48,

        MULTI_GAUGE_QUARTZ_PERMANENT_PRESSURE = 0x50,
        MULTI_GAUGE_QUARTZ_PERMANENT_TEMPERATURE = 0x51,
        MULTI_GAUGE_QUARTZ_PERMANENT_VOLTAGE = 0x55,
        MULTI_GAUGE_QUARTZ_BAROMETER = 0x59,

        MULTI_GAUGE_PIEZO_PERMANENT_W_VIBRATION_PRESSURE = 0x60,
        MULTI_GAUGE_PIEZO_PERMANENT_W_VIBRATION_TEMPERATURE = 0x61,
        MULTI_GAUGE_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_X = 0x62,
        MULTI_GAUGE_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_Y = 0x63,
        MULTI_GAUGE_PIEZO_PERMANENT_W_VIBRATION_VOLTAGE = 0x65,

        DUAL_SENSOR_QUARTZ_PERMANENT_PRESSURE_1 = 0x70,
        DUAL_SENSOR_QUARTZ_PERMANENT_TEMPERATURE_1 = 0x71,
        DUAL_SENSOR_QUARTZ_PERMANENT_PRESSURE_2 = 0x76,
        DUAL_SENSOR_QUARTZ_PERMANENT_TEMPERATURE_2 = 0x77,

        DUAL_SENSOR_PIEZO_PERMANENT_PRESSURE_1 = 0x80,
        DUAL_SENSOR_PIEZO_PERMANENT_TEMPERATURE_1 = 0x81,
        DUAL_SENSOR_PIEZO_PERMANENT_PRESSURE_2 = 0x86,
        DUAL_SENSOR_PIEZO_PERMANENT_TEMPERATURE_2 = 0x87,

        SINGLE_GAUGE_PIEZO_SURFACE_PRESSURE = 0x90,
        SINGLE_GAUGE_PIEZO_SURFACE_TEMPERATURE = 0x91,

        DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_PRESSURE_TOP = 0xA0,
        DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_TEMPERATURE_TOP = 0xA1,
        DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_X = 0xA2,
        DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_Y = 0xA3,
        DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_VIBRATION_Z = 0xA4,
        DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_PRESSURE_BOTTOM = 0xA6,
        DUAL_SENSOR_PIEZO_PERMANENT_W_VIBRATION_TEMPERATURE_BOTTOM = 0xA7,

        SEAL_WELL_SRO_PRESSURE = 0xB0,
        SEAL_WELL_SRO_TEMPERATURE = 0xB1,
        SEAL_WELL_SRO_RTD_1 = 0xB2,
        SEAL_WELL_SRO_RTD_2 = 0xB3,
        SEAL_WELL_SRO_RTD_3 = 0xB4,
        SEAL_WELL_SRO_RTD_4 = 0xB5,
        SEAL_WELL_SRO_RTD_5 = 0xB6,
        SEAL_WELL_SRO_RTD_6 = 0xB7,
        SEAL_WELL_SRO_RTD_INTERNAL_TEMPERATURE = 0xB8,

        DATAEXEL_TEMPERATURE = 0xC1,

        SINGLE_GAUGE_QUARTZ_SURFACE_PRESSURE = 0xD0,
        SINGLE_GAUGE_QUARTZ_SURFACE_TEMPERATURE = 0xD1,
        SINGLE_GAUGE_QUARTZ_SURFACE_DATETIME = 0xDA
    }

    /// <summary>
    /// Telemetry device type: mostly the tool ID byte in the high byte and the variant in the low
    /// byte. The temperature and IWIS cards are single bytes, the logger IDs that carry labels
    /// (TelemHeaderWriter compares them with the logger's tool ID byte).
    /// </summary>
    public enum SBToolType : ushort
    {
        TEMPERATURE_CARD = 196,
        IWIS_TELEMETRY_CARD = 197,
        PIEZO_PRESSURE_TRANSMITTER = 0x1900,
        PIEZO_PRESSURE_TRANSMITTER_V1 = 0x1901,
        PIEZO_PRESSURE_TRANSMITTER_BUBBLE_TUBE = 0x19FF,
        QUARTZ_PRESSURE_TRANSMITTER = 0x1E00,
        QUARTZ_PRESSURE_TRANSMITTER_MELNOZO = 0x1E01,
        FOURTO20MA_CARD_INPUT = 0x2100,
        FOURTO20MA_CARD_OUTPUT = 0x2101,
        PERMANENT_TELEMETRY_CARD_V1 = 0xC200,
        PERMANENT_TELEMETRY_CARD = 0xC201,
        PERMANENT_TEMEMETRY_CARD_MULTI = 0xC202,
        PERMANENT_TEMEMETRY_CARD_MULTI_V2 = 0xC203,
        PERMANENT_TELEMETRY_CARD_V2 = 0xC204,
        MODBUS_SURFACEBOX = 0xC500,
        MODBUS_SURFACEBOX_TOUCHSCREEN = 0xC5FF
    }

    /// <summary>
    /// Logger tool IDs whose map carries reading labels.
    /// </summary>
    public enum DeviceTypesWithPN : byte
    {
        HST = 196,
        HSP = 197
    }

    /// <summary>
    /// Pressure unit code, map byte 78; 0xFF means unset.
    /// </summary>
    public enum SBPressureUnits
    {
        PSIA,
        PSIG,
        KPAA,
        KPAG,
        ATM,
        BARA,
        BARG,
        KGCM2
    }

    /// <summary>
    /// Temperature unit code, map byte 79; 0xFF means unset.
    /// </summary>
    public enum SBTemperatureUnits
    {
        C,
        F,
        K
    }

    /// <summary>
    /// Voltage unit code, map byte 80; 0xFF means unset.
    /// </summary>
    public enum SBVoltUnits
    {
        VOLTS
    }

    /// <summary>
    /// Current unit code, map byte 81; 0xFF means unset.
    /// </summary>
    public enum SBCurrentUnits
    {
        AMPS,
        MILLI_AMPS
    }

    /// <summary>
    /// Acceleration unit code, map byte 82; 0xFF means unset.
    /// </summary>
    public enum SBAccelerationUnits
    {
        MS2,
        FTS2,
        G
    }

    /// <summary>
    /// Flow unit code.
    /// </summary>
    public enum SBFlowUnits
    {
        RAW,
        M3S,
        BBLD,
        M3D
    }

    /// <summary>
    /// Parity of a telemetry serial link.
    /// </summary>
    public enum SBCommParity
    {
        NO_PARITY,
        EVEN_PARITY,
        ODD_PARITY
    }

    /// <summary>
    /// Stop bits of a telemetry serial link.
    /// </summary>
    public enum SBCommStopBits
    {
        ONE_STOP_BIT,
        TWO_STOP_BITS
    }
}
