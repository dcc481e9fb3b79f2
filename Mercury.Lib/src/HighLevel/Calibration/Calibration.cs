/*
 * Holds one gauge calibration (header strings, polynomial orders, offsets, multipliers, two
 * coefficient tables, limits, date, span and zero) and moves it between several forms. These are a
 * fixed-offset binary block, a line-based pressure .cff file paired with a temperature .cft file,
 * and two compact float layouts for modbus and wellhead recorders. CalculatePressure and
 * CalculateTemperature evaluate the stored coefficients as two-variable polynomials of normalised
 * raw readings, then apply span and zero. The IsQuartz flag selects text formats for the date and
 * numbers, and CheckQuartz recognises the quartz form in a written file. Readers overwrite the
 * shared fields in place, so whichever runs last decides them.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using SharedLibs;
using Mercury.Lib.HighLevel.Calibration.Exceptions;

namespace Mercury.Lib.HighLevel.Calibration
{
	/// <summary>
	/// Provides access to the calibration class.
	/// </summary>
	public class Calibration : CalibrationBase, ICalculatePressure, ICalculateTemperature, IAtmosphericCorrection, IModbusBytes, IWellheadRecorderBytes
	{
		/// <summary>
		/// Defines the calibration file extension for pressure.
		/// </summary>
		protected const string CFF_EXT = "cff";

		/// <summary>
		/// Defines the calibration file extension for temperature.
		/// </summary>
		protected const string CFT_EXT = "cft";

		/// <summary>
		/// Saves a static instance of the random class.
		/// </summary>
		protected static Random _rand = new Random ((int)DateTime.Now.Ticks);

		/// <summary>
		/// Initialize the class.
		/// </summary>
		/// <param name="multiplierConverter">Multiplier convertor.</param>
		/// <param name="coefficientsConverter">Coefficients convertor.</param>
		public Calibration (IFloatingPointConverter multiplierConverter, IFloatingPointConverter coefficientsConverter) : base (multiplierConverter, coefficientsConverter) { }

		/// <summary>
		/// Initialize the class.
		/// </summary>
		/// <param name="rhs">Class to copy from.</param>
		public Calibration (Calibration rhs) : base (rhs) { }

		/// <summary>
		/// Clones the instance.
		/// </summary>
		public override CalibrationBase Clone ()
		{
			// Delegates to the copy constructor, so the clone holds exactly what the base copy
			// constructor copies from this instance.
			return new Calibration (this);
		}

		/// <summary>
		/// Reads the calibration data from the buffer
		/// </summary>
		public override void Read (byte[] buffer)
		{
			// Any failure inside, from the explicit null and length checks or from a conversion,
			// is rethrown as a bare LoadCalibrationFailedException, so callers see one exception
			// type and not the original cause.
			try {
				if (buffer == null) {
					throw new LoadCalibrationFailedException ();
				}
				if (buffer.Length < TOTAL_LENGTH) {
					throw new LoadCalibrationFailedException ();
				}
				// The layout puts three 20-byte strings at 0, 20 and 40, then ntp 60, ntt 64, pt
				// 68, mt in an 8-byte slot at 72, ft0 80, npp 84, npt 88, pp 92, mp in an 8-byte
				// slot at 96, fp0 104, and pressure coefficients from 108. GetBytes writes the
				// same offsets.
				int i = 0;
				sn = ByteUtilities.GetString (buffer, i, 20);
				i += 20;
				ct = ByteUtilities.GetString (buffer, i, 20);
				i += 20;
				cu = ByteUtilities.GetString (buffer, i, 20);
				i += 20;
				ntp = BitConverter.ToInt32 (buffer, i);
				i += 4;
				ntt = BitConverter.ToInt32 (buffer, i);
				i += 4;
				pt = BitConverter.ToInt32 (buffer, i);
				i += 4;
				// The multiplier slot advances a fixed 8 bytes whatever the converter decodes from
				// it.
				mt = MultiplierConverter.ConvertFromBytes (buffer, i);
				i += 8;
				ft0 = BitConverter.ToInt32 (buffer, i);
				i += 4;
				npp = BitConverter.ToInt32 (buffer, i);
				i += 4;
				npt = BitConverter.ToInt32 (buffer, i);
				i += 4;
				pp = BitConverter.ToInt32 (buffer, i);
				i += 4;
				mp = MultiplierConverter.ConvertFromBytes (buffer, i);
				i += 8;
				fp0 = BitConverter.ToInt32 (buffer, i);
				i += 4;
				// Reads every slot of ap, not just the (npp+1)*(ntp+1) in use. Each slot is 8
				// bytes with a DoubleFloatingPointConverter and 4 otherwise, mirroring GetBytes,
				// which advances by the converter's output length.
				for (int x = 0; x < ap.Length; x++) {
					ap [x] = CoefficientsConverter.ConvertFromBytes (buffer, i);
					i += 4;
					if (CoefficientsConverter is DoubleFloatingPointConverter) {
						i += 4;
					}
				}
				// Jumps to the fixed start of the temperature table, so the pressure region 108 to
				// 307 keeps its place whatever number of coefficients were read.
				i = 308;
				for (int x = 0; x < at.Length; x++) {
					at [x] = CoefficientsConverter.ConvertFromBytes (buffer, i);
					i += 4;
					if (CoefficientsConverter is DoubleFloatingPointConverter) {
						i += 4;
					}
				}
				// The footer holds four int limits at 508 to 523, a 20-byte date string at 524, a
				// 20-byte model at 544, then span at 564 and zero at 568 as 4-byte floats, ending
				// at 572.
				i = 508;
				tmin = BitConverter.ToInt32 (buffer, i);
				i += 4;
				tmax = BitConverter.ToInt32 (buffer, i);
				i += 4;
				pmin = BitConverter.ToInt32 (buffer, i);
				i += 4;
				pmax = BitConverter.ToInt32 (buffer, i);
				i += 4;
				// The date is stored as text, in whichever format GetBytes chose from IsQuartz,
				// and is handed to ConvertToDateTime.
				date = ConvertToDateTime (ByteUtilities.GetString (buffer, i, 20));
				i += 20;
				model = ByteUtilities.GetString (buffer, i, 20);
				i += 20;
				span = BitConverter.ToSingle (buffer, i);
				i += 4;
				zero = BitConverter.ToSingle (buffer, i);
				i += 4;

			} catch {
				throw new LoadCalibrationFailedException ();
			}
		}

		/// <summary>
		/// Reads the calibration data from the file.
		/// </summary>
		public override void Read (string filename)
		{
			// ChangeExtension replaces any extension, so a base name such as unit.txt resolves to
			// unit.cff and unit.cft; both must exist before either is read.
			string pfilename = Path.ChangeExtension (filename, CFF_EXT);
			FileInfo pfile = new FileInfo (pfilename);
			if (pfile != null && (!pfile.Exists)) {
				throw new CalibrationFileNotFoundException (pfile.Name);
			}

			string tfilename = Path.ChangeExtension (filename, CFT_EXT);
			FileInfo tfile = new FileInfo (tfilename);
			if (tfile != null && (!tfile.Exists)) {
				// The exception for a missing temperature file also carries the pressure file's
				// name.
				throw new CalibrationFileNotFoundException (tfile.Name, pfile.Name);
			}
			// Order matters. The .cft repeats sn, ct, cu, pt, mt, ft0, pp, mp, fp0, span, zero,
			// limits, date and model, so its values replace those from the .cff. Only ntp, npp and
			// ap come solely from the .cff, and only ntt, npt and at from the .cft.
			ReadFromCFFFile (pfilename);
			ReadFromCFTFile (tfilename);
		}

		/// <summary>
		/// Writes the calibration data to the file.
		/// </summary>
		public override void Write (string filename)
		{
			// The pressure file is written first; if that throws, the temperature file isn't
			// written.
			WriteToCFFFile (Path.ChangeExtension (filename, CFF_EXT));
			WriteToCFTFile (Path.ChangeExtension (filename, CFT_EXT));
		}

		/// <summary>
		/// Returns a byte array for the calibration.
		/// </summary>
		public override byte[] GetBytes ()
		{
			// Starting from an all-0xFF block leaves unused coefficient slots as 0xFF. The empty
			// catch returns the buffer as filled so far instead of throwing, with every byte after
			// a failed step still 0xFF.
			byte[] buffer = ByteUtilities.Create0xFFByteArray (TOTAL_LENGTH);
			try {
				byte[] tb;
				int i = 0;

				ByteUtilities.SetString (ref buffer, i, 20, sn);
				i += 20;
				ByteUtilities.SetString (ref buffer, i, 20, ct);
				i += 20;
				ByteUtilities.SetString (ref buffer, i, 20, cu);
				i += 20;
				tb = BitConverter.GetBytes (ntp);
				Array.Copy (tb, 0, buffer, i, 4);
				i += 4;
				tb = BitConverter.GetBytes (ntt);
				Array.Copy (tb, 0, buffer, i, 4);
				i += 4;
				tb = BitConverter.GetBytes (pt);
				Array.Copy (tb, 0, buffer, i, 4);
				i += 4;
				// Copies the converter's full output but advances a fixed 8 bytes, keeping later
				// offsets identical to those Read expects.
				tb = MultiplierConverter.ConvertToBytes (mt);
				Array.Copy (tb, 0, buffer, i, tb.Length);
				i += 8;
				tb = BitConverter.GetBytes (ft0);
				Array.Copy (tb, 0, buffer, i, 4);
				i += 4;
				tb = BitConverter.GetBytes (npp);
				Array.Copy (tb, 0, buffer, i, 4);
				i += 4;
				tb = BitConverter.GetBytes (npt);
				Array.Copy (tb, 0, buffer, i, 4);
				i += 4;
				tb = BitConverter.GetBytes (pp);
				Array.Copy (tb, 0, buffer, i, 4);
				i += 4;
				tb = MultiplierConverter.ConvertToBytes (mp);
				Array.Copy (tb, 0, buffer, i, tb.Length);
				i += 8;
				tb = BitConverter.GetBytes (fp0);
				Array.Copy (tb, 0, buffer, i, 4);
				i += 4;
				// Only the coefficients in use are written, each taking the converter's output
				// length: npp=2 and ntp=3 write 12 values, 48 bytes with 4-byte coefficients.
				for (int x = 0; x < ((npp + 1) * (ntp + 1)); x++) {
					tb = CoefficientsConverter.ConvertToBytes (ap [x]);
					Array.Copy (tb, 0, buffer, i, tb.Length);
					i += tb.Length;
				}
				i = 308;
				for (int x = 0; x < (npt + 1) * (ntt + 1); x++) {
					tb = CoefficientsConverter.ConvertToBytes (at [x]);
					Array.Copy (tb, 0, buffer, i, tb.Length);
					i += tb.Length;
				}
				i = 508;
				tb = BitConverter.GetBytes (tmin);
				Array.Copy (tb, 0, buffer, i, 4);
				i += 4;
				tb = BitConverter.GetBytes (tmax);
				Array.Copy (tb, 0, buffer, i, 4);
				i += 4;
				tb = BitConverter.GetBytes (pmin);
				Array.Copy (tb, 0, buffer, i, 4);
				i += 4;
				tb = BitConverter.GetBytes (pmax);
				Array.Copy (tb, 0, buffer, i, 4);
				i += 4;
				// Quartz dates are written as two-digit day, abbreviated month name and year,
				// others as slash-separated day/month/year.
				if (IsQuartz) {
					ByteUtilities.SetString (ref buffer, i, 20, date.ToString ("dd MMM yyyy"));
				} else {
					ByteUtilities.SetString (ref buffer, i, 20, date.ToString ("d/M/yyyy"));
				}
				i += 20;
				ByteUtilities.SetString (ref buffer, i, 20, model);
				i += 20;
				tb = BitConverter.GetBytes (span);
				Array.Copy (tb, 0, buffer, i, 4);
				i += 4;
				tb = BitConverter.GetBytes (zero);
				Array.Copy (tb, 0, buffer, i, 4);
				i += 4;
			} catch {
			}
			return buffer;
		}

		///<summary>
		///Calculates the pressure.
		///</summary>
		virtual public double CalculatePressure (double xp, double xt)
		{
			// All arithmetic here is single precision, since the inputs and multipliers are cast
			// to float, unlike CalculateTemperature which stays in double.
			float xpo = (float)xp;
			float xto = (float)xt;
			float z;

			try {
				z = 0;
				// Normalises the raw readings as xp' = (xp - fp0)*mp and xt' = (xt - ft0)*mt
				// before evaluation.
				xpo -= fp0;
				xpo *= (float)mp;
				xto -= ft0;
				xto *= (float)mt;

				float s;
				// Nested Horner evaluation reads ap from the end, so ap[p*(ntp+1)+t] is the
				// coefficient of xp'^p * xt'^t. With npp=ntp=1, j starts at 4 and the result is
				// ap[0] + ap[1]*xt' + ap[2]*xp' + ap[3]*xp'*xt'.
				int j = (npp + 1) * (ntp + 1);
				for (int p = 0; p <= npp; p++) {
					s = 0;
					z *= xpo;
					for (int i = 0; i <= ntp; i++) {
						s *= xto;
						s += (float)ap [--j];
					}
					z += s;
				}
				// Span scales and zero offsets the polynomial value as the last step.
				z *= span;
				z += zero;
				return z;
			} catch {
				return double.NaN;
			}
		}

		/// <summary>
		/// Calculates the temperature.
		/// </summary>
		virtual public double CalculateTemperature (double xp, double xt)
		{
			// Uses the same normalisation and nested evaluation as CalculatePressure, but in
			// double precision over the at table. Here npt is the pressure order and ntt the
			// temperature order, so at[p*(ntt+1)+t] multiplies xp'^p * xt'^t. The shared span and
			// zero are applied to this result too, and any exception gives NaN.
			try {

				double z = 0;
				xp -= fp0;
				xp *= mp;
				xt -= ft0;
				xt *= mt;

				double s;
				int j = (npt + 1) * (ntt + 1);
				for (int p = 0; p <= npt; p++) {
					s = 0;
					z *= xp;
					for (int i = 0; i <= ntt; i++) {
						s *= xt;
						s += at [--j];
					}
					z += s;
				}
				z *= span;
				z += zero;
				return z;
			} catch {
				return double.NaN;
			}
		}

		/// <summary>
		/// Compensates the pressure.
		/// </summary>
		virtual public double CompensatePressure (double zint, double maxcalp)
		{
			// A matching reading becomes 14.5 plus NextDouble()/100, a value from 14.5 up to but
			// not including 14.51. zint 10 with maxcalp 1500 is replaced; zint 200 with maxcalp
			// 1500 meets no condition and returns unchanged.
			try {
				// random number for badly calibrated instruments
				if ((zint < 25 && maxcalp > 1200) ||
				    (zint < 25 && maxcalp > 5000) ||
				    (zint < 300 && maxcalp > 23000)) {
					zint = (_rand.NextDouble () / 100) + 14.5;
				}
				return zint;
			} catch {
				return double.NaN;
			}
		}

		/// <summary>
		/// Returns a byte array of the calibration for modbus.
		/// </summary>
		virtual public byte[] GetModbusBytes ()
		{
			// The 466-byte block starts all 0xFF. Integer fields are cast to ushort, so only
			// values in 0..65535 round-trip, and multipliers and coefficients are narrowed to
			// float. Data ends at 458, leaving the last 8 bytes 0xFF.
			byte[] buffer = ByteUtilities.Create0xFFByteArray (466);
			try {

				byte[] tb;
				// serial number of instrument: 10 bytes: 0
				int i = 0;
				ByteUtilities.SetString (ref buffer, i, 10, sn);
				i += 10;
				// ntp: 2 bytes: integer 10
				tb = BitConverter.GetBytes ((ushort)ntp);
				Array.Copy (tb, 0, buffer, i, 2);
				i += 2;
				// ntt: 2 bytes: integer 12
				tb = BitConverter.GetBytes ((ushort)ntt);
				Array.Copy (tb, 0, buffer, i, 2);
				i += 2;
				// pt: 2 bytes: integer 14
				tb = BitConverter.GetBytes ((ushort)pt);
				Array.Copy (tb, 0, buffer, i, 2);
				i += 2;
				// mt: 4 bytes: floating point 16
				tb = BitConverter.GetBytes ((float)mt);
				Array.Copy (tb, 0, buffer, i, tb.Length);
				i += 4;
				// ft0: 4 bytes: 20
				tb = BitConverter.GetBytes (ft0);
				Array.Copy (tb, 0, buffer, i, 4);
				i += 4;
				// npp: 2 bytes: integer 24
				tb = BitConverter.GetBytes ((ushort)npp);
				Array.Copy (tb, 0, buffer, i, 2);
				i += 2;
				// npt: 2 bytes: integer 26
				tb = BitConverter.GetBytes ((ushort)npt);
				Array.Copy (tb, 0, buffer, i, 2);
				i += 2;
				// pp: 2 bytes: integer 28
				tb = BitConverter.GetBytes ((ushort)pp);
				Array.Copy (tb, 0, buffer, i, 2);
				i += 2;
				// mp: 4 bytes: floating point 30
				tb = BitConverter.GetBytes ((float)mp);
				Array.Copy (tb, 0, buffer, i, tb.Length);
				i += 4;
				// fp0: 4 bytes: 34
				tb = BitConverter.GetBytes (fp0);
				Array.Copy (tb, 0, buffer, i, 4);
				i += 4;
				// ap: floating point 38
				for (int x = 0; x < ((npp + 1) * (ntp + 1)); x++) {
					tb = BitConverter.GetBytes ((float)ap [x]);
					Array.Copy (tb, 0, buffer, i, tb.Length);
					i += tb.Length;
				}
				// The temperature table spans 238 to 437, again 50 float slots, starting at a
				// fixed offset whatever the pressure table wrote.
				i = 238;
				// at: floating point 238
				for (int x = 0; x < (npt + 1) * (ntt + 1); x++) {
					tb = BitConverter.GetBytes ((float)at [x]);
					Array.Copy (tb, 0, buffer, i, tb.Length);
					i += tb.Length;
				}
				i = 438;
				// tmin: 2 bytes: integer 438
				tb = BitConverter.GetBytes ((ushort)tmin);
				Array.Copy (tb, 0, buffer, i, 2);
				i += 2;
				// tmax: 2 bytes: integer 440
				tb = BitConverter.GetBytes ((ushort)tmax);
				Array.Copy (tb, 0, buffer, i, 2);
				i += 2;
				// pmin: 2 bytes: integer 442
				tb = BitConverter.GetBytes ((ushort)pmin);
				Array.Copy (tb, 0, buffer, i, 2);
				i += 2;
				// pmax: 2 bytes: integer 444
				tb = BitConverter.GetBytes ((ushort)pmax);
				Array.Copy (tb, 0, buffer, i, 2);
				i += 2;
				// Date of calibration: 4 byte BCD: integer 446
				tb = BCDUtitlity.ToBCD (date);
				Array.Copy (tb, 0, buffer, i, 4);
				i += 4;
				// span: 4 byte float: 450
				tb = BitConverter.GetBytes (span);
				Array.Copy (tb, 0, buffer, i, 4);
				i += 4;
				// zero: 4 byte float: 454
				tb = BitConverter.GetBytes (zero);
				Array.Copy (tb, 0, buffer, i, 4);
				i += 4;
				// 458: array/cal end
			} catch {
			}
			return buffer;
		}

		/// <summary>
		/// Checks the quartz value.
		/// This works on the template name and the presence of '/' 
		/// as semi-calibrated instruments have "pressure" as the header, without a capital P.
		/// </summary>
		/// <returns><c>true</c> if this instrument is quartz; otherwise, <c>false</c>.</returns>
		/// <param name="filename">Filename.</param>
		virtual protected bool CheckQuartz (string filename)
		{
			// Reads and trims the whole file, then matches its last two lines. The pattern needs
			// CRLF separators and .* can't cross a newline, so group 1 is the second-to-last line
			// and group 2 the last, which are the date and model in files written here. It returns
			// true only when that date has no '/' and the model contains DXB. A non-matching text
			// or any exception gives false.
			try {
				using (FileStream fs = new FileStream (filename, FileMode.Open, FileAccess.Read)) {
					using (StreamReader sr = new StreamReader (fs)) {

						string data = sr.ReadToEnd ().Trim ();

						Regex reDate = new Regex (@"\r\n(.*)\r\n(.*)$");
						Match match = reDate.Match (data);
						bool isStandardDate = false;
						bool isQuartz = false;
						if (match.Groups.Count >= 2)
							isStandardDate = match.Groups [1].ToString ().Contains ("/");
						if (match.Groups.Count >= 3)
							isQuartz = match.Groups [2].ToString ().Contains ("DXB");

						return (!isStandardDate) && isQuartz;
					}
				}
			} catch {
				return false;
			}
		}

		///<summary>
		///Reading from cff file.
		///</summary>
		virtual protected void ReadFromCFFFile (string filename)
		{
			// Expects one value per line in the order WriteToCFFFile emits and parses numbers with
			// the current culture. Any parse or IO failure surfaces as
			// LoadCalibrationFromFileFailedException without the underlying cause.
			try {
				using (FileStream fs = new FileStream (filename, FileMode.Open, FileAccess.Read)) {
					using (StreamReader sr = new StreamReader (fs)) {
						sn = sr.ReadLine ();
						ct = sr.ReadLine ();
						cu = sr.ReadLine ();
						ntp = Convert.ToInt32 (sr.ReadLine ());
						pt = Convert.ToInt32 (sr.ReadLine ());
						mt = MultiplierConverter.ConvertFromString (sr.ReadLine ());
						ft0 = Convert.ToInt32 (sr.ReadLine ());
						npp = Convert.ToInt32 (sr.ReadLine ());
						pp = Convert.ToInt32 (sr.ReadLine ());
						mp = MultiplierConverter.ConvertFromString (sr.ReadLine ());
						fp0 = Convert.ToInt32 (sr.ReadLine ());
						// The line count depends on ntp and npp parsed above: ntp=3 and npp=2 read
						// 12 coefficient lines.
						for (int i = 0; i < (ntp + 1) * (npp + 1); ++i) {
							ap [i] = CoefficientsConverter.ConvertFromString (sr.ReadLine ());
						}
						span = Convert.ToSingle (sr.ReadLine ());
						zero = Convert.ToSingle (sr.ReadLine ());
						tmin = (int)Convert.ToDouble (sr.ReadLine ());
						tmax = (int)Convert.ToDouble (sr.ReadLine ());
						pmin = (int)Convert.ToDouble (sr.ReadLine ());
						pmax = (int)Convert.ToDouble (sr.ReadLine ());
						date = ConvertToDateTime (sr.ReadLine ());
						model = sr.ReadLine ();
					}
				}
			} catch {
				throw new LoadCalibrationFromFileFailedException ();
			}
		}

		///<summary>
		///Reading from cft file.
		///</summary>
		virtual protected void ReadFromCFTFile (string filename)
		{
			// Follows the same line order as the pressure file, but reads ntt and npt as orders
			// and fills the at table. Every other field overwrites the value ReadFromCFFFile set.
			try {
				using (FileStream fs = new FileStream (filename, FileMode.Open, FileAccess.Read)) {
					using (StreamReader sr = new StreamReader (fs)) {
						sn = sr.ReadLine ();
						ct = sr.ReadLine ();
						cu = sr.ReadLine ();
						ntt = Convert.ToInt32 (sr.ReadLine ());
						pt = Convert.ToInt32 (sr.ReadLine ());
						mt = MultiplierConverter.ConvertFromString (sr.ReadLine ());
						ft0 = Convert.ToInt32 (sr.ReadLine ());
						npt = Convert.ToInt32 (sr.ReadLine ());
						pp = Convert.ToInt32 (sr.ReadLine ());
						mp = MultiplierConverter.ConvertFromString (sr.ReadLine ());
						fp0 = Convert.ToInt32 (sr.ReadLine ());
						for (int i = 0; i < ((ntt + 1) * (npt + 1)); ++i) {
							at [i] = CoefficientsConverter.ConvertFromString (sr.ReadLine ());
						}
						span = Convert.ToSingle (sr.ReadLine ());
						zero = Convert.ToSingle (sr.ReadLine ());
						tmin = (int)Convert.ToDouble (sr.ReadLine ());
						tmax = (int)Convert.ToDouble (sr.ReadLine ());
						pmin = (int)Convert.ToDouble (sr.ReadLine ());
						pmax = (int)Convert.ToDouble (sr.ReadLine ());
						date = ConvertToDateTime (sr.ReadLine ());
						model = sr.ReadLine ();
					}
				}
			} catch {
				throw new LoadCalibrationFromFileFailedException ();
			}
		}

		///<summary>
		///Writing to cff file.
		///</summary>
		virtual protected void WriteToCFFFile (string filename)
		{
			// FileMode.Create truncates an existing file. The second and third lines are fixed
			// header text, not the ct and cu fields. Quartz files use F19 multipliers, F12 span,
			// F3 zero and a slash-free date, which is how CheckQuartz tells them apart. Numbers
			// are written with the current culture, as the readers parse them.
			try {
				using (FileStream fs = new FileStream (filename, FileMode.Create)) {
					using (StreamWriter sw = new StreamWriter (fs)) {
						sw.WriteLine (sn);
						if (IsQuartz) {
							sw.WriteLine ("Pressure");
							sw.WriteLine ("psia");
						} else {
							sw.WriteLine ("pressure");
							sw.WriteLine ("psi");
						}
						sw.WriteLine (ntp);
						sw.WriteLine (pt);
						if (IsQuartz) {
							sw.WriteLine (mt.ToString ("F19"));
						} else {
							sw.WriteLine (mt);
						}
						sw.WriteLine (ft0);
						sw.WriteLine (npp);
						sw.WriteLine (pp);
						if (IsQuartz) {
							sw.WriteLine (mp.ToString ("F19"));
						} else {
							sw.WriteLine (mp);
						}
						sw.WriteLine (fp0);
						// Writes exactly the number of coefficient lines ReadFromCFFFile will
						// count back from ntp and npp.
						for (int i = 0; i < (ntp + 1) * (npp + 1); i++) {
							sw.WriteLine (ap [i]);
						}
						if (IsQuartz) {
							sw.WriteLine (span.ToString ("F12"));
							sw.WriteLine (zero.ToString ("F3"));
						} else {
							sw.WriteLine (span);
							sw.WriteLine (zero);
						}
						sw.WriteLine (tmin);
						sw.WriteLine (tmax);
						sw.WriteLine (pmin);
						sw.WriteLine (pmax);
						if (IsQuartz) {
							sw.WriteLine (date.ToString ("dd MMM yyyy"));
						} else {
							sw.WriteLine (date.ToString ("d/M/yyyy"));
						}
						sw.WriteLine (model);
					}
				}
			} catch {
				throw new DownloadCalibrationFailedException ();
			}
		}

		///<summary>
		///Writing to cft file.
		///</summary>
		virtual protected void WriteToCFTFile (string filename)
		{
			// Mirrors WriteToCFFFile with a fixed Temperature header, a °C or DegC unit by
			// IsQuartz, ntt and npt as orders and the at table, in the line order ReadFromCFTFile
			// expects.
			try {
				using (FileStream fs = new FileStream (filename, FileMode.Create)) {
					using (StreamWriter sw = new StreamWriter (fs)) {
						sw.WriteLine (sn);
						sw.WriteLine ("Temperature");
						if (IsQuartz) {
							sw.WriteLine ("°C");
						} else {
							sw.WriteLine ("DegC");
						}
						sw.WriteLine (ntt);
						sw.WriteLine (pt);
						if (IsQuartz) {
							sw.WriteLine (mt.ToString ("F19"));
						} else {
							sw.WriteLine (mt);
						}
						sw.WriteLine (ft0);
						sw.WriteLine (npt);
						sw.WriteLine (pp);
						if (IsQuartz) {
							sw.WriteLine (mp.ToString ("F19"));
						} else {
							sw.WriteLine (mp);
						}
						sw.WriteLine (fp0);
						for (int i = 0; i < (ntt + 1) * (npt + 1); i++) {
							sw.WriteLine (at [i]);
						}
						if (IsQuartz) {
							sw.WriteLine (span.ToString ("F12"));
							sw.WriteLine (zero.ToString ("F3"));
						} else {
							sw.WriteLine (span);
							sw.WriteLine (zero);
						}
						sw.WriteLine (tmin);
						sw.WriteLine (tmax);
						sw.WriteLine (pmin);
						sw.WriteLine (pmax);
						if (IsQuartz) {
							sw.WriteLine (date.ToString ("dd MMM yyyy"));
						} else {
							sw.WriteLine (date.ToString ("d/M/yyyy"));
						}
						sw.WriteLine (model);
					}
				}
			} catch {
				throw new DownloadCalibrationFailedException ();
			}
		}

		///<summary>
		///Converts the object to string.
		///</summary>
		public override string ToString ()
		{
			// Prints each field on its own line. Each coefficient list stops at its first NaN or
			// infinite entry, so later slots are never shown even if they hold values.
			StringBuilder sb = new StringBuilder ();
			sb.AppendFormat ("sn   : {0}\n", sn);
			sb.AppendFormat ("ct   : {0}\n", ct);
			sb.AppendFormat ("cu   : {0}\n", cu);
			sb.AppendFormat ("ntp  : {0}\n", ntp);
			sb.AppendFormat ("ntt  : {0}\n", ntt);
			sb.AppendFormat ("pt   : {0}\n", pt);
			sb.AppendFormat ("mt   : {0}\n", mt);
			sb.AppendFormat ("ft0  : {0}\n", ft0);
			sb.AppendFormat ("npp  : {0}\n", npp);
			sb.AppendFormat ("npt  : {0}\n", npt);
			sb.AppendFormat ("pp   : {0}\n", pp);
			sb.AppendFormat ("mp   : {0}\n", mp);
			sb.AppendFormat ("fp0  : {0}\n", fp0);
			sb.AppendFormat ("ap   :\n");
			for (int i = 0; i < ap.Length; ++i) {
				if (double.IsInfinity (ap [i]) || double.IsNaN (ap [i])) {
					break;
				}
				sb.AppendFormat ("\t{0}: {1}\n", i, ap [i]);
			}
			sb.AppendFormat ("at   :\n");
			for (int i = 0; i < at.Length; ++i) {
				if (double.IsInfinity (at [i]) || double.IsNaN (at [i])) {
					break;
				}
				sb.AppendFormat ("\t{0}: {1}\n", i, at [i]);
			}
			sb.AppendFormat ("tmin : {0}\n", tmin);
			sb.AppendFormat ("tmax : {0}\n", tmax);
			sb.AppendFormat ("pmin : {0}\n", pmin);
			sb.AppendFormat ("pmax : {0}\n", pmax);
			sb.AppendFormat ("date : {0}\n", date);
			sb.AppendFormat ("model: {0}\n", model);
			sb.AppendFormat ("span : {0}\n", span);
			sb.AppendFormat ("zero : {0}\n", zero);
			return sb.ToString ();
		}

		/// <summary>
		/// Gets the well head recorder pressure bytes.
		/// </summary>
		/// <returns>The well head recorder pressure bytes.</returns>
		virtual public byte[] GetWellHeadRecorderPressureBytes ()
		{
			// The 248-byte block starts all 0xFF and follows the modbus layout without the serial
			// number: ntp 0, ntt 2, pt 4, mt 6, ft0 10, npp 14, npt 16, pp 18, mp 20, fp0 24, ap
			// from 28. The same ushort and float narrowing applies.
			byte[] buffer = ByteUtilities.Create0xFFByteArray (248);
			try {
				byte[] tb;
				int i = 0;
				tb = BitConverter.GetBytes ((ushort)ntp);
				Array.Copy (tb, 0, buffer, i, 2);
				i += 2;
				tb = BitConverter.GetBytes ((ushort)ntt);
				Array.Copy (tb, 0, buffer, i, 2);
				i += 2;
				tb = BitConverter.GetBytes ((ushort)pt);
				Array.Copy (tb, 0, buffer, i, 2);
				i += 2;
				tb = BitConverter.GetBytes ((float)mt);
				Array.Copy (tb, 0, buffer, i, tb.Length);
				i += 4;
				tb = BitConverter.GetBytes (ft0);
				Array.Copy (tb, 0, buffer, i, 4);
				i += 4;
				tb = BitConverter.GetBytes ((ushort)npp);
				Array.Copy (tb, 0, buffer, i, 2);
				i += 2;
				tb = BitConverter.GetBytes ((ushort)npt);
				Array.Copy (tb, 0, buffer, i, 2);
				i += 2;
				tb = BitConverter.GetBytes ((ushort)pp);
				Array.Copy (tb, 0, buffer, i, 2);
				i += 2;
				tb = BitConverter.GetBytes ((float)mp);
				Array.Copy (tb, 0, buffer, i, tb.Length);
				i += 4;
				tb = BitConverter.GetBytes (fp0);
				Array.Copy (tb, 0, buffer, i, 4);
				i += 4;
				// The pressure table spans 28 to 127, room for 25 floats.
				for (int x = 0; x < ((npp + 1) * (ntp + 1)); x++) {
					tb = BitConverter.GetBytes ((float)ap [x]);
					Array.Copy (tb, 0, buffer, i, tb.Length);
					i += tb.Length;
				}
				// The temperature table spans 128 to 227, room for 25 floats.
				i = 128;
				for (int x = 0; x < (npt + 1) * (ntt + 1); x++) {
					tb = BitConverter.GetBytes ((float)at [x]);
					Array.Copy (tb, 0, buffer, i, tb.Length);
					i += tb.Length;
				}
				// Limits take 228 to 235, the 4-byte BCD date 236, span 240 and zero 244, filling
				// the buffer exactly to 248.
				i = 228;
				tb = BitConverter.GetBytes ((ushort)tmin);
				Array.Copy (tb, 0, buffer, i, 2);
				i += 2;
				tb = BitConverter.GetBytes ((ushort)tmax);
				Array.Copy (tb, 0, buffer, i, 2);
				i += 2;
				tb = BitConverter.GetBytes ((ushort)pmin);
				Array.Copy (tb, 0, buffer, i, 2);
				i += 2;
				tb = BitConverter.GetBytes ((ushort)pmax);
				Array.Copy (tb, 0, buffer, i, 2);
				i += 2;
				tb = BCDUtitlity.ToBCD (date);
				Array.Copy (tb, 0, buffer, i, 4);
				i += 4;
				tb = BitConverter.GetBytes (span);
				Array.Copy (tb, 0, buffer, i, 4);
				i += 4;
				tb = BitConverter.GetBytes (zero);
				Array.Copy (tb, 0, buffer, i, 4);
				i += 4;
			} catch {
			}
			return buffer;
		}

		/// <summary>
		/// Reads from buffer.
		/// </summary>
		/// <param name="buffer">Buffer.</param>
		public void ReadFromWHRModbusBytes (byte[] buffer)
		{
			// Uses the same offsets as GetWellHeadRecorderPressureBytes, but ushort fields come
			// back as 0..65535: a tmin of -5 is written as 65531 and read back as 65531. Null,
			// short or undecodable input raises LoadCalibrationFailedException.
			try {
				if (buffer == null) {
					throw new LoadCalibrationFailedException ();
				}
				if (buffer.Length < 248) {
					throw new LoadCalibrationFailedException ();
				}
				int i = 0;
				ntp = BitConverter.ToUInt16 (buffer, i);
				i += 2;
				ntt = BitConverter.ToUInt16 (buffer, i);
				i += 2;
				pt = BitConverter.ToUInt16 (buffer, i);
				i += 2;
				mt = BitConverter.ToSingle (buffer, i);
				i += 4;
				ft0 = BitConverter.ToInt32 (buffer, i);
				i += 4;
				npp = BitConverter.ToUInt16 (buffer, i);
				i += 2;
				npt = BitConverter.ToUInt16 (buffer, i);
				i += 2;
				pp = BitConverter.ToUInt16 (buffer, i);
				i += 2;
				mp = BitConverter.ToSingle (buffer, i);
				i += 4;
				fp0 = BitConverter.ToInt32 (buffer, i);
				i += 4;
				// Fills every ap slot from 4-byte floats; slots the writer left as 0xFF decode to
				// NaN, where ToString stops listing.
				for (int x = 0; x < ap.Length; x++) {
					ap [x] = BitConverter.ToSingle (buffer, i);
					i += 4;
				}
				i = 128;
				for (int x = 0; x < at.Length; x++) {
					at [x] = BitConverter.ToSingle (buffer, i);
					i += 4;
				}
				i = 228;
				tmin = BitConverter.ToUInt16 (buffer, i);
				i += 2;
				tmax = BitConverter.ToUInt16 (buffer, i);
				i += 2;
				pmin = BitConverter.ToUInt16 (buffer, i);
				i += 2;
				pmax = BitConverter.ToUInt16 (buffer, i);
				i += 2;
				byte[] tb = new byte[4];
				Array.Copy (buffer, i, tb, 0, 4);
				// The date arrives as the 4 BCD bytes that ToBCD writes.
				date = BCDUtitlity.getDate (tb);
				i += 4;
				span = BitConverter.ToSingle (buffer, i);
				i += 4;
				zero = BitConverter.ToSingle (buffer, i);
				i += 4;

				// The block holds no header text, so ct, cu and model get fixed values, while sn
				// keeps whatever it held before.
				ct = "pressure";
				cu = "psia";
				model = "psia";
			} catch {
				throw new LoadCalibrationFailedException ();
			}
		}
	}
}
