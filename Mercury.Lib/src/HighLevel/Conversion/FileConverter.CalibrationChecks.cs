/*
 * Decides whether a tool's calibration file holds usable data. It reads a fixed-size prefix and
 * cuts out a region whose position depends on the tool ID and sub-tool ID. A region that is
 * entirely 0xFF is rejected, and the rest is parsed into a calibration object whose npp, npt, ntt
 * and ntp counts sanityCheck bounds for most tools. FilesHaveGoodCalibrations repeats that test
 * across several files for one tool. CoefficentsNearlyEqual compares the ap and at arrays of two
 * parsed calibrations within a fixed tolerance.
 */
using System;
using System.IO;
using SharedLibs;
using Mercury.Lib.HighLevel.Calibration;

namespace Mercury.Lib.HighLevel.Conversion
{
    public partial class FileConverter
    {
        private static readonly int[] LM94021_LookupTable = new int[]{
			3277, 3266, 3254, 3243, 3232, 3221, 3210, 3199, 3186, 3173, 3160, 3147, 3134,
			3121, 3108, 3095, 3082, 3069, 3056, 3043, 3030, 3017, 3004, 2991, 2978, 2965,
			2952, 2938, 2925, 2912, 2899, 2886, 2873, 2859, 2846, 2833, 2820, 2807, 2793,
			2780, 2767, 2754, 2740, 2727, 2714, 2700, 2687, 2674, 2660, 2647, 2633, 2620,
			2607, 2593, 2580, 2567, 2553, 2540, 2527, 2513, 2500, 2486, 2473, 2459, 2446,
			2433, 2419, 2406, 2392, 2379, 2365, 2352, 2338, 2325, 2311, 2298, 2285, 2271,
			2258, 2244, 2231, 2217, 2204, 2190, 2176, 2163, 2149, 2136, 2122, 2108, 2095,
			2081, 2067, 2054, 2040, 2026, 2012, 1999, 1985, 1971, 1958, 1944, 1930, 1916,
			1902, 1888, 1875, 1861, 1847, 1833, 1819, 1805, 1791, 1777, 1763, 1749, 1735,
			1721, 1707, 1693, 1679, 1665, 1651, 1637, 1623, 1609, 1595, 1581, 1567, 1553,
			1539, 1525, 1511, 1497, 1483, 1469, 1455, 1441, 1427, 1413, 1399, 1385, 1371,
			1356, 1342, 1328, 1314, 1300, 1286, 1272, 1257, 1243, 1229, 1215, 1201, 1186,
			1172, 1158, 1144, 1130, 1115, 1101, 1087, 1073, 1058, 1044, 1030, 1015, 1001,
			 987,  973,  958,  944,  929,  915,  901,  886,  872,  858,  843,  829,  814,
			 800,  786,  771,  757,  742,  728,  713,  699,  684,  670,  655,  640,  626,
			 611,  597,  582,  568,  553,  538
		};

        /// <summary>
        /// Branches are tested in order, so the specific sub-tool cases for 28 and 67 must stay
        /// ahead of their general cases. A tool ID with no branch falls through to false with cal
        /// still null. Any exception, such as a missing file or a parser throwing, is caught and
        /// reported as false. A false result does not mean cal is null: when sanityCheck rejects a
        /// parse, cal has already been assigned.
        /// </summary>
        public static bool HasGoodCalibration(string filename,
                                              byte toolID,
                                              byte subToolID,
                                              out CalibrationBase cal)
        {
            cal = null;
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader br = new BinaryReader(fs))
                    {
                        //check for coil force old format
                        if (toolID == 28 && subToolID == 0)
                        {
                            // Sub-tool 0 of tool 28 needs 1024 bytes, split into three
                            // back-to-back regions: 256 at 64, 256 at 320 and 448 at 576, ending
                            // exactly at 1024. Only the 448-byte region is tested for 0xFF blanks.
                            byte[] buffer = new byte[1024];
                            if (br.Read(buffer, 0, 1024) < 1024)
                            {
                                return false;
                            }

                            //check to see if it's blank
                            byte[] cforceBuffer = new byte[256];
                            byte[] trqBuffer = new byte[256];
                            byte[] infoBuffer = new byte[448];
                            Array.Copy(buffer, 64, cforceBuffer, 0, 256);
                            Array.Copy(buffer, 320, trqBuffer, 0, 256);
                            Array.Copy(buffer, 576, infoBuffer, 0, 448);

                            if (ByteUtilities.Is0xFFBytes(infoBuffer, 0, infoBuffer.Length))
                            {
                                return false;
                            }

                            // The 448-byte block is read first and the two 256-byte blocks second,
                            // and this branch returns true without calling sanityCheck.
                            OldCoilForceCalibration calTemp = new OldCoilForceCalibration();
                            calTemp.Read(infoBuffer);
                            calTemp.Read(cforceBuffer, trqBuffer);
                            cal = calTemp;
                            return true;
                        }
                        else if (toolID == 28)
                        {
                            // Other tool 28 files need only 900 bytes, and the 836-byte coil
                            // region runs from offset 64 to the end of that prefix.
                            byte[] buffer = new byte[900];
                            if (br.Read(buffer, 0, 900) < 900)
                            {
                                return false;
                            }

                            //check to see if it's blank
                            byte[] coil = new byte[836];
                            Array.Copy(buffer, 64, coil, 0, 836);

                            if (ByteUtilities.Is0xFFBytes(coil, 0, coil.Length))
                            {
                                return false;
                            }

                            // In place of sanityCheck, a parse that yields fewer than five
                            // cforceCffs entries is rejected.
                            CoilForceCalibration calTemp = new CoilForceCalibration();
                            calTemp.Read(coil);

                            //the most simple check
                            if (calTemp.cforceCffs.Length < 5)
                            {
                                return false;
                            }

                            cal = calTemp;
                            return true;
                        }
                        else if (toolID == 6 && subToolID == 2)
                        {
                            byte[] buffer = new byte[1024];
                            if (br.Read(buffer, 0, 1024) < 1024)
                            {
                                return false;
                            }

                            // The 64 bytes at 892 select the layout. If they are all 0xFF, the 704
                            // bytes come from 192 to 895; otherwise they come from 320 to 1023.
                            byte[] calBytes = new byte[704];
                            //check for new or old format in file
                            if (ByteUtilities.Is0xFFBytes(buffer, 892, 64))
                            {
                                Array.Copy(buffer, 192, calBytes, 0, 704);
                            }
                            else
                            {
                                Array.Copy(buffer, 320, calBytes, 0, 704);
                            }

                            if (ByteUtilities.Is0xFFBytes(calBytes, 0, calBytes.Length))
                            {
                                return false;
                            }

                            cal = CalibrationFactory.GetCalibration(toolID, subToolID);
                            cal.Read(calBytes);
                            if (!sanityCheck(cal))
                            {
                                return false;
                            }
                            return true;
                        }
                        else if (toolID == 67 && (subToolID == 253 || subToolID == 254))
                        {
                            // Sub-tools 253 and 254 of tool 67 use the same 704-byte region at
                            // offset 320 and are built through CalibrationFactory.
                            byte[] buffer = new byte[1024];
                            if (br.Read(buffer, 0, 1024) < 1024)
                            {
                                return false;
                            }

                            byte[] calBytes = new byte[704];
                            Array.Copy(buffer, 320, calBytes, 0, 704);
                            if (ByteUtilities.Is0xFFBytes(calBytes, 0, calBytes.Length))
                            {
                                return false;
                            }
                            cal = CalibrationFactory.GetCalibration(toolID, subToolID);
                            cal.Read(calBytes);
                            if (!sanityCheck(cal))
                            {
                                return false;
                            }
                            return true;
                        }
                        else if (toolID == 67)
                        {
                            // Remaining tool 67 files are judged on their first 256 bytes alone.
                            // These are parsed whole by QuartzdyneCalibration, which is given two
                            // SingleFloatingPointConverter instances. cal receives the Clone
                            // result rather than calTemp itself.
                            byte[] buffer = new byte[256];
                            if (br.Read(buffer, 0, 256) < 256)
                            {
                                return false;
                            }
                            //Verify the EEPROM data is OK
                            if (ByteUtilities.Is0xFFBytes(buffer, 0, 256))
                            {
                                return false;
                            }
                            QuartzdyneCalibration calTemp = new QuartzdyneCalibration(
                                new SingleFloatingPointConverter(),
                                new SingleFloatingPointConverter());
                            calTemp.ReadQuartzBytes(buffer);
                            cal = calTemp.Clone();
                            if (!sanityCheck(cal))
                            {
                                return false;
                            }
                            return true;
                        }
                        else if (toolID == 12 && subToolID == 3)
                        {
                            // Tool 12 sub-tool 3 takes 692 bytes from offset 272, so bytes 964 to
                            // 1023 of the prefix are never examined. An empty string is passed as
                            // the factory's third argument.
                            byte[] buffer = new byte[1024];
                            if (br.Read(buffer, 0, 1024) < 1024)
                            {
                                return false;
                            }
                            byte[] calBytes = new byte[692];
                            Array.Copy(buffer, 272, calBytes, 0, 692);
                            //Verify the EEPROM data is OK
                            if (ByteUtilities.Is0xFFBytes(calBytes, 0, calBytes.Length))
                            {
                                return false;
                            }
                            cal = CalibrationFactory.GetCalibration(toolID, subToolID, "");
                            cal.Read(calBytes);
                            if (!sanityCheck(cal))
                            {
                                return false;
                            }
                            return true;
                        }
                        else if (toolID == 18)
                        {
                            byte[] buffer = new byte[1024];
                            if (br.Read(buffer, 0, 1024) < 1024)
                            {
                                return false;
                            }

                            //look for calibration placement
                            byte[] calBytes;
                            // Both tool 18 layouts end at byte 1024. Sub-tools 14, 17 and 18 take
                            // 704 bytes from 320, and every other sub-tool takes 832 bytes from
                            // 192.
                            if ((subToolID == 14) ||
                                (subToolID == 17) ||
                                (subToolID == 18))
                            {
                                //newer cal data is located at the normal section
                                calBytes = new byte[704];
                                Array.Copy(buffer, 320, calBytes, 0, 704);
                            }
                            else
                            {
                                //here is where the older cal file is located
                                calBytes = new byte[832];
                                Array.Copy(buffer, 192, calBytes, 0, 832);                                
                            }

                            //Verify there is not just blank data
                            if (ByteUtilities.Is0xFFBytes(calBytes, 0, calBytes.Length))
                            {
                                return false;
                            }
                            cal =
                                CalibrationFactory.GetCalibration(toolID, subToolID);
                            cal.Read(calBytes);
                            if (!sanityCheck(cal))
                            {
                                return false;
                            }
                            return true;
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            // Reached only when no branch matched the tool and sub-tool IDs.
            return false;
        }

        /// <summary>
        /// Stops at the first file that fails and returns false. An empty array returns true, and
        /// the parsed calibrations are discarded. A null array throws rather than returning false,
        /// because the foreach runs outside any try.
        /// </summary>
        public static bool FilesHaveGoodCalibrations(string[] filenames,
                                                    byte t,
                                                    byte s)
        { foreach (string filename in filenames)
            {
                CalibrationBase cb;
                if (!HasGoodCalibration(filename, t, s, out cb))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Accepts a calibration only if npp, npt, ntt and ntp all lie between 0 and 10 inclusive.
        /// For example, an npt of 11 or an ntp of -1 fails.
        /// </summary>
        private static bool sanityCheck(CalibrationBase cal)
        {
            //just a sanity check to see if these things are valid numbers.
            if (cal.npp > 10 || cal.npt > 10 || cal.ntt > 10 || cal.ntp > 10)
            {
                return false;
            }
            if (cal.npp < 0 || cal.npt < 0 || cal.ntt < 0 || cal.ntp < 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Array lengths come from cal1 only. If cal2's ap or at array is shorter, the index error
        /// is caught and false is returned, while extra entries in cal2 are not checked. A null
        /// argument is also caught and gives false. Each pair may differ by at most 4.0, so 10.0
        /// against 13.5 passes but 10.0 against 14.1 fails.
        /// </summary>
        public static bool CoefficentsNearlyEqual(CalibrationBase cal1,
                                                  CalibrationBase cal2)
        {
            try
            {
                for (int i = 0; i < cal1.ap.Length; i++)
                {
                    if (Math.Abs(cal1.ap[i] - cal2.ap[i]) > 4.0)
                        return false;
                }
                for (int i = 0; i < cal1.at.Length; i++)
                {
                    if (Math.Abs(cal1.at[i] - cal2.at[i]) > 4.0)
                        return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
