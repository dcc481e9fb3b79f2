/*
 * Holds a time-at-temperature histogram of up to MAXBINS bins, each with a counter and an upper
 * temperature. One constructor parses a settings block in the same layout that GetIFlashBytes
 * writes; the other builds fixed 13- or 6-bin tables from a raw EEPROM image. AddToBins adds
 * cleared-bit counts from bitmap data to the counters, and ToString turns the counters into hours
 * using StoreTime and isTenths.
 */
using System;
using System.Collections;
using SharedLibs;


namespace Mercury.Lib.HighLevel.Tool
{
    public class TimeAtTemperature
    {
        public const int MAXBINS = 16;
        public byte TotalBins;
        public float[] HighTemp;
        public uint[] Counter;

        /// <summary>
        /// Only the EEPROM constructor sets this; when true, ToString divides each bin's hours by
        /// 10.
        /// </summary>
        public bool isTenths = false;

        /// <summary>
        /// The sample time is in seconds.  that said, the sample time is actually
        /// recorded in tenths of seconds.  the SampleTime value is the raw seconds.
        /// </summary>
        public uint SampleTime = 600;

        /// <summary>
        /// The store time is in seconds.
        /// </summary>
        public uint StoreTime = 3600;

        #region Tools
        /// <summary>
        /// Handles a Transmit Tool Time at temperature.  
        /// </summary>
        /// <param name="settings">the byte data</param>
        public TimeAtTemperature(byte[] settings)
        {
            // Byte 0 is the bin count and bytes 1-3 are ignored; a count above 16 is clamped, so
            // the loop below never reads past the 16 slots.
            TotalBins = settings[0];
            if (TotalBins > MAXBINS)
            {
                TotalBins = MAXBINS;
            }

            // The block needs at least 76 + TotalBins*4 bytes: the two times at offsets 4 and 8,
            // counters from offset 12, temperatures from offset 76.
            SampleTime = System.BitConverter.ToUInt32(settings, 4);
            StoreTime = System.BitConverter.ToUInt32(settings, 8);

            HighTemp = new float[MAXBINS];
            Counter = new uint[MAXBINS];
            for (int i = 0; i < MAXBINS; i++)
            {
                if (i < TotalBins)
                {
                    Counter[i] = System.BitConverter.ToUInt32(settings, 12 + i * 4);
                    // Temperatures sit exactly 64 bytes after their counters (16 slots of 4
                    // bytes), matching the +64 used in GetIFlashBytes.
                    HighTemp[i] = System.BitConverter.ToSingle(settings, 76 + i * 4);
                }
                else
                {
                    // Unused slots are zeroed, so both arrays always hold MAXBINS entries whatever
                    // TotalBins is.
                    Counter[i] = 0;
                    HighTemp[i] = 0;
                }
            }
        }

        /// <summary>
        /// Generates a Time At Temperature object off of the per the tools eeprom. 
        /// </summary>
        /// <param name="_eepromBuffer"></param>
        /// <param name="toolID"></param>
        public TimeAtTemperature(byte[] _eepromBuffer, byte toolID)
        {
            isTenths = true;
            if (toolID == 21)	// Should be CL3-10
            {
                isTenths = false;
            }

            this.HighTemp = new float[MAXBINS];
            this.Counter = new uint[MAXBINS];

            // Both times are set to 1, so ToString reports Counter/3600 hours, or Counter/36000
            // when isTenths is true; for example, 36000 with isTenths gives 1 hour.
            this.StoreTime = 1;
            this.SampleTime = 1;

            // The last two bytes of the image hold the layout flag and the stored size.
            byte initialized = _eepromBuffer[255];
            byte size = _eepromBuffer[254];

            if (toolID == 21 || toolID == 22)	// Should be CL3-10 & CL3-21
            {
                // For these two tool IDs, an erased flag byte of 255 is read as 0x01, so they
                // always take the 13-bin branch.
                if (initialized == 255)
                {
                    initialized = 0x01;
                }
            }

            byte[] data = new byte[4];

            if (initialized == 0x01)
            {
                //Full Storage
                if (size != 52)
                {
                    // Any stored size is replaced by 52, so the loop reads exactly 13 counters
                    // from bytes 0-51.
                    size = 52;
                }
                TotalBins = 13;

                for (int i = 0; i < size; i += 4)
                {
                    System.Array.Copy(_eepromBuffer, i, data, 0, 4);
                    this.Counter[i / 4] = System.BitConverter.ToUInt32(data, 0);
                }

                // The 13-bin upper limits are fixed here, not read from the image.
                this.HighTemp[0] = 85f;
                this.HighTemp[1] = 100f;
                this.HighTemp[2] = 110f;
                this.HighTemp[3] = 120f;
                this.HighTemp[4] = 130f;
                this.HighTemp[5] = 140f;
                this.HighTemp[6] = 150f;
                this.HighTemp[7] = 160f;
                this.HighTemp[8] = 170f;
                this.HighTemp[9] = 180f;
                this.HighTemp[10] = 190f;
                this.HighTemp[11] = 200f;
                this.HighTemp[12] = 500f;
            }
            else
            {
                //Partial Storage
                TotalBins = 6;

                // The 6-bin layout reads six 4-byte counters from bytes 0-23.
                data[0] = _eepromBuffer[0];
                data[1] = _eepromBuffer[1];
                data[2] = _eepromBuffer[2];
                data[3] = _eepromBuffer[3];
                this.Counter[0] = System.BitConverter.ToUInt32(data, 0);
                data[0] = _eepromBuffer[4];
                data[1] = _eepromBuffer[5];
                data[2] = _eepromBuffer[6];
                data[3] = _eepromBuffer[7];
                this.Counter[1] = System.BitConverter.ToUInt32(data, 0);
                data[0] = _eepromBuffer[8];
                data[1] = _eepromBuffer[9];
                data[2] = _eepromBuffer[10];
                data[3] = _eepromBuffer[11];
                this.Counter[2] = System.BitConverter.ToUInt32(data, 0);
                data[0] = _eepromBuffer[12];
                data[1] = _eepromBuffer[13];
                data[2] = _eepromBuffer[14];
                data[3] = _eepromBuffer[15];
                this.Counter[3] = System.BitConverter.ToUInt32(data, 0);
                data[0] = _eepromBuffer[16];
                data[1] = _eepromBuffer[17];
                data[2] = _eepromBuffer[18];
                data[3] = _eepromBuffer[19];
                this.Counter[4] = System.BitConverter.ToUInt32(data, 0);
                data[0] = _eepromBuffer[20];
                data[1] = _eepromBuffer[21];
                data[2] = _eepromBuffer[22];
                data[3] = _eepromBuffer[23];
                this.Counter[5] = System.BitConverter.ToUInt32(data, 0);

                this.HighTemp[0] = 85;
                this.HighTemp[1] = 125;
                this.HighTemp[2] = 150;
                this.HighTemp[3] = 177;
                this.HighTemp[4] = 200;
                this.HighTemp[5] = 500;
            }
        }

        /// <summary>
        /// Inserts data into the TAT object to count the number of bins.
        /// </summary>
        /// <param name="data"></param>
        public void AddToBins(byte[] data)
        {
            // Each bin takes a 256-byte block (2048 bits) at offset i*256, so data must hold at
            // least TotalBins*256 bytes.
            for (int i = 0; i < TotalBins; i++)
            {
                uint over = 0;
                byte[] temp = new byte[256];
                System.Array.Copy(data, i * 256, temp, 0, 256);
                BitArray t = new BitArray(temp);
                for (int k = 0; k < t.Count; k++)
                {
                    // Cleared bits are counted; a block of all 0xFF adds nothing, and one 0x00
                    // byte adds 8.
                    if (!t[k])
                    {
                        over++;
                    }
                }
                Counter[i] += over;
            }
        }

        /// <summary>
        /// Returns an array of bytes of the "Time At Temperature settings to be put on
        /// the iFlash object.  The length is 140 bytes.
        /// </summary>
        /// <returns></returns>
        public byte[] GetIFlashBytes()
        {
            // 140 bytes is 12 header bytes plus 64 bytes for the counters and 64 for the
            // temperatures.
            byte[] result = ByteUtilities.Create0x00ByteArray(140);
            int index = 0;

            result[0] = TotalBins;
            // The bin count fills only byte 0, and bytes 1-3 stay zero.
            index += 4;

            System.Array.Copy(System.BitConverter.GetBytes(SampleTime), 0, result, index, 4);
            index += 4;
            System.Array.Copy(System.BitConverter.GetBytes(StoreTime), 0, result, index, 4);
            index += 4;

            // Only the first TotalBins slots are written; the rest stay zero.
            for (int i = 0; i < TotalBins; i++)
            {
                System.Array.Copy(System.BitConverter.GetBytes(Counter[i]), 0, result, index, 4);
                System.Array.Copy(System.BitConverter.GetBytes(HighTemp[i]), 0, result, index + 64, 4);
                index += 4;
            }

            return result;
        }

        public override string ToString()
        {
            string result = "";
            result += string.Format("Sample Time: {0}  Store Time: {1}\n", SampleTime, StoreTime);
            result += string.Format("Number of Bins {0}\n", TotalBins);
            result += string.Format("Settings in tenths of second: {0}", isTenths.ToString());
            result += "\n";
            // The first bin's lower bound is shown as 0C, and each later bin starts at the
            // previous upper limit.
            float prev = 0;
            for (int i = 0; i < TotalBins; i++)
            {
                // Hours are StoreTime seconds times the count, divided by 3600; for example,
                // StoreTime 3600 and Counter 25 give 25 hours, or 2.5 when isTenths is true.
                float rt = ((float)StoreTime / 3600) * Counter[i];
                if (isTenths) rt /= 10;
                result += string.Format("Bin {0}C to {1}C : {2} hours\n", prev, HighTemp[i], rt);
                prev = HighTemp[i];
            }

            return result;
        }
        #endregion
    }
}
