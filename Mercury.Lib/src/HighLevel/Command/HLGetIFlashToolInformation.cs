/*
 * Reads a fixed sequence of tags from an iFlash tool through HLReadTag over the given communicator
 * and stores each decoded value in a public field for the caller to read once Execute returns.
 * Text tags become strings, and an absent tag gives an empty string. Unit and format tags are
 * range-checked against UnitConverter counts before they are cast to their enums. The two date
 * tags are parsed from text and adjusted into valid DateTime values. toolID decides whether the
 * tension unit is read, and a LibException from any read stops the sequence with only the earlier
 * fields set.
 */
using System;
using System.Text;
using Mercury.Lib.LowLevel.Command;
using Mercury.Lib.LowLevel.Communicator;
using SharedLibs;
using SharedLibs.Conversions;

namespace Mercury.Lib.HighLevel.Command
{
    /// <summary>
    /// Reads an iFlash tool's identity, calibration limits, display units, notes and dates, one tag
    /// at a time, applying defaults to tags that are absent or out of range.
    /// </summary>
    public class HLGetIFlashToolInformation : IHLCommand
    {
        /// <summary>
        /// Stored by the constructor and compared with 28 in Execute to decide whether the
        /// TensionUnit tag is read at all.
        /// </summary>
        byte toolID = 0x00;
        byte subToolID = 0x00;

        /// <summary>
        /// Until Execute runs, these fields hold language defaults: null strings, DateTime.MinValue
        /// and enum value zero.
        /// </summary>
        public string SerialNumber;
        public string MaximumCalibrationPressure;
        public PressureUnit PressureUnit;
        public string MaximumCalibrationTemperature;
        public DateTime CalibrationDate;
        public DateTime ProgrammedDate;
        public DateFormat DateFormat;
        public TimeColumn TimeColumn;
        public TimeUnit TimeUnit;
        public TemperatureUnit TemperatureUnit;
        public TensionUnit TensionUnit;
        public string Notes;

        /// <summary>
        /// Only stores the identifiers; no traffic happens until Execute is called.
        /// </summary>
        public HLGetIFlashToolInformation(byte toolID,byte subToolID)
		{
            this.toolID = toolID;
            this.subToolID = subToolID;
		}

        /// <summary>
        /// Each step creates a new HLReadTag, so every field depends only on its own tag's
        /// TagDefined and TagData and never on an earlier read.
        /// </summary>
        public void Execute(ICommunicator communicator)
        {
            try
            {
                HLReadTag hlReadTag;

                // Each tag read is a separate round trip on the link, so the order here is the
                // order of traffic.
                hlReadTag = new HLReadTag(LLTag.SerialNumber);
                hlReadTag.Execute(communicator);
                // Text tags decode the whole of TagData as one string, so the serial number's
                // length is whatever the tool stored.
                if (hlReadTag.TagDefined == true)
                    SerialNumber = ByteUtilities.GetString(hlReadTag.TagData, 0, hlReadTag.TagData.Length);
                else
                    SerialNumber = "";

                hlReadTag = new HLReadTag(LLTag.MaxCalPressure);
                hlReadTag.Execute(communicator);
                if (hlReadTag.TagDefined == true)
                    MaximumCalibrationPressure = ByteUtilities.GetString(hlReadTag.TagData, 0, hlReadTag.TagData.Length);
                else
                    MaximumCalibrationPressure = "";

                hlReadTag = new HLReadTag(LLTag.PressureUnits);
                hlReadTag.Execute(communicator);
                // Enum tags are accepted only when the first data byte is below that unit's count
                // from UnitConverter; anything else falls back to a fixed default.
                if ((hlReadTag.TagDefined == true) && (hlReadTag.TagData[0] <= UnitConverter.TotalPressureUnits - 1))
                    PressureUnit = (PressureUnit)hlReadTag.TagData[0];
                else
                    PressureUnit = (PressureUnit)0x00;

                hlReadTag = new HLReadTag(LLTag.MaxCalTemperature);
                hlReadTag.Execute(communicator);
                if (hlReadTag.TagDefined == true)
                    MaximumCalibrationTemperature = ByteUtilities.GetString(hlReadTag.TagData, 0, hlReadTag.TagData.Length);
                else
                    MaximumCalibrationTemperature = "";

                hlReadTag = new HLReadTag(LLTag.DateFormat);
                hlReadTag.Execute(communicator);
                // Fallback defaults differ per tag: DateFormat and TimeColumn use 1, TimeUnit uses
                // 2, and the pressure, temperature and tension units use 0.
                if ((hlReadTag.TagDefined == true) && (hlReadTag.TagData[0] <= UnitConverter.TotalDateFormats - 1))
                    DateFormat = (DateFormat)hlReadTag.TagData[0];
                else
                    DateFormat = (DateFormat)0x01;

                hlReadTag = new HLReadTag(LLTag.TimeColumnUnits);
                hlReadTag.Execute(communicator);
                // A first data byte equal to or above UnitConverter.TotalTimeColumns is treated
                // like an undefined tag and gives TimeColumn 1.
                if ((hlReadTag.TagDefined == true) && (hlReadTag.TagData[0] <= UnitConverter.TotalTimeColumns - 1))
                    TimeColumn = (TimeColumn)hlReadTag.TagData[0];
                else
                    TimeColumn = (TimeColumn)0x01;

                hlReadTag = new HLReadTag(LLTag.TimeUnits);
                hlReadTag.Execute(communicator);
                // An out-of-range or missing time unit falls back to value 2, unlike the other
                // enums, which mostly fall back to 0 or 1.
                if ((hlReadTag.TagDefined == true) && (hlReadTag.TagData[0] <= UnitConverter.TotalTimeUnits - 1))
                    TimeUnit = (TimeUnit)hlReadTag.TagData[0];
                else
                    TimeUnit = (TimeUnit)0x02;

                hlReadTag = new HLReadTag(LLTag.TemperatureUnits);
                hlReadTag.Execute(communicator);
                if ((hlReadTag.TagDefined == true) && (hlReadTag.TagData[0] <= UnitConverter.TotalTemperatureUnits - 1))
                    TemperatureUnit = (TemperatureUnit)hlReadTag.TagData[0];
                else
                    TemperatureUnit = (TemperatureUnit)0x00;

                // The tension unit is read only for tool 28; for other tools TensionUnit keeps its
                // default value.
                if (toolID == 28)
                {
                    hlReadTag = new HLReadTag(LLTag.TensionUnits);
                    hlReadTag.Execute(communicator);
                    // Read only on the tool 28 path; the same range rule applies, with 0 as the
                    // fallback.
                    if ((hlReadTag.TagDefined == true) && (hlReadTag.TagData[0] <= UnitConverter.TotalTensionUnits - 1))
                        TensionUnit = (TensionUnit)hlReadTag.TagData[0];
                    else
                        TensionUnit = (TensionUnit)0x00;
                }

                hlReadTag = new HLReadTag(LLTag.Notes);
                hlReadTag.Execute(communicator);
                // Notes are decoded like the other text tags, and an undefined tag gives an empty
                // string.
                if (hlReadTag.TagDefined == true)
                    Notes = ByteUtilities.GetString(hlReadTag.TagData, 0, hlReadTag.TagData.Length);
                else
                    Notes = "";

                // The date tag is ASCII text in DDMMYYYY form. For example, "15032019" gives 15
                // March 2019.
                hlReadTag = new HLReadTag(LLTag.CalibrationDate);
                hlReadTag.Execute(communicator);
                if (hlReadTag.TagDefined == true)
                {
                    int day, month, year;

                    // Each part is parsed on its own. A non-numeric or zero part falls back to 1
                    // for day and month and to 2001 for year, so "00002019" becomes 1 January
                    // 2019.
                    if ((Int32.TryParse(ByteUtilities.GetString(hlReadTag.TagData,0,2), out day) == true) && (day > 0))
                        day = Convert.ToInt32(ByteUtilities.GetString(hlReadTag.TagData, 0, 2));
                    else
                        day = 1;

                    if ((Int32.TryParse(ByteUtilities.GetString(hlReadTag.TagData, 2, 2), out month) == true) && (month > 0))
                        month = Convert.ToInt32(ByteUtilities.GetString(hlReadTag.TagData, 2, 2));
                    else
                        month = 1;

                    if ((Int32.TryParse(ByteUtilities.GetString(hlReadTag.TagData, 4, 4), out year) == true) && (year > 0))
                        year = Convert.ToInt32(ByteUtilities.GetString(hlReadTag.TagData, 4, 4));
                    else
                        year = 2001;

                    // Years before 2001 are clamped to 2001.
                    if (year < 2001)
                        year = 2001;

                    if (year < 2001)
                        year = 2001;

                    // The month must be corrected before DaysInMonth is called, because that
                    // method throws for a month outside 1..12.
                    if ((month > 12) || (month < 1))
                        month = 1;

                    // The day is limited to the length of the month; a day outside it, such as
                    // 31 in April, falls back to 1.
                    if ((day > DateTime.DaysInMonth(year, month)) || (day < 1))
                        day = 1;

                    // Four digits cap the year at 9999 and the clamp raises it to at least 2001,
                    // so the constructor always gets valid arguments. For example, "29022019" has
                    // a day above 28 and gives 1 February 2019.
                    CalibrationDate = new DateTime(year, month, day);
                }
                else
                    CalibrationDate = new DateTime(2001, 1, 1);


                // The programmed date is parsed and clamped by the same steps as the calibration
                // date, so both fields follow identical rules and defaults.
                hlReadTag = new HLReadTag(LLTag.ProgramDate);
                hlReadTag.Execute(communicator);
                if (hlReadTag.TagDefined == true)
                {
                    int day, month, year;

                    if ((Int32.TryParse(ByteUtilities.GetString(hlReadTag.TagData, 0, 2), out day) == true) && (day > 0))
                        day = Convert.ToInt32(ByteUtilities.GetString(hlReadTag.TagData, 0, 2));
                    else
                        day = 1;

                    if ((Int32.TryParse(ByteUtilities.GetString(hlReadTag.TagData, 2, 2), out month) == true) && (month > 0))
                        month = Convert.ToInt32(ByteUtilities.GetString(hlReadTag.TagData, 2, 2));
                    else
                        month = 1;

                    if ((Int32.TryParse(ByteUtilities.GetString(hlReadTag.TagData, 4, 4), out year) == true) && (year > 0))
                        year = Convert.ToInt32(ByteUtilities.GetString(hlReadTag.TagData, 4, 4));
                    else
                        year = 2001;

                    if (year < 2001)
                        year = 2001;

                    if (year < 2001)
                        year = 2001;

                    if ((month > 12) || (month < 1))
                        month = 1;

                    if ((day > DateTime.DaysInMonth(year, month)) || (day < 1))
                        day = 1;

                    // As with the calibration date, the month and day checks above ensure this
                    // constructor receives a valid calendar date.
                    ProgrammedDate = new DateTime(year, month, day);
                }
                else
                    ProgrammedDate = new DateTime(2001, 1, 1);               
                
                
            }
            catch(LibException ex)
            {
                // Only LibException passes through this handler; any other exception type leaves
                // Execute without being caught here.
                throw ex;
            }
        }
    }
}
