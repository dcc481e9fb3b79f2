/*
 * Turns a logger's raw binary records into delimited text rows, each holding a timestamp and
 * either raw counts or converted pressure (and temperature in fast mode). handleFastSamplingBytes
 * decodes one fast-sampling block into rows and returns the last timestamp it wrote.
 * c3RemoveHeaderandReturnActualBytes removes an 8-byte record header from a buffer.
 * convertBurstFile reads a burst file as data, pretrigger and settings sections and writes the
 * pretrigger rows before the data rows, raising progress events as it goes. It reads the progress
 * fields stored in UI by the two setters, and it fills the static Calc fields before any pressure
 * is computed. When both of its flags are set, it passes the converted pressures through
 * FilterBurstData and writes a second file.
 */
using Mercury.Lib.HighLevel.Calibration;
using System;
using System.Collections.Generic;
using System.IO;
using SharedLibs;
using SharedLibs.Conversions;
using System.Linq;

namespace Mercury.Lib.HighLevel.Conversion
{
    public partial class FileConverter
    {
        //Handle all sector traversal issue and fast DeploymentMode at one single place
        private double handleFastSamplingBytes(byte[] readBytes, bool sectorheader,
            ulong sampleTime, //sampleTime from previous datablock or previous sector, or 0 if no previous data block
            DateTime dv, DateTime tv, StreamWriter sw, bool countsRealFlag, string pFormat, string tFormat, bool writeNaN, ref int nsamples, ref double maxp, ref double maxt)
        {
            // A block counts as empty when every byte is 0xFF, or when every byte from index 13 to
            // the end is 0x00. The test starts at 13 even for layouts whose samples begin at 11.
            if (ByteUtilities.Is0xFFBytes(readBytes, 0, readBytes.Length)
                || ByteUtilities.Is0x00Bytes(readBytes, 13, (readBytes.Length - 13)))
            {
                // The incoming time is returned widened to double. No rows are written and
                // nsamples is left unchanged.
                return sampleTime;
            }

            ulong uTicksBuf;//timer ticks 
            FastSamplingMode samplerate = FastSamplingMode.HZ470;
            uint exponent; //4th byte of the first three-byte items, after 10bits uPbase.
            ulong finalBaseTicks;//sample time of the datablock,  = Trigger time + uTicksBuf
            // The two layouts keep the rate code and the base ticks at different offsets. A sector
            // header has the rate code in bytes 1–2 and a 24-bit base in bytes 3–5. A data block
            // has a 32-bit base in bytes 0–3 and the rate code in bytes 4–5.
            if (sectorheader)
            {
                //sector header data
                uTicksBuf = (((ulong)readBytes[1]) << 8) + readBytes[2];
                // Only the codes 65530–65534 pick a slower or explicit rate. Every other value,
                // including ordinary tick counts, falls back to 470 Hz.
                switch (uTicksBuf)
                {
                    case 65530:
                        samplerate = FastSamplingMode.HZ33;
                        break;
                    case 65531:
                        samplerate = FastSamplingMode.HZ62;
                        break;
                    case 65532:
                        samplerate = FastSamplingMode.HZ123;
                        break;
                    case 65533:
                        samplerate = FastSamplingMode.HZ242;
                        break;
                    case 65534:
                        samplerate = FastSamplingMode.HZ470;
                        break;
                    default:
                        samplerate = FastSamplingMode.HZ470;
                        break;
                }

                Byte[] buffer = new Byte[8];
                buffer[7] = 0;
                buffer[6] = 0;
                buffer[5] = 0;
                buffer[4] = 0;
                buffer[3] = 0;
                buffer[2] = readBytes[3];
                buffer[1] = readBytes[4];
                buffer[0] = readBytes[5];
                // The base is read big-endian: bytes 0x01,0x02,0x03 give 0x010203 = 66051. A
                // 24-bit field wraps, so the loop below adds 2^24 = 16777216 until the base is at
                // least the previous time. For example, a previous time of 20,000,000 and a field
                // value of 5,000,000 give 21,777,216.
                finalBaseTicks = BitConverter.ToUInt64(buffer, 0);
                //ensure sampleTime no less than settime no matter observed or not
                while (finalBaseTicks < sampleTime)
                    finalBaseTicks += (ulong)0x1000 * 0x1000;
            }
            else
            {
                //datablock read the first 64
                uTicksBuf = (((ulong)readBytes[4]) << 8) + readBytes[5];
                switch (uTicksBuf)
                {
                    case 65530:
                        samplerate = FastSamplingMode.HZ33;
                        break;
                    case 65531:
                        samplerate = FastSamplingMode.HZ62;
                        break;
                    case 65532:
                        samplerate = FastSamplingMode.HZ123;
                        break;
                    case 65533:
                        samplerate = FastSamplingMode.HZ242;
                        break;
                    case 65534:
                        samplerate = FastSamplingMode.HZ470;
                        break;
                    default:
                        samplerate = FastSamplingMode.HZ470;
                        break;
                }

                Byte[] buffer = new Byte[8];
                buffer[7] = 0;
                buffer[6] = 0;
                buffer[5] = 0;
                buffer[4] = 0;
                buffer[3] = readBytes[0];
                buffer[2] = readBytes[1];
                buffer[1] = readBytes[2];
                buffer[0] = readBytes[3];
                // The data-block base is a full 32-bit big-endian value and gets no rollover
                // adjustment against sampleTime.
                finalBaseTicks = BitConverter.ToUInt64(buffer, 0);
            }

            double sampleTimeTicksDouble;
            // A 16-bit big-endian sub-tick counter. It refines the base time below.
            UInt32 sampleTimeInTicks = ((UInt32)readBytes[6]) * 256 + (UInt32)readBytes[7];
            Byte[] tmp = new Byte[4];
            tmp[3] = 0;
            tmp[2] = readBytes[8];
            tmp[1] = readBytes[9];
            tmp[0] = readBytes[10];
            // The exponent is the 24-bit big-endian value in bytes 8–10. It is written as-is in
            // counts mode and passed to both calibration calls in real mode.
            exponent = BitConverter.ToUInt32(tmp, 0);
            // An odd exponent adds 5 base ticks, which becomes +0.5 after the division by 10
            // below.
            if (exponent % 2 == 1)
            {
                finalBaseTicks = finalBaseTicks + 5;
            }
            sampleTimeTicksDouble = Convert.ToDouble(finalBaseTicks);
            // Base ticks are scaled down by 10. For example, 1000 ticks become 100.0.
            sampleTimeTicksDouble = sampleTimeTicksDouble / 10;

            // A counter below 7936 is treated as wrapped. It gets 7936 added and half a unit added
            // to the time, so the unsigned subtraction below can never go negative. For example,
            // with a counter of 100 and base 100.0, the counter becomes 8036, the time becomes
            // 100.5, and the next line adds 100/57600·0.5 ≈ 0.000868.
            if ((sampleTimeInTicks) < 7936)
            {
                sampleTimeInTicks = sampleTimeInTicks + 7936;
                sampleTimeTicksDouble = sampleTimeTicksDouble + 0.5;
            }
            // Each counter step above 7936 adds 0.5/57600 of a unit.
            sampleTimeTicksDouble = sampleTimeTicksDouble + (sampleTimeInTicks - 7936) / 57600.0 * 0.5;
            
            // The optional NaN row marks the block's base time before any samples, so a gap shows
            // up in the output.
            if (writeNaN == true)
            {
                // Below is for NaN at base-time 
                writeDateTime(sampleTimeTicksDouble, dv, tv, sw, 6);
                sw.Write(GetDelimitedString("NaN"));
                sw.Write("NaN");
                sw.Write(sw.NewLine);
            }

            // This is the interval between samples, the reciprocal of the decoded rate. The 33 Hz
            // code uses 33.2 rather than 33.
            double timeGap = 1 / 470.0;
            if (samplerate == FastSamplingMode.HZ470)
                timeGap = 1 / 470.0;
            else if (samplerate == FastSamplingMode.HZ242)
                timeGap = 1 / 242.0;
            else if (samplerate == FastSamplingMode.HZ123)
                timeGap = 1 / 123.0;
            else if (samplerate == FastSamplingMode.HZ62)
                timeGap = 1 / 62.0;
            else if (samplerate == FastSamplingMode.HZ33)
                timeGap = 1 / 33.2;

            int sDataStart = 11;

            // For sub-tool IDs 13, 17 and 18, samples start two bytes later, at offset 13 instead
            // of 11.
            if ((subToolID == 13) || (subToolID == 17) || (subToolID == 18))
            {
                sDataStart = 13;
            }

            // Each sample is 3 bytes. Offset 11 with 64 samples covers 203 bytes, and offset 13
            // with 42 samples covers 139 bytes.
            for (int i = sDataStart; i < readBytes.Length; i = i + 3)
            {
                // The time is advanced before the row is written, so the first sample lands one
                // interval after the base time rather than on it.
                sampleTimeTicksDouble = sampleTimeTicksDouble + timeGap;
                uint i32Counts;
                tmp[3] = 0;
                tmp[2] = readBytes[i];
                tmp[1] = readBytes[i + 1];
                tmp[0] = readBytes[i + 2];
                // Counts are a 24-bit big-endian value built in the reused 4-byte buffer. Its top
                // byte is cleared each pass.
                i32Counts = BitConverter.ToUInt32(tmp, 0);
                // Counts mode writes the raw counts and the block exponent unchanged, and leaves
                // maxp and maxt untouched.
                if (!countsRealFlag)
                {
                    writeDateTime(sampleTimeTicksDouble, dv, tv, sw, 6);
                    sw.Write(GetDelimitedString(Convert.ToString(i32Counts)));
                    sw.Write(Convert.ToString(exponent));
                    sw.Write(sw.NewLine);
                }
                else
                {
                    double pressure;
                    // Pressure and temperature are both derived from the same counts and exponent,
                    // then converted to the unit fields pressureUnit and temperatureUnit.
                    pressure = Calc.calcPres(i32Counts, exponent);
                    double temp = Calc.calcTemp(i32Counts, exponent);
                    pressure = UnitConverter.ConvertPressureUnit(pressure,pressureUnit);
                    temp = UnitConverter.ConvertTemperatureUnit(temp, temperatureUnit);

                    writeDateTime(sampleTimeTicksDouble, dv, tv, sw, 6);
                    sw.Write(GetDelimitedString(pressure.ToString(pFormat)));
                    sw.Write(temp.ToString(tFormat));
                    sw.Write(sw.NewLine);

                    // The running maxima are carried across calls through the ref parameters and
                    // are only updated in real mode.
                    maxp = Math.Max(maxp, pressure);
                    maxt = Math.Max(maxt, temp);
                }
            }  //For byte by byte

            // The sample total grows by a fixed 42 or 64 for the sub-tool ID, not by the number of
            // loop iterations.
            if ((subToolID == 13) || (subToolID == 17) || (subToolID == 18))
            {
                nsamples = nsamples + 42;
            }
            else
            {
                nsamples = nsamples + 64;
            }
            // This is the timestamp of the last row written, in the scaled units passed to
            // writeDateTime.
            return sampleTimeTicksDouble;
        }

        /// <summary>
        /// Searches for an 8-byte record header that begins with 0x66 and has 0x00 at its eighth
        /// byte. If one is found, a copy without those 8 bytes is returned.
        /// </summary>
        private byte[] c3RemoveHeaderandReturnActualBytes(byte[] readBytes)
        {
            bool C3RecordStartFromHere = false;
            int C3RecordStartFromReadBytesIndex = 0;
            List<byte> lstBytes = new List<byte>();
            // Without an early break, the last match in the buffer wins. The loop stops 8 bytes
            // before the end, so buffers shorter than 8 bytes return unchanged.
            for (int i = 0; i < readBytes.Length - 7; i++)
            {
                if (readBytes[i] == 0x66 && readBytes[i + 7] == 0x00)
                {
                    C3RecordStartFromReadBytesIndex = i;
                    C3RecordStartFromHere = true;
                    // A match is taken at once when c3byteCount plus its index equals 65536. For
                    // example, c3byteCount 65000 and index 536 qualify.
                    if (c3byteCount + C3RecordStartFromReadBytesIndex == 65536)
                    {
                        break;
                    }
                }
            }

            //checked with actual data file, find C3 record header
            if (C3RecordStartFromHere)
            {
                // This records how many bytes run from the header start to the end of the buffer.
                // For example, a 512-byte buffer with a header at 100 gives 412.
                c3HeaderContainCount = readBytes.Length - C3RecordStartFromReadBytesIndex;
                for (int i = 0; i < readBytes.Length; i++)
                {
                    // Indices from the header start up to seven past it are skipped. In the
                    // 512-byte example, the result is 504 bytes with 100–107 removed.
                    if(! (i >= C3RecordStartFromReadBytesIndex && i < C3RecordStartFromReadBytesIndex + 8))
                    {
                        lstBytes.Add(readBytes[i]);
                    }
                }

                //this is the real byte that's good for conversion
                return lstBytes.ToArray();
            }
            // With no header found, the original array itself is returned, not a copy.
            return readBytes;
        }

        #region Fast File Conversion

        /// <summary>
        /// The stored factor scales the byte position into the progress value raised by
        /// convertBurstFile.
        /// </summary>
        public void SetProgressBarIncrementValue(double gpBarIncrementConvert)
        {
                UI.gpBarIncrementConvert = gpBarIncrementConvert;

        }

        /// <summary>
        /// The stored offset is added to byte positions both in the progress throttle test and in
        /// the progress value.
        /// </summary>
        public void SetProgressBarValue(double gpBarOffset)
        {
                UI.gpBarOffset = gpBarOffset;
        }

        /// <summary>
        /// A burst file is handled only when it is exactly 1048576 bytes: 1039360 data bytes, then
        /// 8192 pretrigger bytes, then 1024 settings bytes. Returns the highest pressure written,
        /// Double.MinValue if none, and NaN if the input file does not exist or the conversion fails.
        /// </summary>
        public double convertBurstFile(bool countsRealFlag,
            string openFilename, string saveFilename,
            DateTime dv, DateTime tv, int byteCount, int burstByteCount, PressureUnit pressureUnit, string pFormat)
        {
            // Double.MinValue stays as the result when no pressure is computed, such as in counts
            // mode.
            double maxp = Double.MinValue;

            // The section sizes add up to the expected file length: 1039360 + 8192 + 1024 =
            // 1048576.
            byte[] dataArray = new byte[1039360];
            byte[] pretrig = new byte[8192];
            byte[] settings = new byte[1024];
            UInt32 i16Counts = 0;
            UInt32 totalBytesConverted = 0;

            int oldProgress = 0;

            bool convertBurst = false;

            List<double> convertedSampleTimes = new List<double>();
            List<double> convertedPressureValues = new List<double>();

            try
            {
                FileInfo fileOpenInfo = new FileInfo(openFilename);
                if (!fileOpenInfo.Exists) return double.NaN;

                using (FileStream inStream = new FileStream(openFilename, FileMode.Open))
                {
                    using (BinaryReader bReader = new BinaryReader(inStream))
                    {
                        using (FileStream stream = new FileStream(saveFilename, FileMode.Create))
                        {
                            using (BufferedStream bufferedStream = new BufferedStream(stream))
                            {
                                using (StreamWriter sWriter = new StreamWriter(bufferedStream))
                                {
                                    // The static calculator must be set up before calcBurstPres is
                                    // called in either loop, because both loops share it.
                                    Calc.Calibration = this.Calibration;
                                    Calc.atmosphericCorrection = this.UI.atmosphericCorrection;
                                    Calc.toolID = toolID;
                                    Calc.subToolID = subToolID;
                                    Calc.maximumCalibrationPressure = UI.maximumCalibrationPressure;

                                    // Only a file of exactly this length gets the header and has
                                    // its three sections read in file order: data, pretrigger,
                                    // then settings.
                                    if (inStream.Length == 1048576)
                                    {
                                        //write the header common between both 
                                        WriteBurstHeader(sWriter, UI.SerialNumber, (int)timeUnit, (int)dateFormatUnit,
                                            dv, tv, (int)timeColumnUnit, pressureUnit, countsRealFlag, timeUnit.GetTimeUnitString());

                                        bReader.Read(dataArray, 0, 1039360);
                                        bReader.Read(pretrig, 0, 8192);
                                        bReader.Read(settings, 0, 1024);
                                    }

                                    //initialize d_actualbasesamplenumber
                                    //this is the sample time of the first sample in dataarray, in microsend
                                    double d_actualbasesamplenumber = ((((long)settings[9] << 32) + ((long)settings[10] << 24) +
                                        (settings[11] << 16) + ((settings[12] << 8))) + settings[13]) / 10.0;

                                    //the base sample time, which we will build off of as we convert, in microseconds
                                    double basesamplenumber = d_actualbasesamplenumber;
                                    // The base time comes from settings bytes 9–13 read as a
                                    // 40-bit big-endian value divided by 10. Pretrigger samples
                                    // are spaced 0.0001 apart, and the base is pulled back by 4096
                                    // of them, which is 0.4096. If all 4096 pretrigger pairs hold
                                    // samples, the last one lands exactly on the base. For
                                    // example, a base of 25.6 starts the pretrigger at 25.1904.
                                    double burstsamplesperSECOND = 0.0001;
                                    d_actualbasesamplenumber = d_actualbasesamplenumber - (4096 * burstsamplesperSECOND);
                                    double i32tempsamplestep = 0;
                                    // A 24-bit big-endian value from settings bytes 6–8. Every
                                    // burst pressure calculation uses it together with the counts.
                                    UInt32 i32tmpBst = (((UInt32)settings[6]) << 16) + (((UInt32)settings[7]) << 8) + settings[8];

                                    //check the DIP switch value
                                    if (settings[34] == 0)
                                    {
                                        // Settings byte 34 chooses the data spacing. A value of 0
                                        // gives 1/32000 between samples, and anything else gives
                                        // 1/16000. The 519680 data samples therefore span 16.24 or
                                        // 32.48 units.
                                        i32tempsamplestep = 1 / 32.0 / 1000;
                                    }
                                    else
                                    {
                                        i32tempsamplestep = 1 / 16.0 / 1000;
                                    }


                                    int indexCounter = 0;
                                    byte[] tmpSet = new Byte[2];
                                    // Pretrigger samples are 16-bit big-endian pairs. The buffer
                                    // length is even, so indexCounter + 1 stays in range.
                                    while (indexCounter < pretrig.Length)
                                    {
                                        // An 0xFF 0xFF pair is skipped without writing a row or
                                        // advancing the time, so only real samples use up the
                                        // 0.4096 back-off.
                                        if (pretrig[indexCounter] == 0xFF && pretrig[indexCounter + 1] == 0xFF)
                                        {
                                            indexCounter = indexCounter + 2; //advance 2 bytes
                                        }
                                        else
                                        {
                                            tmpSet[1] = pretrig[indexCounter];
                                            tmpSet[0] = pretrig[indexCounter + 1];
                                            indexCounter = indexCounter + 2;
                                            d_actualbasesamplenumber = d_actualbasesamplenumber + burstsamplesperSECOND;
                                            i16Counts = BitConverter.ToUInt16(tmpSet, 0);

                                            //actual time of the converted sample

                                            double sampleTime = d_actualbasesamplenumber + dLastSampleTime;
                                            totalBytesConverted += 2;
                                            // Progress is only computed while the running byte
                                            // position mod 8192 is below 192. Since the position
                                            // moves 2 bytes per sample, this samples about 96 of
                                            // every 4096 samples. The event fires only when the
                                            // integer progress changes.
                                            if (((int)UI.gpBarOffset + byteCount + totalBytesConverted) % 8192 < 8192 - 8000)
                                            {
                                                int newProgress = (int)((UI.gpBarOffset + byteCount + burstByteCount + totalBytesConverted) * UI.gpBarIncrementConvert);
                                                if (newProgress != oldProgress)
                                                {
                                                    ConvertProgressChangedEvent(this, newProgress);
                                                    oldProgress = newProgress;
                                                }
                                            }
                                            // Real mode writes pressure and records each
                                            // time/pressure pair for the optional filtered file.
                                            // Counts mode writes the 16-bit counts only.
                                            if (countsRealFlag)
                                            {
                                                writeDateTimeBurst(sampleTime, dv, tv, sWriter);

                                                double pressureValue = Calc.calcBurstPres(i16Counts,i32tmpBst);
  
                                                pressureValue = UnitConverter.ConvertPressureUnit(pressureValue, pressureUnit);

                                                sWriter.Write(pressureValue.ToString(pFormat));
                                                sWriter.Write(sWriter.NewLine);
                                                maxp = Math.Max(pressureValue, maxp);

                                                // These two lists are always appended together, so
                                                // index i in one matches index i in the other. The
                                                // filtered file pairs them by that index.
                                                convertedSampleTimes.Add(sampleTime);
                                                convertedPressureValues.Add(pressureValue);
                                            }
                                            else
                                            {
                                                writeDateTimeBurst(sampleTime, dv, tv, sWriter);
                                                sWriter.Write(Convert.ToString(i16Counts));
                                                sWriter.Write(sWriter.NewLine);
                                            }
                                        }
                                    }//end while       

                                    indexCounter = 0;
                                    // Every pair in the data section becomes a row, including 0xFF
                                    // 0xFF, and the time continues from where the pretrigger left
                                    // off.
                                    while (indexCounter < dataArray.Length)
                                    {
                                        tmpSet[1] = dataArray[indexCounter];
                                        tmpSet[0] = dataArray[indexCounter + 1];
                                        indexCounter = indexCounter + 2;
                                        // The time moves by the spacing chosen from byte 34. Both
                                        // loops add dLastSampleTime to the running value.
                                        d_actualbasesamplenumber = d_actualbasesamplenumber + i32tempsamplestep;
                                        
                                        i16Counts = BitConverter.ToUInt16(tmpSet, 0);
                                        double sampleTime = d_actualbasesamplenumber + dLastSampleTime;

                                        totalBytesConverted += 2;
                                        if (((int)UI.gpBarOffset + byteCount + totalBytesConverted) % 8192 < 8192 - 8000)
                                        {
                                            int newProgress = (int)((UI.gpBarOffset + byteCount + burstByteCount + totalBytesConverted) * UI.gpBarIncrementConvert);
                                            if (newProgress != oldProgress)
                                            {
                                                ConvertProgressChangedEvent(this, newProgress);
                                                oldProgress = newProgress;
                                            }
                                        }

                                        if (countsRealFlag)
                                        {
                                            writeDateTimeBurst(sampleTime, dv, tv, sWriter);

                                            double pressureValue = Calc.calcBurstPres(i16Counts, i32tmpBst);

                                            pressureValue = UnitConverter.ConvertPressureUnit(pressureValue, pressureUnit);

                                            sWriter.Write(pressureValue.ToString(pFormat));
                                            sWriter.Write(sWriter.NewLine);
                                            maxp = Math.Max(pressureValue, maxp);

                                            convertedSampleTimes.Add(sampleTime);
                                            convertedPressureValues.Add(pressureValue);
                                        }
                                        else
                                        {
                                            writeDateTimeBurst(sampleTime, dv, tv, sWriter);
                                            sWriter.Write(Convert.ToString(i16Counts));
                                            sWriter.Write(sWriter.NewLine);
                                        }
                                    }//end while 
                                    // The flush pushes the buffered rows out before the writer and
                                    // streams are disposed.
                                    sWriter.Flush();
                                    totalBytesConverted += 1024;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any failure while opening, reading or writing ends the call with NaN instead of
                // the maximum.
                return double.NaN;
            }

            // A second, filtered file is produced only in real mode and only when convertBurst is
            // true.
            if (countsRealFlag && convertBurst == true)
            {
                try
                {
                    int progress = 0;
                    // With showFilteredData false, the result is the outlier-corrected series
                    // without the 5-point smoothing.
                    List<double> filteredBurstData = FilterBurstData(convertedPressureValues, false, ref progress);
                    string ext = Path.GetExtension(saveFilename);
                    // The processed file name puts "Processed" before the extension. For example,
                    // run.csv becomes runProcessed.csv.
                    using (FileStream filteredStream = new FileStream(saveFilename.Replace(ext, String.Format("Processed{0}", ext)), FileMode.Create))
                    {
                        using (BufferedStream bufferedStream = new BufferedStream(filteredStream))
                        {
                            using (StreamWriter sWriter = new StreamWriter(bufferedStream))
                            {
                                //write the header common between both 
                                WriteBurstHeader(sWriter, UI.SerialNumber, (int)timeUnit, (int)dateFormatUnit,
                                    dv, tv, (int)timeColumnUnit, pressureUnit, countsRealFlag, timeUnit.GetTimeUnitString());

                                // The filtered list has one value per input pressure, so index i
                                // lines up with convertedSampleTimes[i].
                                for (int i = 0; i < filteredBurstData.Count; i++)
                                {
                                    writeDateTimeBurst(convertedSampleTimes[i], dv, tv, sWriter);
                                    sWriter.Write(filteredBurstData[i].ToString(pFormat));
                                    sWriter.Write(sWriter.NewLine);
                                }
                            }
                        }
                    }
                }
                catch { }
            }

            // Errors in the filtered pass are swallowed, and the maximum from the main pass is
            // still returned.
            return maxp;
        }

        /// <summary>
        /// Flags samples that fall outside median ± 3·MAD of a sliding 25-sample window. It then
        /// finds long stretches with few sign changes between successive differences and treats
        /// them as spikes. Non-spike outliers are replaced by the mean of the nearest non-outlier
        /// samples on each side. The progress value climbs from 0 to 100 in each pass and is set to
        /// -1 at the end.
        /// </summary>
        public static List<double> FilterBurstData(List<double> burstData, bool showFilteredData, ref int progress)
        {
            List<double> inputData = burstData;
            // Both arrays start as full copies of the input. Any index not rewritten later keeps
            // its input value.
            double[] outputData = inputData.GetRange(0, inputData.Count).ToArray();
            double[] medianData = inputData.GetRange(0, inputData.Count).ToArray();
            double median = 0;
            double MAD = 0;
            List<int> outliers = new List<int>();
            // Medfilt1
            int nMEDIAN = ((unchecked(25 - 1) / 2));

            // 12 samples on either side
            for (int i = 0; i < inputData.Count; i++)
            {
                // Inside the window runs from i−12 to i+12. Within 12 of the start it runs from 0
                // to i, and within 12 of the end it runs from i to the last index, so edge windows
                // are one-sided and shorter.
                int bottom = 0;
                int top = inputData.Count - 1;
                if (i < nMEDIAN)
                {
                    top = i;
                }
                else if (i >= inputData.Count - nMEDIAN)
                {
                    bottom = i;
                }
                else
                {
                    bottom = i - nMEDIAN;
                    top = i + nMEDIAN;
                }
                // The window is copied and sorted so that ConversionMath.Median receives sorted
                // data.
                double[] window = inputData.GetRange(bottom, top - bottom + 1).ToArray();
                Array.Sort(window);

                // Calculate the median
                median = ConversionMath.Median(window);

                // The MAD is the median of the absolute deviations from the window median, sorted
                // the same way.
                double[] absoluteDeviations = (double[])window.Clone();

                for (int j = 0; j < absoluteDeviations.Length; j++)
                {
                    absoluteDeviations[j] = Math.Abs(absoluteDeviations[j] - median);
                }

                Array.Sort(absoluteDeviations);
                MAD = ConversionMath.Median(absoluteDeviations);

                // A sample is an outlier when it lies more than 3·MAD from the median. For
                // example, with median 100 and MAD 2, values outside 94–106 are flagged. A MAD of
                // 0 flags any value that differs from the median.
                if ((inputData[i] > median + 3 * MAD) || (inputData[i] < median - 3 * MAD))
                {
                    // Then this is an outlier
                    outliers.Add(i);
                }

                progress = (int)((double)i / (double)inputData.Count * 100);
            }

            // To ensure that we do not analyze our first pressure value
            if (outliers.Contains(0))
            {
                // Index 0 is never corrected, even if it was flagged.
                outliers.Remove(0);
            }

            // Compare all samples to previous ones
            List<double> diffs = new List<double>();
            // diffs[0] is set to 0 so diffs stays index-aligned with the input. diffs[i] is x[i] −
            // x[i−1].
            diffs.Add(0);
            for (int i = 1; i < inputData.Count; i++)
            {
                diffs.Add(inputData[i] - inputData[i - 1]);
            }

            // 63 samples on either side
            int numToAvg = (unchecked(127 - 1) / 2);

            // Spike detector
            int[] averagedDiffs = new int[inputData.Count];

            // For each index at least 63 from either end, this counts sign changes among the 127
            // diffs from i−63 to i+63. That gives 126 comparisons, so the value is between 0 and
            // 126. Noisy data changes sign often, and a smooth run changes sign rarely.
            for (int i = numToAvg; i < inputData.Count - numToAvg; i++)
            {
                for (int j = i - numToAvg; j < i + numToAvg; j++)
                {
                    if (Math.Sign(diffs[j]) != Math.Sign(diffs[j + 1]))
                    {
                        averagedDiffs[i]++;
                    }
                }
                progress = (int)((double)i / (double)inputData.Count * 100);
            }
            // The first 63 and last 63 entries copy the nearest computed value, because their full
            // window would go out of range.
            for (int i = 0; i < numToAvg; i++)
            {
                averagedDiffs[i] = averagedDiffs[numToAvg];
            }
            for (int i = inputData.Count - numToAvg; i < inputData.Count; i++)
            {
                averagedDiffs[i] = averagedDiffs[inputData.Count - numToAvg - 1];
            }

            // 75 was  "normal" for a clear broken burst sensor
            // 500 was "normal" for a clear working burst sensor
            int THRESHOLD = 50;

            // Assign outliers
            List<int> spikes = new List<int>();
            for (int i = 0; i < averagedDiffs.Length; i++)
            {
                // Fewer than 50 sign changes marks an index as a spike candidate, so each
                // candidate sits in a relatively smooth stretch.
                if (averagedDiffs[i] < THRESHOLD)
                {
                    spikes.Add(i);
                }
                progress = (int)((double)i / (double)inputData.Count * 100);
            }

            if (spikes.Count > 0)
            {
                // Merge Spikes that are too close.  This is the region that we are concerned with
                int spikeIdx = 0;
                // Each row holds a run's start and end. Rows start zeroed, and a row whose end
                // stays 0 is dropped later.
                int[,] mergedspikes = new int[spikes.Count, 2];
                // If the first one and the second one are next to each other, they will be treated differently
                // Anything more than 300 apart we will treat individually
                int THRESH_MERGE = 300;
                // The first merged start depends on whether the first two spike indices are
                // adjacent: if so the run starts at the first, else the first stands alone and the
                // run starts at the second.
                if (spikes.Count > 1)
                {
                    // The first run starts at spikes[0] only if spikes[1] directly follows it.
                    // Otherwise the first run starts at spikes[1]. A single candidate never gets
                    // an end and is dropped.
                    if (spikes[1] - spikes[0] == 1)
                    {
                        mergedspikes[spikeIdx, 0] = spikes[0];
                    }
                    else
                    {
                        mergedspikes[spikeIdx, 0] = spikes[1];
                    }
                }
                for (int i = 2; i < spikes.Count; i++)
                {
                    // At each gap, the run reaching spikes[i−1] is kept only if it spans more than
                    // 300 indices; it is closed and a new run opens at spikes[i]. A shorter run is
                    // discarded by moving its start to spikes[i].
                    if (spikes[i] - spikes[i - 1] > 1)
                    {
                        if (spikes[i - 1] - mergedspikes[spikeIdx,0] > THRESH_MERGE)
                        {
                            mergedspikes[spikeIdx, 1] = spikes[i - 1];
                            spikeIdx++;
                            mergedspikes[spikeIdx, 0] = spikes[i];
                        }
                        else
                        {
                            mergedspikes[spikeIdx, 0] = spikes[i];
                        }
                    }
                }

                // Clean up last index
                int last = spikes.Count - 1;
                if (last > 0)
                {
                    // The final run is closed only if the last two candidates are adjacent and the
                    // run spans more than 300. For example, a continuous 1000–1400 run is kept,
                    // while 1000–1200 is dropped.
                    if ((spikes[last] - spikes[last - 1] == 1) && (spikes[last] - mergedspikes[spikeIdx, 0] > THRESH_MERGE))
                    {
                        mergedspikes[spikeIdx, 1] = spikes[last];
                    }
                }

                // Rebuild spikes with MERGED spikes
                List<int> mergedSpikes = new List<int>();
                for (int i = 0; i < mergedspikes.GetLength(0); i++)
                {
                    // Each kept row is expanded to every index from start to end, so gaps inside a
                    // merged run become spike indices too.
                    if (mergedspikes[i, 1] != 0)
                    {
                        int start = mergedspikes[i, 0];
                        int end = mergedspikes[i, 1];
                        for (int j = start; j <= end; j++)
                        {
                            mergedSpikes.Add(j);
                        }
                    }
                }

                spikes = mergedSpikes;

                // Go forward from spike until averagedDiffs file stabilizes
                // and we know we have made it at least 80 samples past the spike
                // Then start nulling beginning at the beginning of the spike
                int BEFORESPIKESEARCH = 80;
                int THRESHFROMSPIKE = 85;
                // Up to 80 indices before the first spike are scanned, and those with fewer than
                // 85 sign changes are added before the run. For a first spike at 1000, the scan
                // covers 920–999. Near the start of the data, the scan begins at 0 instead.
                if (spikes.Count > 0)
                {
                    // We need to go BACKWARD as well
                    if (spikes[0] - BEFORESPIKESEARCH > 1)
                    {
                        List<int> spikeSearch = new List<int>();
                        for (int i = spikes[0] - BEFORESPIKESEARCH; i < spikes[0]; i++)
                        {
                            if (averagedDiffs[i] < THRESHFROMSPIKE)
                            {
                                spikeSearch.Add(i);
                            }
                        }
                        spikeSearch.AddRange(spikes);
                        spikes = spikeSearch;
                    }
                    else
                    {
                        List<int> spikeSearch = new List<int>();
                        for (int i = 0; i < spikes[0]; i++)
                        {
                            if (averagedDiffs[i] < THRESHFROMSPIKE)
                            {
                                spikeSearch.Add(i);
                            }
                        }
                        spikeSearch.AddRange(spikes);
                        spikes = spikeSearch;
                    }
                }
            }

            // Window size around spikes
            int WINDOW1 = 1;
            // The neighbour offsets start at 1 and carry over between outliers when a search loop
            // does not run.
            int WINDOW2 = 1;

            // Neighbours are searched from 2 positions away, so the samples right next to an
            // outlier are never used.
            int OUTLIERBUFFER = 2;

            progress = 0;
            for (int i = 0; i < outliers.Count; i++)
            {
                if (i == 10060 || i == 10316 || i == 10572 ||
                    i == 10573 || i == 10827 || i == 10830)
                {
                    Console.WriteLine("Found one of our points");
                }
                //Setup the windows to only include non outliers (and some buffer)
                //Check Left so far
                if (!spikes.Contains(outliers[i]))
                {
                    // The left search steps back from offset 2, skipping other outliers. It takes
                    // the first non-outlier whose index is above 1. If it reaches index 1 or 0,
                    // the offset is 0 and the outlier's own value is used.
                    for (int j = OUTLIERBUFFER; j <= outliers[i]; j++)
                    {
                        if (outliers[i] - j > 1)
                        {
                            if (outliers.Contains(outliers[i] - j))
                            {
                                continue;
                            }
                            WINDOW1 = j;
                            break;
                        }
                        WINDOW1 = 0;
                        break;
                    }
                    // The right search works the same way toward the end. It uses offset 0 once
                    // the next position would be past the last index.
                    for (int j = OUTLIERBUFFER; j <= (inputData.Count - outliers[i]); j++)
                    {
                        if (outliers[i] + j < inputData.Count)
                        {
                            if (outliers.Contains(outliers[i] + j))
                            {
                                continue;
                            }
                            WINDOW2 = j;
                            break;
                        }
                        WINDOW2 = 0;
                        break;
                    }
                    // The outlier is replaced by the mean of the two chosen inputs. For example,
                    // an outlier at 500 with non-outliers at 498 and 502 becomes (x498 + x502)/2.
                    // Outliers inside spike runs keep their input value.
                    outputData[outliers[i]] = 0.5 * (inputData[outliers[i] - WINDOW1] + inputData[outliers[i] + WINDOW2]);
                }
                progress = (int)((double)i / (double)outliers.Count * 100);
            }

            List<double> finalFilteredData;
            if (showFilteredData)
            {
                // Optional smoothing uses a 5-sample window, i±2, made one-sided at the edges, and
                // averages the corrected data into medianData.
                int WINDOW = ((unchecked(5 - 1) / 2));
                progress = 0;
                for (int i = 0; i < inputData.Count; i++)
                {
                    int bottom = 0;
                    int top = inputData.Count - 1;
                    if (i < WINDOW)
                    {
                        top = i;
                    }
                    else if (i >= inputData.Count - WINDOW)
                    {
                        bottom = i;
                    }
                    else
                    {
                        bottom = i - WINDOW;
                        top = i + WINDOW;
                    }
                    // Spike indices are not smoothed and keep their raw input value in medianData.
                    if (!spikes.Contains(i))
                    {
                        medianData[i] = ConversionMath.Mean(outputData, bottom, top);
                    }
                    progress = (int)((double)i / (double)inputData.Count * 100);
                }

                finalFilteredData = new List<double>(medianData);
            }
            else
            {
                // Without smoothing, the corrected series is returned, with outliers replaced and
                // everything else as input.
                finalFilteredData = new List<double>(outputData);
            }
            // The value −1 marks that the filter has finished, separate from the 0–100 range used
            // during passes.
            progress = -1;
            return finalFilteredData;
        }
        #endregion
    }
}
