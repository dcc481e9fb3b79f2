/*
 * Holds a calibration with two sets of pressure and temperature polynomial coefficients, each set
 * with its own reference frequencies, and moves it between three forms: a fixed 640-byte packet
 * (Read and GetBytes), a packed 466-byte Modbus packet (GetModbusBytes), and a pair of
 * line-per-value CFF and CFT text files. The Calibration base class supplies the first set and the
 * shared fields (serial number, term counts, multipliers, limits, span, zero, date, model); this
 * class adds ft0_2, fp0_2, ap_2 and at_2. Each reader overwrites the shared fields and whichever
 * second-set fields its form carries. CalculatePressure2 and CalculateTemperature2 evaluate the
 * second sets, but they also use the base counts, multipliers, span and zero, so those must be
 * loaded first. CreateDualCalFromSingle fills the second set by reading single-set files through
 * the base readers and copying the first set across.
 */
using System;
using SharedLibs;
using Mercury.Lib.HighLevel.Calibration.Exceptions;
using System.IO;
using SharedLibs.Conversions;
using System.Text;

namespace Mercury.Lib.HighLevel.Calibration
{
    /// <summary>
    /// The DualPiezoCalibration class
    /// </summary>
    public class DualPiezoCalibration : Calibration, ICalculatePressure2, ICalculateTemperature2
    {

        #region Constants

        /// <summary>
        /// The total size of the calibration
        /// </summary>
        public const int TOTAL_LENGTH = 640;

        #endregion

        #region Properties

        /// <summary>
        /// Reference temperature for 2nd calibration
        /// </summary>
        public int ft0_2 { get; set; }

        /// <summary>
        /// Reference pressure for 2nd calibration
        /// </summary>
        public int fp0_2 { get; set; }

        /// <summary>
        /// Pressure 2nd calibration coefficients array
        /// </summary>
        public double[] ap_2 { get; set; }

        /// <summary>
        /// Temperature 2nd calibration cofficients array
        /// </summary>
        public double[] at_2 { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Default instance: hands two SingleFloatingPointConverter instances to the base and
        /// starts the second set empty.
        /// </summary>
        public DualPiezoCalibration()
            : base(new SingleFloatingPointConverter(),
                    new SingleFloatingPointConverter())
        {
            // With zero references and all-zero coefficients, both second-set calculations reduce
            // to the base zero value until real data is loaded.
            ft0_2 = 0;
            fp0_2 = 0;
            // 25 slots match what the packet layouts reserve: 100 bytes of 4-byte coefficients per
            // set, so (npp + 1) * (ntp + 1) and (npt + 1) * (ntt + 1) must not exceed 25.
            ap_2 = new double[25];
            at_2 = new double[25];
        }//DualPiezoCalibration

        /// <summary>
        /// Copy constructor used by Clone; the base copies the shared fields and this body copies
        /// the second set into fresh arrays.
        /// </summary>
        public DualPiezoCalibration(DualPiezoCalibration rhs)
            : base(rhs)
        {
            // New arrays are allocated rather than assigned from rhs, so later edits to one
            // calibration's ap_2 or at_2 do not show up in the other.
            ap_2 = new double[25];
            at_2 = new double[25];

            ft0_2 = rhs.ft0_2;
            fp0_2 = rhs.fp0_2;
            // Copies all 25 slots, not just the used terms, so rhs.ap_2 and rhs.at_2 must each
            // hold at least 25 entries or this loop throws IndexOutOfRangeException.
            for (int i = 0; i < 25; i++)
            {
                ap_2[i] = rhs.ap_2[i];
                at_2[i] = rhs.at_2[i];
            }
        }//DualPiezoCalibration

        #endregion //Constructor

        #region Methods

        /// <summary>
        /// Make a deep copy of this object
        /// </summary>
        /// <returns>The clone</returns>
        public override CalibrationBase Clone()
        {
            // Returns a DualPiezoCalibration even when called through a CalibrationBase reference;
            // DualPiezoRTD1Calibration overrides this to keep its own type.
            return new DualPiezoCalibration(this);
        }//Clone

        /// <summary>
        /// Reads a byte buffer into this instance of the class
        /// </summary>
        /// <param name="buffer">Byte buffer to read</param>
        public override void Read(byte[] buffer)
        {
            // Any exception inside, including the two explicit checks and a short read from
            // BitConverter, is replaced by a fresh LoadCalibrationFailedException; fields already
            // assigned before the failure keep their new values.
            try
            {
                // Rejects null and anything shorter than 640 bytes; longer buffers are accepted
                // and bytes past the fields read here are ignored.
                if (buffer == null)
                    throw new LoadCalibrationFailedException();
                else if (buffer.Length < TOTAL_LENGTH)
                    throw new LoadCalibrationFailedException();

                // Packet offsets: three 20-byte strings at 0, 20 and 40, int32 ntp, ntt and pt at
                // 60, 64 and 68, the 8-byte mt at 72, then ft0, npp, npt and pp at 80 to 92.
                int idx = 0;

                sn = ByteUtilities.GetString(buffer, idx, 20);
                idx += 20;

                ct = ByteUtilities.GetString(buffer, idx, 20);
                idx += 20;

                cu = ByteUtilities.GetString(buffer, idx, 20);
                idx += 20;

                // BitConverter reads in the host's byte order; GetBytes writes with the matching
                // BitConverter call, so the two agree on the same machine.
                ntp = BitConverter.ToInt32(buffer, idx);
                idx += 4;

                ntt = BitConverter.ToInt32(buffer, idx);
                idx += 4;

                pt = BitConverter.ToInt32(buffer, idx);
                idx += 4;

                // Multipliers take 8 bytes each, twice the width of the int fields, so the index
                // advances by 8.
                mt = MultiplierConverter.ConvertFromBytes(buffer, idx);
                idx += 8;

                ft0 = BitConverter.ToInt32(buffer, idx);
                idx += 4;

                npp = BitConverter.ToInt32(buffer, idx);
                idx += 4;

                npt = BitConverter.ToInt32(buffer, idx);
                idx += 4;

                pp = BitConverter.ToInt32(buffer, idx);
                idx += 4;

                // mp sits at 96 and fp0 at 104, so the first coefficient array begins at 108.
                mp = MultiplierConverter.ConvertFromBytes(buffer, idx);
                idx += 8;

                fp0 = BitConverter.ToInt32(buffer, idx);
                idx += 4;

                // Reads ap.Length coefficients four bytes apiece; whatever that count, the reset
                // below still places ap_2 at its fixed offset.
                for (int i = 0; i < ap.Length; i++)
                {
                    ap[i] = CoefficientsConverter.ConvertFromBytes(buffer, idx);
                    idx += 4;
                }

                // Coefficient blocks use fixed 100-byte slots (ap at 108, ap_2 at 208, at at 308,
                // at_2 at 408) instead of being packed by term count, so each block is found
                // independently of how many terms the one before it used.
                idx = 208;

                // All 25 ap_2 slots are read, including ones GetBytes left as 0xFF filler;
                // evaluation touches only the first (npp + 1) * (ntp + 1).
                for (int i = 0; i < ap_2.Length; i++)
                {
                    ap_2[i] = CoefficientsConverter.ConvertFromBytes(buffer, idx);
                    idx += 4;
                }

                idx = 308;

                for (int i = 0; i < at.Length; i++)
                {
                    at[i] = CoefficientsConverter.ConvertFromBytes(buffer, idx);
                    idx += 4;
                }

                idx = 408;

                for (int i = 0; i < at_2.Length; i++)
                {
                    at_2[i] = CoefficientsConverter.ConvertFromBytes(buffer, idx);
                    idx += 4;
                }

                // 508 is where the last coefficient slot ends (408 + 25 * 4); the int32 limits
                // tmin, tmax, pmin and pmax follow at 508 to 520.
                idx = 508;

                tmin = BitConverter.ToInt32(buffer, idx);
                idx += 4;

                tmax = BitConverter.ToInt32(buffer, idx);
                idx += 4;

                pmin = BitConverter.ToInt32(buffer, idx);
                idx += 4;

                pmax = BitConverter.ToInt32(buffer, idx);
                idx += 4;

                // The date is held as 20 bytes of text at 524 and parsed by ConvertToDateTime, in
                // whichever of the two formats GetBytes chose.
                string strDate = ByteUtilities.GetString(buffer, idx, 20);
                date = ConvertToDateTime(strDate);
                idx += 20;

                model = ByteUtilities.GetString(buffer, idx, 20);
                idx += 20;

                // span and zero are 4-byte floats at 564 and 568, read with BitConverter directly
                // rather than through the coefficient converter.
                span = BitConverter.ToSingle(buffer, idx);
                idx += 4;

                zero = BitConverter.ToSingle(buffer, idx);
                idx += 4;

                // The second-set references sit at 572 and 576, after every field a single
                // calibration also has; data ends at 580 and the rest of the 640 bytes is not
                // read.
                ft0_2 = BitConverter.ToInt32(buffer, idx);
                idx += 4;

                fp0_2 = BitConverter.ToInt32(buffer, idx);
                idx += 4;

            }//try
            catch
            {
                // The original exception is discarded, so its message and stack trace do not reach
                // the caller.
                throw new LoadCalibrationFailedException();
            }//catch

        }//Read

        /// <summary>
        /// Retrieves the byte representation of this instance of the class
        /// </summary>
        /// <returns>Byte buffer representing this instance of the class</returns>
        public override byte[] GetBytes()
        {
            // Starts from 640 bytes of 0xFF, so every byte not written below, such as unused
            // coefficient slots and offsets 580 to 639, keeps that filler.
            byte[] bytes = ByteUtilities.Create0xFFByteArray(TOTAL_LENGTH);

            // Exceptions are swallowed and the partly filled buffer is returned; a term count
            // above the array sizes makes an index throw, and every field after that point stays
            // 0xFF.
            try
            {
                // Create and initialize the calibration data packet with size 640
                int idx = 0;

                // Copy the sn to the packet
                ByteUtilities.SetString(ref bytes, idx, 20, sn);
                idx += 20;

                // Copy the CT to the packet
                ByteUtilities.SetString(ref bytes, idx, 20, ct);
                idx += 20;

                // Copy the CU to the packet
                ByteUtilities.SetString(ref bytes, idx, 20, cu);
                idx += 20;

                // Copy the NTP to the packet
                byte[] temp = BitConverter.GetBytes(ntp);
                // Each int field becomes the 4 bytes BitConverter produces, matching the 4-byte
                // step Read uses.
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 4;

                // Copy the NTT to the packet
                temp = BitConverter.GetBytes(ntt);
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 4;

                // Copy the PT to the packet
                temp = BitConverter.GetBytes(pt);
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 4;

                // Copy the MT to the packet
                temp = MultiplierConverter.ConvertToBytes(mt);
                // Read takes mt back from this same 8-byte slot at 72, so the converter's width
                // and this step must agree.
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 8;

                // Copy the FT0 to the packet
                temp = BitConverter.GetBytes(ft0);
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 4;

                // Copy the NPP to the packet
                temp = BitConverter.GetBytes(npp);
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 4;

                // Copy the NPT to the packet
                temp = BitConverter.GetBytes(npt);
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 4;

                // Copy the PP to the packet
                temp = BitConverter.GetBytes(pp);
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 4;

                // Copy the MP to the packet
                temp = MultiplierConverter.ConvertToBytes(mp);
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 8;

                // Copy the FP0 to the packet
                temp = BitConverter.GetBytes(fp0);
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 4;

                // Copy the AP coefficient array to the packet
                for (int i = 0; i < (npp + 1) * (ntp + 1); i++)
                {
                    // Only the used terms are written; with npp = 2 and ntp = 3, 12 coefficients
                    // fill 108 to 155 and 156 to 207 stay 0xFF.
                    temp = CoefficientsConverter.ConvertToBytes(ap[i]);
                    Array.Copy(temp, 0, bytes, idx, temp.Length);
                    idx += temp.Length;
                }

                // Jumping to 208 keeps ap_2 at its fixed slot regardless of how many ap terms were
                // written.
                idx = 208;

                // ap_2 is written with the same npp and ntp as ap, because the packet carries only
                // one pair of pressure counts for both sets.
                for (int i = 0; i < (npp + 1) * (ntp + 1); i++)
                {
                    temp = CoefficientsConverter.ConvertToBytes(ap_2[i]);
                    Array.Copy(temp, 0, bytes, idx, temp.Length);
                    idx += temp.Length;
                }

                // The temperature sets start at 308 and 408 and use npt and ntt for their term
                // count.
                idx = 308;

                // Copy the AT coefficient array to the packet
                for (int i = 0; i < (npt + 1) * (ntt + 1); i++)
                {
                    temp = CoefficientsConverter.ConvertToBytes(at[i]);
                    Array.Copy(temp, 0, bytes, idx, temp.Length);
                    idx += temp.Length;
                }

                idx = 408;

                for (int i = 0; i < (npt + 1) * (ntt + 1); i++)
                {
                    temp = CoefficientsConverter.ConvertToBytes(at_2[i]);
                    Array.Copy(temp, 0, bytes, idx, temp.Length);
                    idx += temp.Length;
                }

                // Limits start at 508, right after the 100-byte at_2 slot that began at 408.
                idx = 508;

                temp = BitConverter.GetBytes(tmin);
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 4;

                temp = BitConverter.GetBytes(tmax);
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 4;

                temp = BitConverter.GetBytes(pmin);
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 4;

                temp = BitConverter.GetBytes(pmax);
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 4;

                // IsQuartz picks the date text format; DateTime.ToString applies the current
                // culture, so the month abbreviation and the '/' separator can differ between
                // machines, and Read must parse what is produced here.
                if (IsQuartz == true)
                    ByteUtilities.SetString(ref bytes, idx, 20, date.ToString("dd MMM yyyy"));
                else
                    ByteUtilities.SetString(ref bytes, idx, 20, date.ToString("d/M/yyyy"));
                idx += 20;

                ByteUtilities.SetString(ref bytes, idx, 20, model);
                idx += 20;

                temp = BitConverter.GetBytes(span);
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 4;

                temp = BitConverter.GetBytes(zero);
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 4;

                // ft0_2 and fp0_2 end at offset 580, the same place Read stops.
                temp = BitConverter.GetBytes(ft0_2);
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 4;

                temp = BitConverter.GetBytes(fp0_2);
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 4;

            }//try
            catch
            {
                // No operation
            }//catch

            // Always returns a 640-byte array, even after a caught failure.
            return bytes;

        }//GetBytes


        /// <summary>
        /// Retrieves the byte representation of this instance of the class for Modbus
        /// </summary>
        /// <returns>Byte buffer representing this instance of the class</returns>
        public override byte[] GetModbusBytes()
        {
            // The Modbus form is 466 bytes and packed to fit exactly: a 10-byte serial number,
            // 16-bit counts and limits, 32-bit floats for multipliers and coefficients, and a
            // 4-byte BCD date.
            byte[] bytes = ByteUtilities.Create0xFFByteArray(466);

            // As in GetBytes, failures are swallowed and the buffer is returned as far as it was
            // filled.
            try
            {
                // Create and initialize the calibration data packet with size 466
                int idx = 0;

                // Copy the sn to the packet
                ByteUtilities.SetString(ref bytes, idx, 10, sn);
                // Only 10 bytes of sn are kept here, against 20 in the 640-byte form; ct, cu and
                // model are not carried.
                idx += 10;

                // Copy the NTP to the packet
                byte[] temp = BitConverter.GetBytes((UInt16)ntp);
                // Counts are cast to UInt16 in the default unchecked context, so only the low 16
                // bits are sent; 70000 would go out as 4464.
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 2;

                // Copy the NTT to the packet
                temp = BitConverter.GetBytes((UInt16)ntt);
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 2;

                // Copy the PT to the packet
                temp = BitConverter.GetBytes((UInt16)pt);
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 2;

                // Copy the MT to the packet
                temp = BitConverter.GetBytes((float)mt);
                // Multipliers are narrowed from double to float, so precision past about seven
                // significant digits is lost in this form.
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 4;

                // Copy the FT0 to the packet
                temp = BitConverter.GetBytes(ft0);
                // ft0 and fp0 stay 32-bit ints at offsets 20 and 34, unlike the 16-bit counts
                // around them.
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 4;

                // Copy the NPP to the packet
                temp = BitConverter.GetBytes((UInt16)npp);
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 2;

                // Copy the NPT to the packet
                temp = BitConverter.GetBytes((UInt16)npt);
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 2;

                // Copy the PP to the packet
                temp = BitConverter.GetBytes((UInt16)pp);
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 2;

                // Copy the MP to the packet
                temp = BitConverter.GetBytes((float)mp);
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 4;

                // Copy the FP0 to the packet
                temp = BitConverter.GetBytes(fp0);
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 4;

                // Copy the AP coefficient array to the packet
                for (int i = 0; i < (npp + 1) * (ntp + 1); i++)
                {
                    // Coefficients go out as 4-byte floats from offset 38; 25 slots make up the
                    // 100 bytes up to 138.
                    temp = BitConverter.GetBytes((float)ap[i]);
                    Array.Copy(temp, 0, bytes, idx, temp.Length);
                    idx += temp.Length;
                }

                // Fixed slots again: ap_2 at 138, at at 238, at_2 at 338, each 100 bytes wide.
                idx = 138;

                for (int i = 0; i < (npp + 1) * (ntp + 1); i++)
                {
                    temp = BitConverter.GetBytes((float)ap_2[i]);
                    Array.Copy(temp, 0, bytes, idx, temp.Length);
                    idx += temp.Length;
                }

                idx = 238;

                // Copy the AT coefficient array to the packet
                for (int i = 0; i < (npt + 1) * (ntt + 1); i++)
                {
                    temp = BitConverter.GetBytes((float)at[i]);
                    Array.Copy(temp, 0, bytes, idx, temp.Length);
                    idx += temp.Length;
                }

                idx = 338;

                for (int i = 0; i < (npt + 1) * (ntt + 1); i++)
                {
                    temp = BitConverter.GetBytes((float)at_2[i]);
                    Array.Copy(temp, 0, bytes, idx, temp.Length);
                    idx += temp.Length;
                }

                // 438 is the end of the at_2 slot (338 + 100); the four 16-bit limits run to 446.
                idx = 438;

                // Negative limits wrap in the cast: a tmin of -40 is sent as 65496.
                temp = BitConverter.GetBytes((UInt16)tmin);
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 2;

                temp = BitConverter.GetBytes((UInt16)tmax);
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 2;

                temp = BitConverter.GetBytes((UInt16)pmin);
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 2;

                temp = BitConverter.GetBytes((UInt16)pmax);
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 2;

                // BCDUtitlity.ToBCD supplies the date; only its first 4 bytes are copied, into 446
                // to 449.
                temp = BCDUtitlity.ToBCD(date);
                Array.Copy(temp, 0, bytes, idx, 4);
                idx += 4;

                // span, zero, ft0_2 and fp0_2 fill 450 to 465, ending exactly at the 466-byte
                // length.
                temp = BitConverter.GetBytes(span);
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 4;

                temp = BitConverter.GetBytes(zero);
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 4;

                temp = BitConverter.GetBytes(ft0_2);
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 4;

                temp = BitConverter.GetBytes(fp0_2);
                Array.Copy(temp, 0, bytes, idx, temp.Length);
                idx += 4;

            }//try
            catch
            {
                // No operation
            }//catch

            return bytes;

        }//GetModbusBytes

        /// <summary>
        /// Handler for calculating the pressure
        /// </summary>
        /// <param name="xp">Queried raw pressure frequency</param>
        /// <param name="xt">Queried raw temperature frequency</param>
        /// <returns>Calculated pressure</returns>
        public virtual double CalculatePressure2(double xp, double xt)
        {
            // Any exception during evaluation, such as an index outside ap_2 when (npp + 1) * (ntp
            // + 1) exceeds its length, yields NaN instead of propagating.
            try
            {
                double rtn = 0.0;

                // Raw frequencies are offset by the second-set references and scaled by the base
                // multipliers: xp = 1000, fp0_2 = 900 and mp = 0.01 give 1.0.
                xp -= fp0_2;
                xp *= mp;

                double ft = xt - ft0_2;
                ft *= mt;

                double ai;
                // idx starts one past the last used coefficient and is decremented before each
                // read, so coefficients are consumed from the highest index down.
                int idx = (npp + 1) * (ntp + 1);

                // Nested Horner evaluation: ap_2[k * (ntp + 1) + j] multiplies xp^k * ft^j. With
                // npp = ntp = 1 the result c0 + c1*ft + c2*xp + c3*xp*ft is built as (c3*ft +
                // c2)*xp + (c1*ft + c0).
                for (int i = 0; i <= npp; i++)
                {
                    ai = 0.0;

                    // Multiplying the running total by xp before adding each row raises every
                    // earlier row by one power of xp; on the first pass rtn is still 0, so this
                    // has no effect.
                    rtn *= xp;

                    for (int j = 0; j <= ntp; j++)
                    {
                        // Inner Horner step in ft over the ntp + 1 coefficients belonging to the
                        // current power of xp.
                        ai *= ft;
                        ai += ap_2[--idx];
                    }//for

                    rtn += ai;
                }//for

                // The polynomial is scaled by span and shifted by zero; if npp or ntp is negative
                // the loops add nothing and the result is just zero.
                rtn *= span;
                rtn += zero;

                return rtn;

            }//try
            catch
            {
                return double.NaN;
            }//catch
        }//CalculatePressure2

        /// <summary>
        /// Handler for calculating the temperature 
        /// </summary>
        /// <param name="xp">Queried raw pressure frequency</param>
        /// <param name="xt">Queried raw temperature frequency</param>
        /// <returns>Calculated temperature</returns>
        public virtual double CalculateTemperature2(double xp, double xt)
        {
            // Same evaluation as CalculatePressure2, over at_2 with npt as the degree in xp and
            // ntt as the degree in ft; xp is still scaled by mp, ft by mt, and span and zero are
            // applied at the end.
            try
            {
                double rtn = 0.0;

                xp -= fp0_2;
                xp *= mp;

                double ft = xt - ft0_2;
                ft *= mt;

                double at_;
                int idx = (npt + 1) * (ntt + 1);

                // at_2[k * (ntt + 1) + j] multiplies xp^k * ft^j; for npt = 0 and ntt = 2 this
                // gives at_2[0] + at_2[1]*ft + at_2[2]*ft^2.
                for (int i = 0; i <= npt; i++)
                {
                    at_ = 0.0;

                    rtn *= xp;

                    for (int j = 0; j <= ntt; j++)
                    {
                        at_ *= ft;
                        at_ += this.at_2[--idx];
                    }//for

                    rtn += at_;
                }//for

                rtn *= span;
                rtn += zero;

                return rtn;

            }//try
            catch
            {
                // Returns NaN on any exception, matching CalculatePressure2.
                return double.NaN;
            }//catch
        }//CalculateTemperature2

        /// <summary>
        /// Reads the calibration from a CFF file
        /// </summary>
        /// <param name="filename">CFF file to read</param>
        protected override void ReadFromCFFFile(string filename)
        {
            // Any failure, from a missing file to a line that will not parse, surfaces as
            // LoadCalibrationFromFileFailedException; fields read before the failure keep their
            // new values.
            try
            {
                using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        // Lines are positional: serial, type, units, ntp, pt, mt, ft0, npp, pp,
                        // mp, fp0, the ap terms, ft0_2, fp0_2, ntp and npp again, the ap_2 terms,
                        // span, zero, four limits, date and model; WriteToCFFFile emits the same
                        // order.
                        sn = reader.ReadLine();
                        ct = reader.ReadLine();
                        cu = reader.ReadLine();

                        // Convert.ToInt32 parses with the current culture and returns 0 for the
                        // null ReadLine gives past end of file, so a truncated file can load zeros
                        // here instead of failing.
                        ntp = Convert.ToInt32(reader.ReadLine());
                        pt = Convert.ToInt32(reader.ReadLine());
                        mt = MultiplierConverter.ConvertFromString(reader.ReadLine());

                        ft0 = Convert.ToInt32(reader.ReadLine());

                        npp = Convert.ToInt32(reader.ReadLine());
                        pp = Convert.ToInt32(reader.ReadLine());
                        mp = MultiplierConverter.ConvertFromString(reader.ReadLine());

                        fp0 = Convert.ToInt32(reader.ReadLine());

                        // The ap count uses the first ntp and npp read above.
                        for (int i = 0; i < (ntp + 1) * (npp + 1); i++)
                            ap[i] = CoefficientsConverter.ConvertFromString(reader.ReadLine());

                        ft0_2 = Convert.ToInt32(reader.ReadLine());
                        fp0_2 = Convert.ToInt32(reader.ReadLine());

                        // The second ntp and npp overwrite the first pair, so the ap_2 count and
                        // every later use of these counts follow them; WriteToCFFFile writes the
                        // same pair twice.
                        ntp = Convert.ToInt32(reader.ReadLine());
                        npp = Convert.ToInt32(reader.ReadLine());

                        for (int i = 0; i < (ntp + 1) * (npp + 1); i++)
                            ap_2[i] = CoefficientsConverter.ConvertFromString(reader.ReadLine());

                        // Convert.ToSingle parses with the current culture, so the decimal
                        // separator in the file must match the reading machine's settings.
                        span = Convert.ToSingle(reader.ReadLine());
                        zero = Convert.ToSingle(reader.ReadLine());

                        // Limits may carry a fractional part; the cast truncates toward zero, so
                        // "12.9" becomes 12 and "-3.7" becomes -3.
                        tmin = (int)Convert.ToDouble(reader.ReadLine());
                        tmax = (int)Convert.ToDouble(reader.ReadLine());
                        pmin = (int)Convert.ToDouble(reader.ReadLine());
                        pmax = (int)Convert.ToDouble(reader.ReadLine());

                        // ntt and npt are not read from this file; they come from the CFT reader,
                        // and fields both files carry keep the values from whichever reader runs
                        // last.
                        date = ConvertToDateTime(reader.ReadLine());
                        model = reader.ReadLine();

                    }//using
                }//using
            }//try
            catch
            {
                throw new LoadCalibrationFromFileFailedException();
            }//catch

        }//ReadFromCFFFile

        /// <summary>
        /// Reads the calibration from a CFT file
        /// </summary>
        /// <param name="filename">CFT file to read</param>
        protected override void ReadFromCFTFile(string filename)
        {
            // Mirrors ReadFromCFFFile with ntt and npt in place of ntp and npp and the at and at_2
            // arrays in place of ap and ap_2.
            try
            {
                using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        sn = reader.ReadLine();
                        ct = reader.ReadLine();
                        cu = reader.ReadLine();

                        ntt = Convert.ToInt32(reader.ReadLine());
                        pt = Convert.ToInt32(reader.ReadLine());
                        mt = MultiplierConverter.ConvertFromString(reader.ReadLine());

                        ft0 = Convert.ToInt32(reader.ReadLine());

                        npt = Convert.ToInt32(reader.ReadLine());
                        pp = Convert.ToInt32(reader.ReadLine());
                        mp = MultiplierConverter.ConvertFromString(reader.ReadLine());

                        fp0 = Convert.ToInt32(reader.ReadLine());

                        for (int i = 0; i < (ntt + 1) * (npt + 1); i++)
                            at[i] = CoefficientsConverter.ConvertFromString(reader.ReadLine());

                        ft0_2 = Convert.ToInt32(reader.ReadLine());
                        fp0_2 = Convert.ToInt32(reader.ReadLine());

                        // The repeated ntt and npt replace the first pair and govern the at_2
                        // count.
                        ntt = Convert.ToInt32(reader.ReadLine());
                        npt = Convert.ToInt32(reader.ReadLine());

                        for (int i = 0; i < (ntt + 1) * (npt + 1); i++)
                            at_2[i] = CoefficientsConverter.ConvertFromString(reader.ReadLine());

                        span = Convert.ToSingle(reader.ReadLine());
                        zero = Convert.ToSingle(reader.ReadLine());

                        tmin = (int)Convert.ToDouble(reader.ReadLine());
                        tmax = (int)Convert.ToDouble(reader.ReadLine());
                        pmin = (int)Convert.ToDouble(reader.ReadLine());
                        pmax = (int)Convert.ToDouble(reader.ReadLine());

                        date = ConvertToDateTime(reader.ReadLine());
                        model = reader.ReadLine();
                    }//using
                }//using
            }//try
            catch
            {
                // Wraps every failure in the same exception as the CFF reader.
                throw new LoadCalibrationFromFileFailedException();
            }//catch

        }//ReadFromCFTFile

        /// <summary>
        /// This method will create a Dual Piezo calibration from 
        /// using the CFF and CFT files gneerated by this same software
        /// for a single piezo/TC calibration
        /// </summary>
        /// <param name="filename">The CFF fiilename</param>
        protected void CreateDualCalFromSingle(string filename)
        {
            // Looks for the CFF and CFT files beside filename, whatever its extension, by swapping
            // the extension for CFF_EXT and CFT_EXT.
            string cf = Path.ChangeExtension(filename, CFF_EXT);
            FileInfo info = new FileInfo(cf);

            // A missing CFF stops the build before the CFT is checked, naming only the CFF file.
            if (info != null && !info.Exists)
            {
                throw new CalibrationFileNotFoundException(info.Name);
            }

            // Verify that a valid CFT file exists
            string tcfileName = Path.ChangeExtension(filename, CFT_EXT);
            FileInfo tcfileinfo = new FileInfo(tcfileName);

            if (tcfileinfo != null && !tcfileinfo.Exists)
            {
                // A missing CFT is reported with both file names.
                throw new CalibrationFileNotFoundException(tcfileinfo.Name, info.Name);
            }

            // Read the CFF & CFT file first only
            base.ReadFromCFFFile(cf);
            // The base readers are called, bypassing this class's overrides, so the files are
            // parsed in the single-set layout rather than the dual layout with its repeated counts
            // and second arrays.
            base.ReadFromCFTFile(tcfileName);

            // The second set becomes a copy of the first, so CalculatePressure2 and
            // CalculateTemperature2 evaluate the same polynomials as the base set.
            ft0_2 = ft0;
            fp0_2 = fp0;

            // Only the used terms are copied; ap_2 slots past (ntp + 1) * (npp + 1) keep their
            // earlier values.
            for (int i = 0; i < (ntp + 1) * (npp + 1); i++)
            {
                ap_2[i] = ap[i];
            }//for

            for (int i = 0; i < (ntt + 1) * (npt + 1); i++)
            {
                at_2[i] = at[i];
            }//for
        } //CreateDualCalFromSingle

        /// <summary>
        /// Write the calibration to a CFF file
        /// </summary>
        /// <param name="filename">The CFF file to write</param>
        protected override void WriteToCFFFile(string filename)
        {
            // Any failure is reported as DownloadCalibrationFailedException; FileMode.Create has
            // already truncated an existing file by then, so a failed write can leave it partial.
            try
            {
                using (FileStream stream = new FileStream(filename, FileMode.Create))
                {
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        writer.WriteLine(sn);

                        // The type and unit lines are constants chosen by IsQuartz, not the ct and
                        // cu fields, so whatever ct and cu hold is not written.
                        if (true == IsQuartz)
                        {
                            writer.WriteLine("Pressure");
                            writer.WriteLine("psia");
                        }//if
                        else
                        {
                            writer.WriteLine("pressure");
                            writer.WriteLine("psi");
                        }//else

                        writer.WriteLine(ntp);
                        writer.WriteLine(pt);

                        // For quartz, multipliers are written with 19 fixed decimals; otherwise
                        // with default double formatting, which can use exponent notation for very
                        // small values.
                        if (true == IsQuartz)
                            writer.WriteLine(mt.ToString("F19"));
                        else
                            writer.WriteLine(mt);

                        writer.WriteLine(ft0);

                        writer.WriteLine(npp);
                        writer.WriteLine(pp);

                        if (true == IsQuartz)
                            writer.WriteLine(mp.ToString("F19"));
                        else
                            writer.WriteLine(mp);

                        writer.WriteLine(fp0);

                        // Coefficients use default formatting in both modes.
                        for (int i = 0; i < (ntp + 1) * (npp + 1); i++)
                            writer.WriteLine(ap[i]);

                        // From here the dual layout adds ft0_2, fp0_2, a repeat of ntp and npp,
                        // and the ap_2 terms, in the order ReadFromCFFFile expects.
                        writer.WriteLine(ft0_2);
                        writer.WriteLine(fp0_2);

                        writer.WriteLine(ntp);
                        writer.WriteLine(npp);

                        for (int i = 0; i < (ntp + 1) * (npp + 1); i++)
                            writer.WriteLine(ap_2[i]);

                        // Quartz writes span with 12 decimals and zero with 3, so zero is rounded
                        // to thousandths in the file.
                        if (true == IsQuartz)
                        {
                            writer.WriteLine(span.ToString("F12"));
                            writer.WriteLine(zero.ToString("F3"));
                        }//if
                        else
                        {
                            writer.WriteLine(span);
                            writer.WriteLine(zero);
                        }//else

                        writer.WriteLine(tmin);
                        writer.WriteLine(tmax);
                        writer.WriteLine(pmin);
                        writer.WriteLine(pmax);
                        // The date format depends on IsQuartz, the same choice GetBytes makes.
                        if (true == IsQuartz)
                            writer.WriteLine(date.ToString("dd MMM yyyy"));
                        else
                            writer.WriteLine(date.ToString("d/M/yyyy"));

                        writer.WriteLine(model);

                    }//using
                }//using
            }//try
            catch
            {
                throw new DownloadCalibrationFailedException();
            }//catch
        }//WriteToCFFFile


        /// <summary>
        /// Writes the calibration to a CFT file
        /// </summary>
        /// <param name="filename">CFT file to write</param>
        protected override void WriteToCFTFile(string filename)
        {
            // Same layout as WriteToCFFFile but for the temperature set, with a fixed
            // "Temperature" type line.
            try
            {
                using (FileStream stream = new FileStream(filename, FileMode.Create))
                {
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        writer.WriteLine(sn);
                        writer.WriteLine("Temperature");

                        // The quartz unit line holds a degree sign, which StreamWriter encodes as
                        // UTF-8 by default.
                        if (true == IsQuartz)
                            writer.WriteLine("°C");
                        else
                            writer.WriteLine("DegC");

                        writer.WriteLine(ntt);
                        writer.WriteLine(pt);

                        if (true == IsQuartz)
                            writer.WriteLine(mt.ToString("F19"));
                        else
                            writer.WriteLine(mt);

                        writer.WriteLine(ft0);

                        writer.WriteLine(npt);
                        writer.WriteLine(pp);

                        if (true == IsQuartz)
                            writer.WriteLine(mp.ToString("F19"));
                        else
                            writer.WriteLine(mp);

                        writer.WriteLine(fp0);

                        for (int i = 0; i < (ntt + 1) * (npt + 1); i++)
                            writer.WriteLine(at[i]);

                        writer.WriteLine(ft0_2);
                        writer.WriteLine(fp0_2);

                        // ntt and npt are repeated before at_2, matching the reread in
                        // ReadFromCFTFile.
                        writer.WriteLine(ntt);
                        writer.WriteLine(npt);

                        for (int i = 0; i < (ntt + 1) * (npt + 1); i++)
                            writer.WriteLine(at_2[i]);

                        if (true == IsQuartz)
                        {
                            writer.WriteLine(span.ToString("F12"));
                            writer.WriteLine(zero.ToString("F3"));
                        }//if
                        else
                        {
                            writer.WriteLine(span);
                            writer.WriteLine(zero);
                        }//else

                        writer.WriteLine(tmin);
                        writer.WriteLine(tmax);
                        writer.WriteLine(pmin);
                        writer.WriteLine(pmax);

                        if (true == IsQuartz)
                            writer.WriteLine(date.ToString("dd MMM yyyy"));
                        else
                            writer.WriteLine(date.ToString("d/M/yyyy"));

                        writer.WriteLine(model);
                    }//using

                }//using
            }//try
            catch
            {
                // Same exception as the CFF writer.
                throw new DownloadCalibrationFailedException();
            }//catch
        }//WriteToCFTFile

        /// <summary>
        /// Provides a string representation of the object
        /// </summary>
        /// <returns>String representing the object</returns>
        public override string ToString()
        {
            // Builds a line-per-field dump; first-set fields are labelled with _1 to tell them
            // from the second set.
            StringBuilder builder = new StringBuilder();

            builder.AppendFormat("sn   : {0}\n", sn);
            builder.AppendFormat("ct   : {0}\n", ct);
            builder.AppendFormat("cu   : {0}\n", cu);
            builder.AppendFormat("ntp  : {0}\n", ntp);
            builder.AppendFormat("ntt  : {0}\n", ntt);
            builder.AppendFormat("pt   : {0}\n", pt);
            builder.AppendFormat("mt   : {0}\n", mt);
            builder.AppendFormat("ft0_1: {0}\n", ft0);
            builder.AppendFormat("npp  : {0}\n", npp);
            builder.AppendFormat("npt  : {0}\n", npt);
            builder.AppendFormat("pp   : {0}\n", pp);
            builder.AppendFormat("mp   : {0}\n", mp);
            builder.AppendFormat("fp0_1: {0}\n", fp0);
            builder.AppendFormat("ap_1 :\n");

            // Each array is listed over its full length but stops at the first infinite or NaN
            // entry; if ap[3] is NaN, only entries 0 to 2 appear.
            for (int i = 0; i < ap.Length; i++)
            {
                if (double.IsInfinity(ap[i]) || double.IsNaN(ap[i]))
                    break;
                builder.AppendFormat("\t{0}: {1}\n", i, ap[i]);
            }//for

            builder.AppendFormat("at_1 :\n");

            for (int i = 0; i < at.Length; i++)
            {
                if (double.IsInfinity(at[i]) || double.IsNaN(at[i]))
                    break;
                builder.AppendFormat("\t{0}: {1}\n", i, at[i]);
            }//for

            // Second-set fields come after both first-set arrays, an order that differs from the
            // packet layout.
            builder.AppendFormat("ft0_2: {0}\n", ft0_2);
            builder.AppendFormat("fp0_2: {0}\n", fp0_2);
            builder.AppendFormat("ap_2 :\n");

            for (int i = 0; i < ap_2.Length; i++)
            {
                if (double.IsInfinity(ap_2[i]) || double.IsNaN(ap_2[i]))
                    break;
                builder.AppendFormat("\t{0}: {1}\n", i, ap_2[i]);
            }//for

            builder.AppendFormat("at_2 :\n");

            for (int i = 0; i < at_2.Length; i++)
            {
                if (double.IsInfinity(at_2[i]) || double.IsNaN(at_2[i]))
                    break;
                builder.AppendFormat("\t{0}: {1}\n", i, at_2[i]);
            }//for

            builder.AppendFormat("tmin : {0}\n", tmin);
            builder.AppendFormat("tmax : {0}\n", tmax);
            builder.AppendFormat("pmin : {0}\n", pmin);
            builder.AppendFormat("pmax : {0}\n", pmax);
            // date uses the current culture's default DateTime format here, not either of the
            // formats used for storage.
            builder.AppendFormat("date : {0}\n", date);
            builder.AppendFormat("model: {0}\n", model);
            builder.AppendFormat("span : {0}\n", span);
            builder.AppendFormat("zero : {0}\n", zero);

            // Each line ends with a bare line feed rather than Environment.NewLine.
            return builder.ToString();
        }//ToString

        #endregion //Methods

    }//DualPiezoCalibration

}//namespace Mercury.Lib.HighLevel.Calibration
