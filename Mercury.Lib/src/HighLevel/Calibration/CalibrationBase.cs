using System;

namespace Mercury.Lib.HighLevel.Calibration
{
    /// <summary>
    /// Abstract base class for all MWD tool calibration classes.
    /// </summary>
    public abstract class CalibrationBase : ICloneable
    {
        /// <summary>
        /// Declared only; nothing in this base class reads it, so any meaning as a byte size rests
        /// with the subclasses.
        /// </summary>
        public const int TOTAL_LENGTH = 576;

        /// <summary>
        /// Tool serial number in string format
        /// </summary>
        public string sn { get; set; }

        /// <summary>
        /// Number of characters in the string to store a serial number
        /// </summary>
        public string ct { get; set; }

        /// <summary>
        /// The units of the tool calibration
        /// </summary>
        public string cu { get; set; }

        /// <summary>
        /// Temperature polynomial number of temperature coefficients
        /// </summary>
        public Int32 ntp { get; set; }

        /// <summary>
        /// Temperature polynomial order of hte temperature coefficients
        /// </summary>
        public Int32 ntt { get; set; }

        /// <summary>
        /// Pressure polynomial temperature coefficients
        /// </summary>
        public Int32 pt { get; set; }

        /// <summary>
        /// Pressure polynomial temperature sensitivity
        /// </summary>
        public double mt { get; set; }

        /// <summary>
        /// Pressure polynomial temperature offset
        /// </summary>
        public Int32 ft0 { get; set; }

        /// <summary>
        /// Temperature polynomial number of pressure coefficients
        /// </summary>
        public Int32 npp { get; set; }

        /// <summary>
        /// Temperature polynomial sensitivity
        /// </summary>
        public Int32 npt { get; set; }

        /// <summary>
        /// Pressure polynomial number of pressure coefficeints
        /// </summary>
        public Int32 pp { get; set; }

        /// <summary>
        /// Pressure polynomial pressure sensitivity
        /// </summary>
        public double mp { get; set; }

        /// <summary>
        /// Pressure polynomial pressure offset
        /// </summary>
        public Int32 fp0 { get; set; }

        /// <summary>
        /// Pressure polynomial pressure coefficients
        /// </summary>
        public double[] ap { get; set; }

        /// <summary>
        /// Temperature polynomial temperature coefficients
        /// </summary>
        public double[] at { get; set; }

        /// <summary>
        /// Minimum temperature allowed for calibration range
        /// </summary>
        public Int32 tmin { get; set; }

        /// <summary>
        /// Maximum temperature allowed for calibration range
        /// </summary>
        public Int32 tmax { get; set; }

        /// <summary>
        /// Minimum pressure allowed for calibration range
        /// </summary>
        public Int32 pmin { get; set; }

        /// <summary>
        /// Maximum pressure allowed for calibration range
        /// </summary>
        public Int32 pmax { get; set; }

        /// <summary>
        /// Date associated with the calibration
        /// </summary>
        public DateTime date { get; set; }

        /// <summary>
        /// The tool model number
        /// </summary>
        public string model { get; set; }

        /// <summary>
        /// The pressure span limit
        /// </summary>
        public float span { get; set; }

        /// <summary>
        /// The pressure zero
        /// </summary>
        public float zero { get; set; }

        /// <summary>
        /// The two converters travel with the calibration and the copy constructor shares them by
        /// reference, so a clone never owns its own converter.
        /// </summary>
        protected IFloatingPointConverter MultiplierConverter;
        protected IFloatingPointConverter CoefficientsConverter;

        /// <summary>
        /// Only subclasses may set this; the base constructor starts it false.
        /// </summary>
        public bool IsQuartz { get; protected set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public CalibrationBase(IFloatingPointConverter multiplierConverter, IFloatingPointConverter coefficientsConverter)
        {
            this.sn = string.Empty;
            this.ct = string.Empty;
            this.cu = string.Empty;
            this.ntp = 0;
            this.ntt = 0;
            this.pt = 0;
            this.mt = 0;
            this.ft0 = 0;
            this.npp = 0;
            this.npt = 0;
            this.pp = 0;
            this.mp = 0;
            this.fp0 = 0;
            // Both coefficient arrays start at 25 slots of zero, so CoefficentsEqual on two fresh
            // objects compares 25 pairs and returns true.
            this.ap = new double[25];
            this.at = new double[25];
            this.tmin = 0;
            this.tmax = 0;
            this.pmin = 0;
            this.pmax = 0;
            // A fresh object is stamped with the current local time, not a fixed value, so two new
            // instances rarely have equal dates.
            this.date = DateTime.Now;
            this.model = string.Empty;
            this.span = 0;
            this.zero = 0;
            this.IsQuartz = false;

            MultiplierConverter = multiplierConverter;
            CoefficientsConverter = coefficientsConverter;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public CalibrationBase(CalibrationBase rhs)
        {
            this.sn = rhs.sn;
            this.ct = rhs.ct;
            this.cu = rhs.cu;
            this.ntp = rhs.ntp;
            this.ntt = rhs.ntt;
            this.pt = rhs.pt;
            this.mt = rhs.mt;
            this.ft0 = rhs.ft0;
            this.npp = rhs.npp;
            this.npt = rhs.npt;
            this.pp = rhs.pp;
            this.mp = rhs.mp;
            this.fp0 = rhs.fp0;
            // The coefficient arrays are copied, so a clone's coefficients change apart from the source's.
            this.ap = (double[])rhs.ap.Clone();
            this.at = (double[])rhs.at.Clone();
            this.tmin = rhs.tmin;
            this.tmax = rhs.tmax;
            this.pmin = rhs.pmin;
            this.pmax = rhs.pmax;
            this.date = rhs.date;
            this.model = rhs.model;
            this.span = rhs.span;
            this.zero = rhs.zero;
            this.IsQuartz = rhs.IsQuartz;

            this.MultiplierConverter = rhs.MultiplierConverter;
            this.CoefficientsConverter = rhs.CoefficientsConverter;
        }

        /// <summary>
        /// Create a copy of the object.
        /// </summary>
        /// <returns>Return a copy of the object as an Object type.</returns>
        object ICloneable.Clone()
        {
            // The explicit interface member hands off to the typed abstract Clone, so both calls
            // give the subclass copy.
            return this.Clone();
        }

        public abstract CalibrationBase Clone();

        public abstract void Read(byte[] buffer);

        public abstract void Read(string filename);

        public abstract void Write(string filename);

        public abstract byte[] GetBytes();

        public virtual bool IsCalibrationLoaded()
        {
            // The base constructor sets these counts to 0, not -1, so a fresh object reports
            // loaded until a subclass or reader stores -1.
            return this.npp != -1 && this.npt != -1 && this.ntp != -1 && this.ntt != -1;
        }

        /// <summary>
        /// Converts the date string into a DateTime object.
        /// </summary>
        /// <param name="dateString">Format: d/M/yyyy (M/d/yyyy when the middle field is over 12), dd MMM yyyy or yyyyMMdd</param>
        /// <returns>Returns the equivalent DateTime object for the dataString</returns>
        protected virtual DateTime ConvertToDateTime(string dateString)
        {
            // The current time is returned unchanged when the string matches none of the known
            // shapes, for example "2021-03-04".
            DateTime dateTime = DateTime.Now;

            try
            {
                string[] dateBreak;
                if (dateString.Contains("/"))
                {
                    dateBreak = dateString.Split('/');
                    if (dateBreak.Length == 3)
                    {
                        // A middle field over 12 cannot be a month, so the text is read as
                        // month/day/year, e.g. "03/25/2021" gives 25 March 2021; otherwise
                        // day/month/year, so "03/04/2021" gives 3 April 2021.
                        if (Convert.ToInt32(dateBreak[1]) > 12)
                            dateTime = new DateTime(Convert.ToInt32(dateBreak[2]), Convert.ToInt32(dateBreak[0]), Convert.ToInt32(dateBreak[1]));
                        else
                            dateTime = new DateTime(Convert.ToInt32(dateBreak[2]), Convert.ToInt32(dateBreak[1]), Convert.ToInt32(dateBreak[0]));
                    }
                }
                else
                {
                    // Without a slash the string is either "dd Mon yyyy" with a three-letter
                    // English month or a single compact yyyyMMdd token.
                    dateBreak = dateString.Split(' ');
                    Int32 month = 1;
                    if (dateBreak.Length == 3)
                    {
                        switch (dateBreak[1])
                        {
                            case "Jan":
                                month = 1;
                                break;
                            case "Feb":
                                month = 2;
                                break;
                            case "Mar":
                                month = 3;
                                break;
                            case "Apr":
                                month = 4;
                                break;
                            case "May":
                                month = 5;
                                break;
                            case "Jun":
                                month = 6;
                                break;
                            case "Jul":
                                month = 7;
                                break;
                            case "Aug":
                                month = 8;
                                break;
                            case "Sep":
                                month = 9;
                                break;
                            case "Oct":
                                month = 10;
                                break;
                            case "Nov":
                                month = 11;
                                break;
                            case "Dec":
                                month = 12;
                                break;
                            // Month names are matched case-sensitively, so "jan" or "January"
                            // silently becomes January through this default.
                            default:
                                month = 1;
                                break;
                        }
                        dateTime = new DateTime(Convert.ToInt32(dateBreak[2]), month, Convert.ToInt32(dateBreak[0]));
                    }
                    else if (dateBreak.Length == 1)
                    {
                        // A token shorter than 8 characters throws here and falls to the catch,
                        // e.g. "202103" ends up as 1 January 2000.
                        dateTime = new DateTime(Convert.ToInt32(dateString.Substring(0, 4)), Convert.ToInt32(dateString.Substring(4, 2)), Convert.ToInt32(dateString.Substring(6, 2)));
                    }
                }
            }
            catch
            {
                // Any parse or range failure, such as "31/02/2021", yields 1 January 2000 rather
                // than throwing.
                dateTime = new DateTime(2000, 1, 1);
            }

            return dateTime;
        }

        /// <summary>
        /// Compare this Calibration object's coefficients to another Calibration object's coefficients.
        /// </summary>
        /// <param name="cal2">Other Calibration object</param>
        /// <returns>Return true if the coefficients match, and false if they do not.</returns>
        public virtual bool CoefficentsEqual(CalibrationBase cal2)
        {
            try
            {
                // The loop runs over this object's lengths; if cal2 holds shorter arrays the index
                // error is caught and the result is false.
                for (int i = 0; i < this.ap.Length; i++)
                {
                    if (this.ap[i] != cal2.ap[i])
                        return false;
                }
                for (int i = 0; i < this.at.Length; i++)
                {
                    if (this.at[i] != cal2.at[i])
                        return false;
                }
                return true;
            }
            catch (Exception)
            {
                // A null cal2 or null arrays also land here and count as not equal.
                return false;
            }
        }
    }
}
