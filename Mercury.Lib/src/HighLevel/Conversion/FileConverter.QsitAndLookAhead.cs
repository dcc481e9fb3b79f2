/*
 * Converts a binary memory dump of valve samples into a tab-separated text file, and offers a set
 * of header probes that open a dump, read a fixed-size prefix and report mode flags, serial
 * numbers or calibration data. The converter walks the dump one record at a time and writes one
 * text row per sample. Along the way it carries program-step, valve-movement and timing state from
 * row to row, and that state drives the comment column. It relies on the toolID, subToolID and
 * dateFormatUnit fields and on UI.serialNumberText being set beforehand. LookAheadForMemoryVibMode
 * and LookAheadForLoggerMode overwrite subToolID (and the logger probe sets loggerCalMode), so
 * calling them changes what a later conversion does. writeDateTime formats the time columns for
 * other writers, using the class's unit fields rather than parameters.
 */
using Mercury.Lib.HighLevel.Calibration;
using SharedLibs;
using SharedLibs.Conversions;
using System;
using System.Collections.Generic;
using System.IO;

namespace Mercury.Lib.HighLevel.Conversion
{
    public partial class FileConverter
    {
        #region Public Methods
        /// <summary>
        /// Returns the elapsed seconds of the last sample row written, or 0.0 if no row was written
        /// or openFileName is empty. The movements out value counts the rows that carry "Start of
        /// program step", which is one per header that is followed by at least one sample.
        /// errorMessage and sErrorNum are changed only when a header or time error is found;
        /// otherwise they keep the caller's values. dv provides the date column and the start date,
        /// and tv provides the clock column and the start time.
        /// </summary>
        public double qsit_convertBinaryAndSaveFile(string openFileName, DateTime dv, DateTime tv, bool countsRealFlag, DateFormat qsitDateFormatUnit, TimeUnit qsitTimeUnit, TimeColumn qsitTimeColumnUnit, TemperatureUnit qsitTemperatureUnit, int qsitMaxValveRetries, int qsitMaxValveCurrent, int qsitMaxValveTime, List<string> qsitprogram, ref string errorMessage, ref string sErrorNum, out int movements)
        {
            // Set by the end marker, a short read or the stop sample, and tested by the main while
            // loop; each place that sets it also breaks out directly.
            bool EOF = false;
            byte[] bytes = new byte[16];
            // Sample clock in tenths of a second. Headers load it, and each sample adds 10, so
            // consecutive rows are exactly one second apart.
            ulong usec1m = 0;
            int sampleInRecord;
            int recordOffset = 0;
            int programStep = 0;
            // Raw temperature result from the last non-Zipper header. It is reconverted for every
            // sample row, so all rows in a block share one temperature.
            int tempResult = 300;
            // Record span between non-Zipper headers, in bytes. A header is expected whenever
            // recordOffset is a multiple of this value.
            int arraysize = 512;
            byte[] temp2 = new byte[2];
            byte[] temp4 = new byte[4];
            byte[] temp8 = new byte[8];
            double timeSpent = 0.0;
            double temperature = 300;
            // lastRetryNumber and correctValveRetryNumber are compared before each row's comment
            // and made equal after it. Headers reset both to 0.
            int lastRetryNumber = 0;
            int correctValveRetryNumber = 0;
            // Valve status of the first sample in the current program step. The "Backing off
            // valve" test compares against it.
            string valveStatus = "Stopped";
            // Status of the previous sample, used to detect a valve that starts or stops moving
            // between two rows.
            string lastValveMovement = "Stopped";
            // True right after a header, so the next sample row gets the "Start of program step"
            // comment and counts as a movement.
            bool valveMovementFound = true;
            // Rows written since the last header; compared with qsitMaxValveTime when a moving
            // valve stops.
            int currentValveRunTime = 0;
            // Current of the previous sample, rounded to int; compared with qsitMaxValveCurrent
            // when a moving valve stops.
            int currentValveMaxCurrent = 0;
            // Set by an all-zero Zipper record. The next non-zero record is then kept only if it
            // is a continued header.
            bool startOfFile = false;
            movements = 0;

            // SMART_QSIT dumps of sub-type 1 or 1VAR place headers every 1024 bytes, that is every
            // 128 eight-byte records, instead of every 512.
            if (toolID == (byte)ToolID.ToolEProToolIDSMART_QSIT)
                if (subToolID == (byte)PressureSubToolType.ToolEProPressureSubToolType1 || subToolID == (byte)PressureSubToolType.ToolEProPressureSubToolType1VAR)
                    arraysize = 1024;
            // Zipper dumps take their own branch, which does not test recordOffset % arraysize. This value
            // has no effect there.
            if (toolID == (byte)ToolID.ToolEProToolIDZipper_SIT)
                arraysize = 65536;

            // With an empty name nothing is read or written, and the method returns the initial
            // timeSpent of 0.0.
            if (openFileName != "")
            {
                /**************************SaveFile**************************/

                string saveFileName = openFileName;
                // Cuts the name at the first ".bin", so "job.bin" becomes "job". If the name has
                // no ".bin", IndexOf gives -1 and Remove throws ArgumentOutOfRangeException.
                saveFileName = saveFileName.Remove(saveFileName.IndexOf(".bin"));
                if (!countsRealFlag)
                {
                    // A count-mode export gets its own name, for example "job_Counts.txt", so it
                    // does not overwrite a real-unit export of the same dump.
                    saveFileName += "_Counts";
                }
                saveFileName += ".txt";

                // Open input and output file streams
                if (saveFileName != "")
                {
                    // FileMode.Create replaces any existing output file of the same name.
                    StreamWriter saveFilestream = new StreamWriter(
                        new BufferedStream(new FileStream(
                            saveFileName, FileMode.Create)));
                    int padding = 0;
                    saveFilestream.Write("Serial Number of Tool:\t{0}\t\t\t",
                        UI.serialNumberText);
                    // padding equals the number of data columns for the chosen layout: the six
                    // fixed columns plus Date and Real Time (8), plus Elapsed Time (7), or plus
                    // all three (9).
                    if (qsitTimeColumnUnit == TimeColumn.RealTime)
                    {
                        padding = 8;
                    }
                    else if (qsitTimeColumnUnit == TimeColumn.ElapsedTime)
                    {
                        padding = 7;
                    }
                    else if (qsitTimeColumnUnit == TimeColumn.Both)
                    {
                        padding = 9;
                    }
                    // The serial-number line has already written four tab-terminated cells, so
                    // only padding - 4 more are requested. The start date and start time lines
                    // below are handled the same way.
                    qsittoolTabPadding(ref saveFilestream, padding - 4);

                    // Writes the job settings (program list and the three valve limits) into the
                    // header, given the same column count.
                    qsittoolInformationToJobFile(ref saveFilestream, padding, qsitprogram, qsitMaxValveRetries,
                        qsitMaxValveCurrent, qsitMaxValveTime);

                    // The start date format follows the dateFormatUnit field, while the units row
                    // and the data rows below follow the qsitDateFormatUnit parameter.
                    if (dateFormatUnit == DateFormat.MMDDYYYY)
                    {
                        saveFilestream.Write("Start Date:\t{0:MM/dd/yyyy}\t(MM/dd/yyyy)\t\t",
                            dv);
                    }
                    else if (dateFormatUnit == DateFormat.DDMMYYYY)
                    {
                        saveFilestream.Write("Start Date:\t{0:dd/MM/yyyy}\t(dd/MM/yyyy)\t\t",
                            dv);
                    }
                    else if (dateFormatUnit == DateFormat.YYYYMMDD)
                    {
                        saveFilestream.Write("Start Date:\t{0:yyyy/MM/dd}\t(yyyy/MM/dd)\t\t",
                            dv);
                    }
                    qsittoolTabPadding(ref saveFilestream, padding - 4);

                    saveFilestream.Write("Start Time:\t{0:HH:mm:ss}\t(HH:mm:ss 24-hour)\t\t",
                        tv);

                    qsittoolTabPadding(ref saveFilestream, padding - 4);

                    // Ends the header block before the column-title line.
                    saveFilestream.WriteLine("");

                    // The non-short-circuit | evaluates both comparisons, but gives the same
                    // result as || here.
                    if (qsitTimeColumnUnit == TimeColumn.RealTime |
                        qsitTimeColumnUnit == TimeColumn.Both)
                    {
                        saveFilestream.Write("Date\tReal Time\t");
                    }

                    if (qsitTimeColumnUnit == TimeColumn.ElapsedTime |
                        qsitTimeColumnUnit == TimeColumn.Both)
                    {
                        saveFilestream.Write("Elapsed Time\t");
                    }

                    // These six titles are always present and follow the optional time columns, in
                    // the same order in which every data row writes its cells.
                    saveFilestream.Write("Program Step\tValve Status\tCurrent\tTemperature\tRetry Number\tComment\t");
                    saveFilestream.Write(saveFilestream.NewLine);

                    // The second title row shows each column's unit, aligned cell for cell with
                    // the titles above.
                    if (qsitTimeColumnUnit == TimeColumn.RealTime |
                        qsitTimeColumnUnit == TimeColumn.Both)
                    {
                        if (qsitDateFormatUnit == DateFormat.MMDDYYYY)
                        {
                            saveFilestream.Write("(MM/dd/yyyy)\t(hh:mm:ss)\t");
                        }
                        else if (qsitDateFormatUnit == DateFormat.DDMMYYYY)
                        {
                            saveFilestream.Write("(dd/MM/yyyy)\t(hh:mm:ss)\t");
                        }
                        else if (qsitDateFormatUnit == DateFormat.YYYYMMDD)
                        {
                            saveFilestream.Write("(yyyy/MM/dd)\t(hh:mm:ss)\t");
                        }
                    }

                    if (qsitTimeColumnUnit == TimeColumn.ElapsedTime |
                        qsitTimeColumnUnit == TimeColumn.Both)
                    {
                        // The elapsed-time unit label comes from qsitTimeUnit, the same setting
                        // that chooses the divisor for the elapsed-time cells.
                        saveFilestream.Write("("
                            + UnitConverter.GetTimeUnitString(qsitTimeUnit) + ")\t");
                    }

                    // Program Step and Valve Status have no unit, so their cells stay empty.
                    // Current is labelled mA, temperature takes the selected unit, and Retry
                    // Number and Comment stay empty.
                    saveFilestream.Write("\t\t(mA)\t("
                        + UnitConverter.GetTemperatureUnitString(qsitTemperatureUnit) + ")\t\t\t");
                    saveFilestream.Write(saveFilestream.NewLine);

                    // Read the source file into a byte array.
                    FileStream fileStream = File.OpenRead(openFileName);
                    // One record is consumed per loop pass. break leaves the loop directly, so the
                    // remaining code in a pass is skipped once EOF is set.
                    BinaryReader binaryReader = new BinaryReader(fileStream);
                    while (!EOF)
                    {
                        // Zipper dumps start with one 192-byte job header and then use 8-byte
                        // records that hold two 4-byte samples. No further headers appear at fixed
                        // offsets.
                        if (toolID == (byte)ToolID.ToolEProToolIDZipper_SIT)
                        {
                            if (recordOffset == 0) //Job Header
                            {
                                try
                                {
                                    // ReadBytes returns a shorter array when the stream ends
                                    // early, so the length check handles a truncated or empty
                                    // file.
                                    byte[] jobHeader = binaryReader.ReadBytes(192);

                                    if (jobHeader.Length != 192)
                                    {
                                        EOF = true;
                                        break;
                                    }

                                    // Byte 0 must identify a job header. Any other value stops the
                                    // conversion with error 1106 before a single row is written.
                                    if (jobHeader[0] == (byte)MemoryDataIdentifiers.DataJobHeader)
                                    {
                                        // Bytes 11 to 13 form a 24-bit big-endian raw temperature.
                                        // On a little-endian host, index 0 is least significant,
                                        // so bytes 0x01 0x02 0x03 give 0x010203 = 66051.
                                        temp4[3] = (byte)0;
                                        temp4[2] = jobHeader[11];
                                        temp4[1] = jobHeader[12];
                                        temp4[0] = jobHeader[13];
                                        // The raw value is first turned into a temperature and
                                        // then converted to the unit chosen for the file. A NaN
                                        // result is later written as an empty cell.
                                        temperature = Calculator.CalculateQSITRTDTemperature(
                                            BitConverter.ToUInt32(temp4, 0));
                                        temperature =
                                            UnitConverter.ConvertTemperatureUnit(temperature,
                                                qsitTemperatureUnit);
                                        // Each header starts a new program step. programStep numbers the
                                        // steps from 1, and the per-step valve state is reset so
                                        // the first following sample logs "Start of program step".
                                        programStep = 1;
                                        lastRetryNumber = 0;
                                        correctValveRetryNumber = 0;
                                        valveMovementFound = true;
                                        currentValveRunTime = 0;
                                        // recordOffset leaves 0 after the header, so all later records go
                                        // through the 8-byte branch.
                                        recordOffset += 192;
                                    }
                                    else
                                    {
                                        // Conversion stops here, but the text file already holds
                                        // the complete header and title rows and is still closed
                                        // normally.
                                        errorMessage = "Invalid job header.";
                                        sErrorNum = "Error 1106: ";
                                        EOF = true;
                                        break;
                                    }
                                }
                                catch (EndOfStreamException e)
                                {
                                    EOF = true;
                                    Console.WriteLine("Error writing data: {0}.", e.GetType().Name);
                                    break;
                                }
                            }
                            else //Continued Job Header or Data
                            {
                                try
                                {
                                    // Zipper data, padding, continued headers and the end marker
                                    // all arrive as 8-byte records.
                                    bytes = binaryReader.ReadBytes(8);

                                    if (bytes.Length != 8)
                                    {
                                        EOF = true;
                                        break;
                                    }
                                }
                                catch (EndOfStreamException e)
                                {
                                    EOF = true;
                                    Console.WriteLine("Error writing data: {0}.", e.GetType().Name);
                                    break;
                                }

                                if (!EOF)
                                {
                                    // A record made entirely of DATA_FF bytes marks the end of
                                    // data, and nothing after it is read.
                                    if (bytes[0] == (byte)MemoryDataIdentifiers.DATA_FF &&
                                        bytes[1] == (byte)MemoryDataIdentifiers.DATA_FF &&
                                        bytes[2] == (byte)MemoryDataIdentifiers.DATA_FF &&
                                        bytes[3] == (byte)MemoryDataIdentifiers.DATA_FF &&
                                        bytes[4] == (byte)MemoryDataIdentifiers.DATA_FF &&
                                        bytes[5] == (byte)MemoryDataIdentifiers.DATA_FF &&
                                        bytes[6] == (byte)MemoryDataIdentifiers.DATA_FF &&
                                        bytes[7] == (byte)MemoryDataIdentifiers.DATA_FF) //End of Data
                                    {
                                        EOF = true;
                                        break;
                                    }

                                    // An all-zero record is treated as padding. The next record is
                                    // checked for a continued header. recordOffset does not advance here,
                                    // and in the Zipper path it is only compared against 0.
                                    if (bytes[0] == (byte)MemoryDataIdentifiers.Data00 &&
                                        bytes[1] == (byte)MemoryDataIdentifiers.Data00 &&
                                        bytes[2] == (byte)MemoryDataIdentifiers.Data00 &&
                                        bytes[3] == (byte)MemoryDataIdentifiers.Data00 &&
                                        bytes[4] == (byte)MemoryDataIdentifiers.Data00 &&
                                        bytes[5] == (byte)MemoryDataIdentifiers.Data00 &&
                                        bytes[6] == (byte)MemoryDataIdentifiers.Data00 &&
                                        bytes[7] == (byte)MemoryDataIdentifiers.Data00) //Garbage Data
                                    {
                                        startOfFile = true;
                                        continue;
                                    }

                                    // A non-zero record that follows padding is dropped unless it
                                    // is a continued header, so exactly one such record is skipped
                                    // after each run of zeros.
                                    if (startOfFile &&
                                        bytes[0] != (byte)MemoryDataIdentifiers.DataJobContinuedHeader) //Garbage Data
                                    {
                                        startOfFile = false;
                                        recordOffset += 8;
                                        continue;
                                    }
                                    else if (bytes[0] == (byte)MemoryDataIdentifiers.DataJobContinuedHeader)
                                        //Continued Job Header
                                    {
                                        // Continued-header layout: byte 0 is the identifier, bytes
                                        // 1 to 4 hold a 32-bit big-endian sample clock, and bytes
                                        // 5 to 7 hold a 24-bit raw temperature.
                                        startOfFile = false;
                                        temp8[7] = (byte)0;
                                        temp8[6] = (byte)0;
                                        temp8[5] = (byte)0;
                                        temp8[4] = (byte)0;
                                        temp8[3] = bytes[1];
                                        temp8[2] = bytes[2];
                                        temp8[1] = bytes[3];
                                        temp8[0] = bytes[4];
                                        ulong tempUsec1m = BitConverter.ToUInt64(temp8, 0);
                                        // A clock that goes backwards is reported, but the
                                        // conversion continues, and the earlier time is adopted
                                        // for the rows that follow.
                                        if (tempUsec1m < usec1m)
                                        {
                                            errorMessage =
                                                "Time jumped.  May be a sign of bad memory or a bad battery.";
                                            sErrorNum = "Error 1107: Memory Error";
                                        }
                                        usec1m = tempUsec1m;
                                        temp4[3] = (byte)0;
                                        temp4[2] = bytes[5];
                                        temp4[1] = bytes[6];
                                        temp4[0] = bytes[7];
                                        temperature = Calculator.CalculateQSITRTDTemperature(
                                            BitConverter.ToUInt32(temp4, 0));
                                        temperature =
                                            UnitConverter.ConvertTemperatureUnit(temperature,
                                                qsitTemperatureUnit);
                                        // Each continued header opens the next program step and
                                        // clears the per-step valve state, just as the first
                                        // header does.
                                        programStep = programStep + 1;
                                        lastRetryNumber = 0;
                                        correctValveRetryNumber = 0;
                                        valveMovementFound = true;
                                        currentValveRunTime = 0;
                                    }
                                    else //Data
                                    {
                                        string valveStatusString = "";
                                        int retryNumber = 0;
                                        double valveCurrent = 0;
                                        // The two samples sit at bytes 0 to 3 and 4 to 7. Each has
                                        // one status byte followed by three current bytes.
                                        for (sampleInRecord = 0; sampleInRecord < 2; sampleInRecord++)
                                        {
                                            // The top two bits (mask 192) hold the valve state: 00
                                            // and 11 both mean Stopped, 10 means Closing and 01
                                            // means Opening.
                                            if ((bytes[4 * sampleInRecord] & 192) == 0)
                                            {
                                                valveStatusString = "Stopped";
                                            }
                                            else if ((bytes[4 * sampleInRecord] & 192) == 192)
                                            {
                                                valveStatusString = "Stopped";
                                            }
                                            else if ((bytes[4 * sampleInRecord] & 192) == 128)
                                            {
                                                valveStatusString = "Closing";
                                            }
                                            else if ((bytes[4 * sampleInRecord] & 192) == 64)
                                            {
                                                valveStatusString = "Opening";
                                            }

                                            // Bits 2 to 5 (mask 60) hold the retry count, from 0
                                            // to 15. For example, status byte 0x5C gives Opening
                                            // with retry 0x1C / 4 = 7.
                                            retryNumber = (bytes[4 * sampleInRecord] & 60) / 4;


                                            // The current is a 24-bit big-endian value scaled so
                                            // that full range maps to 5000. For example, 0x80 0x00
                                            // 0x00 = 8388608 gives 8388608 / 16777216 * 5000 =
                                            // 2500.
                                            temp4[3] = (byte)0;
                                            temp4[2] = bytes[4 * sampleInRecord + 1];
                                            temp4[1] = bytes[4 * sampleInRecord + 2];
                                            temp4[0] = bytes[4 * sampleInRecord + 3];
                                            valveCurrent =
                                                Convert.ToDouble(BitConverter.ToUInt32(temp4, 0)) /
                                                16777216 * 5 * 1000;


                                            // For example, a header clock of 300 gives a first
                                            // sample at 310, which is 31.0 s, and a second at 320,
                                            // which is 32.0 s.
                                            usec1m = usec1m + 10;
                                            timeSpent = Convert.ToDouble(usec1m);
                                            timeSpent = timeSpent / 10;

                                            // The date comes from dv and the clock from tv, each
                                            // advanced separately by the same number of seconds.
                                            // The date therefore rolls over based on dv's own time
                                            // of day, not tv's.
                                            if (qsitTimeColumnUnit == TimeColumn.RealTime |
                                                qsitTimeColumnUnit == TimeColumn.Both)
                                            {
                                                if (qsitDateFormatUnit == DateFormat.MMDDYYYY)
                                                {
                                                    saveFilestream.Write(dv.AddSeconds(timeSpent).ToString("MM/dd/yyyy") + "\t");
                                                }
                                                else if (qsitDateFormatUnit == DateFormat.DDMMYYYY)
                                                {
                                                    saveFilestream.Write(dv.AddSeconds(timeSpent).ToString("dd/MM/yyyy") + "\t");
                                                }
                                                else if (qsitDateFormatUnit == DateFormat.YYYYMMDD)
                                                {
                                                    saveFilestream.Write(dv.AddSeconds(timeSpent).ToString("yyyy/MM/dd") + "\t");
                                                }

                                                saveFilestream.Write(tv.AddSeconds(timeSpent).ToString("HH:mm:ss"));
                                                saveFilestream.Write("\t");
                                            }
                                            if (qsitTimeColumnUnit == TimeColumn.ElapsedTime |
                                                qsitTimeColumnUnit == TimeColumn.Both)
                                            {
                                                // If qsitTimeUnit matches none of the four units,
                                                // the elapsed cell stays empty but its tab is still
                                                // written, so the columns stay aligned.
                                                if (qsitTimeUnit == TimeUnit.SECOND)
                                                {
                                                    saveFilestream.Write(timeSpent.ToString("#0.0"));
                                                }
                                                else if (qsitTimeUnit == TimeUnit.MINUTE)
                                                {
                                                    saveFilestream.Write((timeSpent / 60.0F)
                                                        .ToString("#0.0000"));
                                                }
                                                else if (qsitTimeUnit == TimeUnit.HOUR)
                                                {
                                                    saveFilestream.Write((timeSpent / 3600.0F)
                                                        .ToString("#0.000000"));
                                                }
                                                else if (qsitTimeUnit == TimeUnit.DAY)
                                                {
                                                    saveFilestream.Write((timeSpent / 86400.0F)
                                                        .ToString("#0.00000000"));
                                                }
                                                saveFilestream.Write("\t");
                                            }

                                            // The current is rounded to a whole number, and the
                                            // temperature is the one from the most recent header.
                                            saveFilestream.Write(programStep.ToString("#0"));
                                            saveFilestream.Write("\t");
                                            saveFilestream.Write(valveStatusString);
                                            saveFilestream.Write("\t");
                                            saveFilestream.Write(valveCurrent.ToString("#0"));
                                            saveFilestream.Write("\t");
                                            // A NaN temperature leaves the cell empty so that the
                                            // column count does not change.
                                            if (Double.IsNaN(temperature))
                                            {
                                                saveFilestream.Write("");
                                            }
                                            else
                                            {
                                                saveFilestream.Write(temperature.ToString("#0"));
                                            }
                                            saveFilestream.Write("\t");
                                            saveFilestream.Write(retryNumber.ToString("#0"));
                                            saveFilestream.Write("\t");
                                            // Only the first row after a header takes this branch.
                                            // It records that row's status as the step's starting
                                            // movement and counts one movement.
                                            if (valveMovementFound == true)
                                            {
                                                saveFilestream.Write("Start of program step " + programStep.ToString() + ". ");
                                                valveStatus = valveStatusString;
                                                movements++;
                                            }
                                            valveMovementFound = false;

                                            // correctValveRetryNumber holds the lastRetryNumber
                                            // value saved after the previous row, and headers
                                            // reset both to 0.
                                            if (lastRetryNumber !=
                                                correctValveRetryNumber) // If the trying has changed comment on that.
                                            {
                                                if (lastRetryNumber > qsitMaxValveRetries)
                                                {
                                                    saveFilestream.Write(
                                                        "Stopped due to being above the maximum number of retries.");
                                                }
                                                else
                                                {
                                                    saveFilestream.Write("Start of retry number " +
                                                                         lastRetryNumber.ToString() + ". ");
                                                }
                                            }
                                            else if (lastValveMovement.Equals("Stopped") &
                                                     !valveStatusString.Equals("Stopped") &&
                                                     !valveStatus.Equals(valveStatusString))
                                                //If valve turns off suddenly, comment on that
                                            {
                                                // Reached when the previous row was Stopped, this
                                                // row is moving, and the direction differs from the
                                                // step's first movement. For example, a step that
                                                // starts Opening, stops, and then shows Closing gets
                                                // this comment.
                                                saveFilestream.Write("Backing off valve. ");
                                            }
                                            // | binds tighter than &&, so this reads as Stopped &&
                                            // (previous Opening or Closing). It fires only on the
                                            // first Stopped row after a moving one.
                                            if (valveStatusString.Equals("Stopped") &&
                                                lastValveMovement.Equals("Opening") |
                                                lastValveMovement.Equals("Closing"))
                                                //If valve stopped suddenly, find out why and make a comment on this
                                            {
                                                // The checks run in order, so an over-current
                                                // explanation wins over a run-time one. Both limits
                                                // are compared with values saved from the previous
                                                // row.
                                                if (currentValveMaxCurrent > qsitMaxValveCurrent)
                                                {
                                                    saveFilestream.Write(
                                                        "Valve stopped due to being above the maximum current set point.");
                                                }
                                                else if (currentValveRunTime >= qsitMaxValveTime)
                                                {
                                                    // currentValveRunTime counts rows since the last
                                                    // header, not rows since the valve began moving.
                                                    // With qsitMaxValveTime 30, a stop after 30 rows in
                                                    // the step gets this comment.
                                                    saveFilestream.Write(
                                                        "Valve stopped due to being above the maximum valve time.");
                                                }
                                                else
                                                {
                                                    saveFilestream.Write("Valve stopped. ");
                                                }
                                            }
                                            // Closes the comment cell and the row. The updates
                                            // below then turn this row into the "previous" sample
                                            // for the next one.
                                            saveFilestream.Write("\t");
                                            saveFilestream.Write(saveFilestream.NewLine);
                                            correctValveRetryNumber = lastRetryNumber;
                                            lastValveMovement = valveStatusString;
                                            currentValveMaxCurrent = Convert.ToInt32(valveCurrent);
                                            currentValveRunTime++;
                                        }
                                    }
                                    // recordOffset advances once per 8-byte record, not once per sample.
                                    recordOffset = recordOffset + 8;
                                }
                            }
                        }
                        else
                        {
                            // Non-Zipper dumps use 8-byte records throughout. A header record
                            // appears at every arraysize boundary, and every other record holds
                            // four 2-byte samples.
                            try
                            {
                                bytes = binaryReader.ReadBytes(8);

                                if (bytes.Length != 8)
                                {
                                    EOF = true;
                                    break;
                                }
                            }
                            catch (EndOfStreamException e)
                            {
                                EOF = true;
                                Console.WriteLine("Error writing data: {0}.", e.GetType().Name);
                                break;
                            }

                            if (!EOF)
                            {
                                // A record made entirely of DATA_FF bytes ends the data, even if
                                // it falls on a header boundary.
                                if (bytes[0] == (byte)MemoryDataIdentifiers.DATA_FF &&
                                    bytes[1] == (byte)MemoryDataIdentifiers.DATA_FF &&
                                    bytes[2] == (byte)MemoryDataIdentifiers.DATA_FF &&
                                    bytes[3] == (byte)MemoryDataIdentifiers.DATA_FF &&
                                    bytes[4] == (byte)MemoryDataIdentifiers.DATA_FF &&
                                    bytes[5] == (byte)MemoryDataIdentifiers.DATA_FF &&
                                    bytes[6] == (byte)MemoryDataIdentifiers.DATA_FF &&
                                    bytes[7] == (byte)MemoryDataIdentifiers.DATA_FF) //End of Data
                                {
                                    EOF = true;
                                    break;
                                }

                                // For example, with arraysize 512, headers appear at offsets 0,
                                // 512, 1024 and so on, which is every 64th record. That leaves 63
                                // data records, or 252 samples, per block.
                                if (recordOffset % arraysize == 0)
                                {
                                    // The very first record must be a job header; anything else
                                    // stops the conversion with error 1106.
                                    if (recordOffset == 0)
                                    {
                                        if (bytes[0] == (byte)MemoryDataIdentifiers.DataJobHeader)
                                        {
                                            // Header layout: bytes 1 to 5 hold a 40-bit big-endian
                                            // sample clock. For example, 00 00 00 01 2C gives 300,
                                            // so the first sample lands at 31.0 s.
                                            temp8[7] = (byte)0;
                                            temp8[6] = (byte)0;
                                            temp8[5] = (byte)0;
                                            temp8[4] = bytes[1];
                                            temp8[3] = bytes[2];
                                            temp8[2] = bytes[3];
                                            temp8[1] = bytes[4];
                                            temp8[0] = bytes[5];
                                            usec1m = BitConverter.ToUInt64(temp8, 0);
                                            // Bytes 6 and 7 hold a 16-bit big-endian raw
                                            // temperature, converted once here and reused for
                                            // every sample in the block.
                                            temp2[1] = bytes[6];
                                            temp2[0] = bytes[7];
                                            tempResult =
                                                findTemperatureQSIT(BitConverter.ToUInt16(temp2, 0));
                                            programStep = 1;
                                            lastRetryNumber = 0;
                                            correctValveRetryNumber = 0;
                                            valveMovementFound = true;
                                            currentValveRunTime = 0;
                                        }
                                        else //Invalid Header
                                        {
                                            // Conversion stops, but the header rows already
                                            // written remain in the closed output file.
                                            errorMessage = "Invalid job header.";
                                            sErrorNum = "Error 1106: ";
                                            EOF = true;
                                            break;
                                        }
                                    }
                                    else if (bytes[0] ==
                                             (byte)MemoryDataIdentifiers.DataJobContinuedHeader)
                                        //Continued Job header
                                    {
                                        temp8[7] = (byte)0;
                                        temp8[6] = (byte)0;
                                        temp8[5] = (byte)0;
                                        temp8[4] = bytes[1];
                                        temp8[3] = bytes[2];
                                        temp8[2] = bytes[3];
                                        temp8[1] = bytes[4];
                                        temp8[0] = bytes[5];
                                        ulong tempUsec1m = BitConverter.ToUInt64(temp8, 0);
                                        // A clock that goes backwards sets error 1107 but does not
                                        // stop the conversion. The new, earlier clock is used from
                                        // here on.
                                        if (tempUsec1m < usec1m)
                                        {
                                            errorMessage =
                                                "Time jumped.  May be a sign of bad memory or a bad battery.";
                                            sErrorNum = "Error 1107: Memory Error";
                                        }
                                        usec1m = tempUsec1m;
                                        temp2[1] = bytes[6];
                                        temp2[0] = bytes[7];
                                        tempResult =
                                            findTemperatureQSIT(BitConverter.ToUInt16(temp2, 0));
                                        programStep = programStep + 1;
                                        lastRetryNumber = 0;
                                        correctValveRetryNumber = 0;
                                        valveMovementFound = true;
                                        currentValveRunTime = 0;
                                    }
                                    else //Invalid Continued Header
                                    {
                                        // An unrecognised record at a header boundary sets error
                                        // 1108, but conversion carries on. The record is skipped,
                                        // and the previous step, clock and temperature stay in
                                        // effect.
                                        errorMessage = "Invalid continued job header.";
                                        sErrorNum = "Error 1108: ";
                                    }
                                    // Header records never produce a data row, so the loop moves
                                    // straight on to the next record.
                                    recordOffset = recordOffset + 8;
                                    continue;
                                }

                                
                                string valveStatusString = "";
                                int retryNumber = 0;
                                double valveCurrent = 0;
                                // The four samples sit at byte pairs 0-1, 2-3, 4-5 and 6-7. The
                                // first byte of each pair carries status, retry and the top
                                // current bits.
                                for (sampleInRecord = 0; sampleInRecord < 4; sampleInRecord++)
                                {
                                    if ((bytes[2 * sampleInRecord] & 192) == 0)                        
                                    {
                                        valveStatusString = "Stopped";
                                    }
                                    else if ((bytes[2 * sampleInRecord] & 192) == 192)                       
                                    {
                                        valveStatusString = "Stopped";
                                    }
                                    else if ((bytes[2 * sampleInRecord] & 192) == 128)                        
                                    {
                                        valveStatusString = "Closing";
                                    }
                                    else if ((bytes[2 * sampleInRecord] & 192) == 64)                        
                                    {
                                        valveStatusString = "Opening";
                                    }

                                    // For SMART_QSIT with subToolID 2, a second Stopped row in a
                                    // row is relabelled Done. That row is the last one written.
                                    if (toolID == (byte)ToolID.ToolEProToolIDSMART_QSIT && subToolID == 2 && lastValveMovement == "Stopped" && valveStatusString == "Stopped") //Protrend
                                    {
                                        valveStatusString = "Done";
                                    }
                                        

                                    retryNumber = (bytes[2 * sampleInRecord] & 60) / 4;

                                    // The low two bits of the status byte and the next byte form a
                                    // 10-bit current scaled so that 1024 maps to 5000. For
                                    // example, 0x5D 0x00 gives raw 256, which is 1250, with
                                    // Opening and retry 7.
                                    temp2[1] = Convert.ToByte((bytes[2 * sampleInRecord] & 3));
                                    temp2[0] = bytes[2 * sampleInRecord + 1];
                                    valveCurrent = Convert.ToDouble(BitConverter.ToUInt16(temp2, 0)) /
                                        1024 * 5 * 1000;


                                    // Each sample advances the clock by one second, as in the
                                    // Zipper branch.
                                    usec1m = usec1m + 10;
                                    // The temperature is recomputed from tempResult for every row,
                                    // so a unit change applies consistently to the whole block.
                                    temperature = Convert.ToDouble(tempResult);
                                    temperature = UnitConverter.ConvertTemperatureUnit(temperature,
                                        qsitTemperatureUnit);
                                    timeSpent = Convert.ToDouble(usec1m);
                                    timeSpent = timeSpent / 10;


                                    if (qsitTimeColumnUnit == TimeColumn.RealTime |
                                                qsitTimeColumnUnit == TimeColumn.Both)
                                    {
                                        if (qsitDateFormatUnit == DateFormat.MMDDYYYY)
                                        {
                                            saveFilestream.Write(dv.AddSeconds(timeSpent)
                                                .ToString("MM/dd/yyyy") + "\t");
                                        }
                                        else if (qsitDateFormatUnit == DateFormat.DDMMYYYY)
                                        {
                                            saveFilestream.Write(dv.AddSeconds(timeSpent)
                                                .ToString("dd/MM/yyyy") + "\t");
                                        }
                                        else if (qsitDateFormatUnit == DateFormat.YYYYMMDD)
                                        {
                                            saveFilestream.Write(dv.AddSeconds(timeSpent)
                                                .ToString("yyyy/MM/dd") + "\t");
                                        }

                                        saveFilestream.Write(tv.AddSeconds(timeSpent)
                                            .ToString("HH:mm:ss"));
                                        saveFilestream.Write("\t");
                                    }
                                    if (qsitTimeColumnUnit == TimeColumn.ElapsedTime |
                                        qsitTimeColumnUnit == TimeColumn.Both)
                                    {
                                        if (qsitTimeUnit == TimeUnit.SECOND)
                                        {
                                            saveFilestream.Write(timeSpent.ToString("#0.0"));
                                        }
                                        else if (qsitTimeUnit == TimeUnit.MINUTE)
                                        {
                                            saveFilestream.Write((timeSpent / 60.0F)
                                                .ToString("#0.0000"));
                                        }
                                        else if (qsitTimeUnit == TimeUnit.HOUR)
                                        {
                                            saveFilestream.Write((timeSpent / 3600.0F)
                                                .ToString("#0.000000"));
                                        }
                                        else if (qsitTimeUnit == TimeUnit.DAY)
                                        {
                                            saveFilestream.Write((timeSpent / 86400.0F)
                                                .ToString("#0.00000000"));
                                        }
                                        saveFilestream.Write("\t");
                                    }

                                    saveFilestream.Write(programStep.ToString("#0"));
                                    saveFilestream.Write("\t");
                                    saveFilestream.Write(valveStatusString);
                                    saveFilestream.Write("\t");
                                    saveFilestream.Write(valveCurrent.ToString("#0"));
                                    saveFilestream.Write("\t");
                                    // Unlike the Zipper branch, this branch does not check for
                                    // NaN, so the formatted value is written as is.
                                    saveFilestream.Write(temperature.ToString("#0"));
                                    saveFilestream.Write("\t");
                                    saveFilestream.Write(retryNumber.ToString("#0"));
                                    saveFilestream.Write("\t");
                                    if (valveMovementFound == true)
                                    {
                                        saveFilestream.Write("Start of program step " + programStep.ToString() + ". ");
                                        valveStatus = valveStatusString;
                                        movements++;
                                    }
                                    valveMovementFound = false;

                                    if (lastRetryNumber !=
                                        correctValveRetryNumber) // If the trying has changed comment on that.
                                    {
                                        if (lastRetryNumber > qsitMaxValveRetries)
                                        {
                                            saveFilestream.Write(
                                                "Stopped due to being above the maximum number of retries.");
                                        }
                                        else
                                        {
                                            saveFilestream.Write("Start of retry number " +
                                                                 lastRetryNumber.ToString() + ". ");
                                        }
                                    }
                                    else if (lastValveMovement.Equals("Stopped") &
                                             !valveStatusString.Equals("Stopped") &&
                                             !valveStatus.Equals(valveStatusString) && !valveStatusString.Equals("Done")) // If valve turns off suddenly, comment on that
                                    {
                                        // A Done row never counts as a restart, because that
                                        // status only appears after two Stopped rows and ends the
                                        // output.
                                        saveFilestream.Write("Backing off valve. ");
                                    }
                                    if (valveStatusString.Equals("Stopped") &&
                                        lastValveMovement.Equals("Opening") |
                                        lastValveMovement.Equals("Closing"))
                                        //If valve stopped suddenly, find out why and make a comment on this
                                    {
                                        if (currentValveMaxCurrent > qsitMaxValveCurrent)
                                        {
                                            saveFilestream.Write(
                                                "Valve stopped due to being above the maximum current set point.");
                                        }
                                        else if (currentValveRunTime >= qsitMaxValveTime)
                                        {
                                            saveFilestream.Write(
                                                "Valve stopped due to being above the maximum valve time.");
                                        }
                                        else
                                        {
                                            saveFilestream.Write("Valve stopped. ");
                                        }
                                    }
                                    saveFilestream.Write("\t");
                                    saveFilestream.Write(saveFilestream.NewLine);
                                    correctValveRetryNumber = lastRetryNumber;
                                    lastValveMovement = valveStatusString;
                                    currentValveMaxCurrent = Convert.ToInt32(valveCurrent);
                                    currentValveRunTime++;

                                    // After the "Done" sample is written, both loops end. The sampleInRecord
                                    // assignment is overridden by the break.
                                    if (toolID == (byte)ToolID.ToolEProToolIDSMART_QSIT && subToolID == 2 && valveStatusString == "Done") //Protrend
                                    {
                                        EOF = true;
                                        sampleInRecord = 4;
                                        break;
                                    }
                                }
                                recordOffset = recordOffset + 8;

                            }
                        }
                    }
                    // The writer is closed first so that its buffered rows are flushed to disk.
                    // The reader and its underlying stream are closed after it.
                    saveFilestream.Close();
                    binaryReader.Close();
                    fileStream.Close();
                }
            }

            // timeSpent still holds the elapsed seconds of the last sample row, which callers can
            // use as the duration of the job.
            return timeSpent;
        }
        #endregion

        #region Data Smoothing
        /// <summary>
        /// Passes through to DataSmoothing, so smoothing is initialised by whatever state that call
        /// manages.
        /// </summary>
        public void InitSMARTDataSmoothing()
        {
            DataSmoothing.InitSMARTDataSmoothing();
        }
        #endregion

        #region Look Ahead For
        /// <summary>
        /// Scans a dump to find which accelerometer axes carry data. It also reports the sub-tool
        /// byte and, for sub-type 4, a calibration-mode byte. Any exception sets all three axis
        /// flags to true.
        /// </summary>
        private void LookAheadForAccTriggerMode(string filename, out bool xaccel, out bool yaccel, out bool zaccel, out byte subTool, out byte calMode)
        {
            // include is never changed, so each true && include below is simply true.
            bool include = true;
            xaccel = false;
            yaccel = false;
            zaccel = false;
            // 0xFF is left in subTool and calMode when the file is empty and the loop never runs;
            // calMode also keeps 0xFF unless the sub-type is 4.
            subTool = 0xFF;
            calMode = 0xFF;
            bool toolFound = false;
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Open))//open file
                {
                    using (BinaryReader binaryReader = new BinaryReader(fs))//open file to read
                    {
                        // The chunk size is a multiple of 8, so 8-byte records never straddle two
                        // chunks.
                        int arraysize = 8192;
                        byte[] bytes = new byte[arraysize];
                        long eofpos = 0;
                        int state = 0;

                        // eofpos advances by 8 for each record examined, and the scan ends once it
                        // reaches the stream length.
                        while (eofpos < binaryReader.BaseStream.Length)
                        {
                            int dataread = binaryReader.Read(bytes, 0, arraysize);
                            // The sub-tool comes from byte 2 of the first chunk only; later chunks
                            // keep that value.
                            if (!toolFound)
                            {
                                subTool = bytes[2];
                                toolFound = true;
                            }
                            if (toolFound)
                            {
                                // Sub-types 3 and 4 return before any record is scanned, so all
                                // three axis flags stay false for them.
                                if (subTool == (byte)PressureSubToolType.ToolEProPressureSubToolType3 || subTool == (byte)PressureSubToolType.ToolEProPressureSubToolType4)
                                {
                                    if (subTool == (byte)PressureSubToolType.ToolEProPressureSubToolType4)
                                        calMode = bytes[6];
                                    return;
                                }
                            }
                            int j = 0;
                            while (j < arraysize && j < dataread)
                            {

                                // A three-state scan: state 0 waits for an all-zero record, state
                                // 1 waits for the first non-zero record after it and reads its
                                // unit code, and state 2 skips one record before returning to
                                // state 0.
                                switch (state)
                                {
                                    case 0:
                                        if (bytes[j] == 0 && bytes[j + 1] == 0 && bytes[j + 2] == 0 && bytes[j + 3] == 0 &&
                                            bytes[j + 4] == 0 && bytes[j + 5] == 0 && bytes[j + 6] == 0 &&
                                            bytes[j + 7] == 0)
                                        {
                                            state = 1;
                                        }
                                        break;
                                    case 1:
                                        if (bytes[j] != 0 || bytes[j + 1] != 0 || bytes[j + 2] != 0 || bytes[j + 3] != 0 ||
                                            bytes[j + 4] != 0 || bytes[j + 5] != 0 || bytes[j + 6] != 0 ||
                                            bytes[j + 7] != 0)
                                        {
                                            state = 2;
                                            // Byte 7 of the first non-zero record after a zero run
                                            // is read as a unit code, and only some codes mark an
                                            // axis.
                                            switch (bytes[j + 7])
                                            {
                                                case (byte)UnitValues.CurrentUnits:
                                                    break;
                                                case (byte)UnitValues.TemperatureUnits:
                                                    break;
                                                case (byte)UnitValues.RateOfChangeUnits:
                                                    break;
                                                case (byte)UnitValues.NoUnits:
                                                    break;
                                                case (byte)UnitValues.PercentUnits:
                                                case (byte)UnitValues.RateOfChangePercentageUnits:
                                                    // Percent or percent-rate units mark all three axes.
                                                    // Flags are only ever set to true, so one match
                                                    // anywhere in the file is enough.
                                                    xaccel = true && include;
                                                    yaccel = true && include;
                                                    zaccel = true && include;
                                                    break;
                                                case (byte)UnitValues.DistUnits:
                                                    // Distance units mark only the X axis.
                                                    xaccel = true && include;
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }
                                        break;
                                    case 2:
                                        // The record right after a unit record is never tested,
                                        // not even for zeros, and the scan goes back to waiting
                                        // for a zero run.
                                        state = 0;
                                        break;
                                }
                                j = j + 8;
                                eofpos = eofpos + 8;
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any read failure, including a missing file, treats all three axes as present.
                xaccel = true;
                yaccel = true;
                zaccel = true;
            }
        }

        /// <summary>
        /// Reads the calibration block from a dump's first 512 bytes. Returns false and keeps the
        /// defaults (null serial, today's date, -1 limits) if the file is shorter or any step
        /// throws.
        /// </summary>
        public bool LookAheadForQuartzCalibration(string filename, out string serialNum, out DateTime calDT, out int pressMax, out int tempMax)
        {
            serialNum = null;
            calDT = DateTime.Today;
            pressMax = -1;
            tempMax = -1;
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Open))//open file
                {
                    using (BinaryReader binaryReader = new BinaryReader(fs))//open file to read
                    {
                        int headerSize = 512;
                        byte[] dataByte = new byte[headerSize];
                        if (binaryReader.Read(dataByte, 0, headerSize) != headerSize)
                            return false;
                        int loc = 0;
                        // The calibration block starts at byte 192, after a 64-byte and a 128-byte
                        // section, and is 256 bytes long, so the header must hold at least 448
                        // bytes.
                        loc = loc + 64;
                        loc = loc + 128;
                        QuartzdyneCalibration quartzdyneCalibration = new QuartzdyneCalibration(new SingleFloatingPointConverter(), new SingleFloatingPointConverter());
                        byte[] quartzHeader = new byte[256];
                        Array.Copy(dataByte, loc, quartzHeader, 0, 256);
                        // The parsed serial number, date and pressure and temperature maxima are
                        // read back from the calibration object's fields.
                        quartzdyneCalibration.ReadQuartzBytes(quartzHeader);
                        serialNum = quartzdyneCalibration.sn;
                        calDT = quartzdyneCalibration.date;
                        pressMax = quartzdyneCalibration.pmax;
                        tempMax = quartzdyneCalibration.tmax;
                        return true;
                    }
                }
            }
            catch
            {
                // Any failure, including a missing file or an exception from the parser, is
                // reported as false.
                return false;
            }
        }

        /// <summary>
        /// Returns true when either byte 61 or byte 71 of the first 192 bytes equals the
        /// inclinometer calibration state. A short file or any exception returns false.
        /// </summary>
        public bool LookAheadForMemoryInclMode(string filename)
        {
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Open))//open file
                {
                    using (BinaryReader binaryReader = new BinaryReader(fs))//open file to read
                    {
                        int headerSize = 192;
                        byte[] dataByte = new byte[headerSize];
                        if (binaryReader.Read(dataByte, 0, headerSize) != headerSize)
                            return false;
                        if ((dataByte[61] == (byte)CommStates.InclinometerCalibrationMode) || (dataByte[71] == (byte)CommStates.InclinometerCalibrationMode))
                            return true;
                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reports vibration mode by checking one header byte for a value other than DATA_FF. As a
        /// side effect it sets the subToolID field from byte 6, so it must run before anything that
        /// depends on subToolID.
        /// </summary>
        public bool LookAheadForMemoryVibMode(string filename)
        {
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Open))//open file
                {
                    using (BinaryReader binaryReader = new BinaryReader(fs))//open file to read
                    {
                        int headerSize = 64;
                        byte[] dataByte = new byte[headerSize];
                        if (binaryReader.Read(dataByte, 0, headerSize) != headerSize)
                            return false;
                        // The enum value is used as a byte offset into the 64-byte header. An
                        // offset past 63 throws IndexOutOfRangeException, which the catch turns
                        // into false.
                        byte sample = (byte)CommStates.IfmSampleMode;
                        // subToolID is changed even when the method later returns false, but not
                        // when the file is shorter than 64 bytes.
                        subToolID = dataByte[6];
                        if (subToolID == (byte)PressureSubToolType.ToolEProPressureSubToolType3)
                            sample = (byte)CommStates.VibrationConfigG;
                        if (dataByte[sample] != (byte)MemoryDataIdentifiers.DATA_FF)
                            return true;
                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// subToolId is left unchanged whenever the method returns false, including for a short
        /// file or a failed open.
        /// </summary>
        public bool LookAheadForMemoryBurstMode(string filename, ref byte subToolId)
        {
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Open))//open file
                {
                    using (BinaryReader binaryReader = new BinaryReader(fs))//open file to read
                    {
                        int headerSize = 64;
                        byte[] dataByte = new byte[headerSize];
                        if (binaryReader.Read(dataByte, 0, headerSize) != headerSize)
                            return false;

                        // Burst mode needs the burst-frequency tool ID at byte 5, sub-type 5 or 6
                        // at byte 6, and an erased byte 14. The matching sub-type is returned in
                        // the subToolId parameter.
                        if (dataByte[5] == (byte)ToolID.ToolEProPressureBurstFreq && dataByte[6] == (byte)PressureSubToolType.ToolEProPressureSubToolType5 && dataByte[14] == 0xff)
                        {
                            subToolId = (byte)PressureSubToolType.ToolEProPressureSubToolType5;
                            return true;
                        }

                        if (dataByte[5] == (byte)ToolID.ToolEProPressureBurstFreq && dataByte[6] == (byte)PressureSubToolType.ToolEProPressureSubToolType6 && dataByte[14] == 0xff)
                        {
                            subToolId = (byte)PressureSubToolType.ToolEProPressureSubToolType6;
                            return true;
                        }

                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns 1 for bottle-face sub-type 0, 2 for the tube sub-type 1, and 0 for any other
        /// tool or sub-type. A short file or any exception also returns 1, the same as sub-type 0.
        /// </summary>
        public byte LookAheadForBLTSubTool(string filename)
        {
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Open))//open file
                {
                    using (BinaryReader binaryReader = new BinaryReader(fs))//open file to read
                    {
                        int headerSize = 64;
                        byte[] dataByte = new byte[headerSize];
                        if (binaryReader.Read(dataByte, 0, headerSize) != headerSize)
                            return 1;

                        if (dataByte[1] == (byte)ToolID.BottleFaceID && dataByte[2] == (byte)BottleFaceSubToolType.BottleFaceSubToolType0)
                            return 1;

                        if (dataByte[1] == (byte)ToolID.BottleFaceID && dataByte[2] == (byte)BottleFaceSubToolType.BottleFaceTubeSubToolType1)
                            return 2;

                        return 0;
                    }
                }
            }
            catch
            {
                return 1;
            }
        }

        /// <summary>
        /// Returns false only for sub-type 3 or 4 dumps whose byte 2 is 0x55, and then sets
        /// loggerCalMode to true. A short file or an exception returns true and leaves the fields
        /// unchanged.
        /// </summary>
        private bool LookAheadForLoggerMode(string filename)
        {
            bool logger = true;
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Open))//open file
                {
                    using (BinaryReader binaryReader = new BinaryReader(fs))//open file to read
                    {
                        int headerSize = 5;
                        byte[] dataByte = new byte[headerSize];
                        if (binaryReader.Read(dataByte, 0, headerSize) != headerSize)
                            return logger;
                        // Byte 3 of the file overrides the subToolID field when it names sub-type
                        // 3 or 4, and other values leave the field as it was.
                        if (dataByte[3] == (byte)PressureSubToolType.ToolEProPressureSubToolType3 && subToolID != (byte)PressureSubToolType.ToolEProPressureSubToolType3)
                            subToolID = (byte)PressureSubToolType.ToolEProPressureSubToolType3;
                        if (dataByte[3] == (byte)PressureSubToolType.ToolEProPressureSubToolType4 && subToolID != (byte)PressureSubToolType.ToolEProPressureSubToolType4)
                            subToolID = (byte)PressureSubToolType.ToolEProPressureSubToolType4;

                        if (subToolID == (byte)PressureSubToolType.ToolEProPressureSubToolType3 || subToolID == (byte)PressureSubToolType.ToolEProPressureSubToolType4)
                        {
                            // loggerCalMode is written only on this sub-type 3/4 path. For any
                            // other sub-type it keeps its previous value.
                            if (dataByte[2] == 0x55)
                            {
                                loggerCalMode = true;
                                logger = false;
                            }
                            else
                            {
                                loggerCalMode = false;
                                logger = true;
                            }
                        }
                        else
                        {
                            logger = true;
                        }
                    }
                }
                return logger;
            }
            catch
            {
                return logger;
            }
        }

        /// <summary>
        /// Reads two 10-byte serial-number strings, at offsets 264 and 520, from the first 544
        /// bytes. Returns false with empty strings if the file is shorter or cannot be opened.
        /// </summary>
        private bool LookAheadSmartSensorSerialNumbers(string filename, out string sn_int, out string sn_ext)
        {
            sn_int = "";
            sn_ext = "";
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Open))//open file
                {
                    using (BinaryReader binaryReader = new BinaryReader(fs))//open file to read
                    {
                        byte[] dataByte = new byte[544];
                        if (binaryReader.Read(dataByte, 0, 544) != 544)
                            return false;
                        sn_int = ByteUtilities.GetString(dataByte, 264, 10);
                        sn_ext = ByteUtilities.GetString(dataByte, 520, 10);
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region Write Date Time
        /// <summary>
        /// Writes the time columns for one sample through GetDelimitedString, using the
        /// timeColumnUnit, dateFormatUnit and timeUnit fields. A null writer writes nothing.
        /// </summary>
        private void writeDateTime(double dSampleTime, DateTime dv, DateTime tv, TextWriter tw)
        {
            if (tw == null)
                return;

            // checkTenthOfSecond runs with each sample time until isTenthOfSecond becomes true,
            // and then it is no longer called.
            if (!isTenthOfSecond)
                checkTenthOfSecond(dSampleTime);

            // As in the converter, the date comes from dv and the clock from tv, each advanced by
            // the same number of seconds. The clock format comes from RealTimeColumnFormat rather
            // than a fixed pattern.
            if (timeColumnUnit == TimeColumn.RealTime || timeColumnUnit == TimeColumn.Both)
            {
                if (dateFormatUnit == DateFormat.MMDDYYYY)
                    tw.Write(GetDelimitedString(dv.AddSeconds(dSampleTime).ToString("MM/dd/yyyy")));
                else if (dateFormatUnit == DateFormat.DDMMYYYY)
                    tw.Write(GetDelimitedString(dv.AddSeconds(dSampleTime).ToString("dd/MM/yyyy")));
                else if (dateFormatUnit == DateFormat.YYYYMMDD)
                    tw.Write(GetDelimitedString(dv.AddSeconds(dSampleTime).ToString("yyyy/MM/dd")));

                tw.Write(GetDelimitedString(tv.AddSeconds(dSampleTime).ToString(RealTimeColumnFormat)));
            }

            // The elapsed value is divided for the chosen unit. For example, 5400 s is written as
            // 90.0000 minutes or 1.500000 hours, and a unit matching none of the four writes no
            // cell.
            if (timeColumnUnit == TimeColumn.ElapsedTime || timeColumnUnit == TimeColumn.Both)
            {
                if (timeUnit == TimeUnit.SECOND)
                    tw.Write(GetDelimitedString(dSampleTime.ToString("#0.0")));
                else if (timeUnit == TimeUnit.MINUTE)
                    tw.Write(GetDelimitedString((dSampleTime / 60).ToString("#0.0000")));
                else if (timeUnit == TimeUnit.HOUR)
                    tw.Write(GetDelimitedString((dSampleTime / 3600).ToString("#0.000000")));
                else if (timeUnit == TimeUnit.DAY)
                    tw.Write(GetDelimitedString((dSampleTime / 86400).ToString("#0.00000000")));
            }
        }

        #endregion
    }
}
