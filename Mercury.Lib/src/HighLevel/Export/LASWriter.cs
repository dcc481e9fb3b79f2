/*
 * Writes a well log as a LAS 3.0 text file. The constructor creates or overwrites the file and
 * writes the whole header at once: the version section calls the well section, which calls the
 * curve section, which ends with the "~Ascii" line naming the columns. Each writeReadings call
 * then appends one data row, and Dispose closes the writer so buffered text reaches the disk.
 * Header and rows share one StreamWriter and take their separator from DelimitedCharacter and
 * their number precision from DecimalPoints.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Mercury.Lib.HighLevel.Export
{
    public class LASWriter : IDisposable
    {
        public StreamWriter writer { get; set; }
        public bool IsTimeBased { get; set; }
        public DelimitedChar DelimitedCharacter { get; set; }
        public int DecimalPoints { get; set; }
        LASWellInformation wellInfo { get; set; }
        /// <summary>
        /// Maps COMMA to ',', TAB to a tab and every other value, SPACE included, to a single
        /// space. Each header line and data value reads it again, so it always follows the current
        /// DelimitedCharacter.
        /// </summary>
        private char getDelimitedString
        {
            get
            {
                if (this.DelimitedCharacter == DelimitedChar.COMMA)
                    return ',';
                if (this.DelimitedCharacter == DelimitedChar.TAB)
                    return '\t';
                return ' ';
            }
        }

        public LASWriter(string filePath, LASWellInformation wellInfo, DelimitedChar delimitedCharacter = DelimitedChar.SPACE)
        {
            this.DecimalPoints = 3;
            this.wellInfo = wellInfo;
            // FileMode.Create truncates any existing file at filePath. The StreamWriter owns the
            // buffered and file streams, so closing it in Dispose closes all three.
            Stream innerStream = new FileStream(filePath, FileMode.Create);
            Stream outputStream = new BufferedStream(innerStream);
            this.writer = new StreamWriter(outputStream);
            this.DelimitedCharacter = delimitedCharacter;
            // IsTimeBased must be copied before the header is written, because it picks the WRAP
            // text and decides whether the index values are converted as depths.
            this.IsTimeBased = wellInfo.IsTimeBased;
            // The whole header (version, well and curve sections) is written here, so the
            // delimiter is given to the constructor; later changes to DecimalPoints and
            // DelimitedCharacter only affect rows from writeReadings.
            writeVersionInformation();
        }

        void writeVersionInformation()
        {
            writer.WriteLine("~VERSION INFORMATION");
            writer.WriteLine(" VERS.    3.0     : CWLS LOG ASCII STANDARD -VERSION 3.0");
            if (IsTimeBased)
            {
                writer.WriteLine(" WRAP.    NO      : ONE LINE PER TIME STEP");
            }
            else
            {
                writer.WriteLine(" WRAP.    NO      : ONE LINE PER DEPTH STEP");
            }
            // The DLM value is the enum name right-aligned in five characters, then the character
            // itself in three. The separator comes from DelimitedCharacter as the constructor set it.
            writer.WriteLine($" DLM .    {DelimitedCharacter.ToString(),5}{getDelimitedString,3}: DELIMITING CHARACTER (SPACE TAB OR COMMA)");
            this.writeWellInformation(wellInfo);
        }
        /// <summary>
        /// The parameter is the same object as the wellInfo field. This method writes the index
        /// lines first, then the identity, location and date lines, and finishes by writing the
        /// curve section.
        /// </summary>
        void writeWellInformation(LASWellInformation wellInfo)
        {
            writer.WriteLine("~Well Information");
            writer.WriteLine(" #MNEM.UNIT               DATA               DESCRIPTION");
            writer.WriteLine(" #---- ----        -------------------      ----------------");

            double start = wellInfo.Start;
            double stop = wellInfo.Stop;
            double step = wellInfo.Step;
            string unit = "";
            // Depth logs convert STRT, STOP and STEP through DepthUtilities.ConvertTo with Unit
            // cast to DepthUnit, and name the unit by that enum member. Time logs keep the raw
            // numbers and name the unit by LASTimeUnit. The same integer Unit is read through
            // either enum, so its meaning depends on IsTimeBased.
            if (!IsTimeBased)
            {
                start = DepthUtilities.ConvertTo((DepthUnit)wellInfo.Unit, wellInfo.Start);
                stop = DepthUtilities.ConvertTo((DepthUnit)wellInfo.Unit, wellInfo.Stop);
                step = DepthUtilities.ConvertTo((DepthUnit)wellInfo.Unit, wellInfo.Step);
                unit = ((DepthUnit)wellInfo.Unit).ToString();
            }
            else
            {
                unit = ((LASTimeUnit)wellInfo.Unit).ToString();
            }
            var cont_formTest =  "#0.";
            // Builds a custom numeric format with one zero per decimal: with DecimalPoints 3 this
            // gives "#0.000", so 1234.5 prints as "1234.500". Numbers are written in the invariant
            // culture, with a '.' decimal point, as LAS requires.
            cont_formTest = cont_formTest.PadRight(3 + DecimalPoints, '0');
            // The layout is fixed: the unit is left-aligned in 4 characters, the separator in 8,
            // the value in 19 and the separator in 6. Alignment only pads, so a value longer than
            // 19 characters pushes the rest of the line right instead of being cut.
            string wellLine = $" STRT .{unit,-4}{getDelimitedString,-8}{start.ToString(cont_formTest, CultureInfo.InvariantCulture),-19}{getDelimitedString,-6} :First Index Value";

            writer.WriteLine(wellLine);

            wellLine = $" STOP .{unit,-4}{getDelimitedString,-8}{stop.ToString(cont_formTest, CultureInfo.InvariantCulture),-19}{getDelimitedString,-6} :Last Index Value";

            wellLine = string.Format(wellLine, wellInfo.Stop);
            writer.WriteLine(wellLine);

            wellLine = $" STEP .{unit,-4}{getDelimitedString,-8}{step.ToString(cont_formTest, CultureInfo.InvariantCulture),-19}{getDelimitedString,-6} :Step";
            wellLine = string.Format(wellLine, wellInfo.Step);
            writer.WriteLine(wellLine);
            // PadRight(5) already yields five characters, so the mnemonic fills five columns
            // before the '.', for example "FLD  .". The null value uses its own invariant
            // ToString, not the DecimalPoints format.
            writer.WriteLine($" {"NULL".PadRight(5),4}.{getDelimitedString,-12}{wellInfo.NullValue.ToString(CultureInfo.InvariantCulture),-19}{getDelimitedString,-6} :Null Value");
            writer.WriteLine($" {"COMP".PadRight(5),4}.{getDelimitedString,-12}{wellInfo.Company,-19}{getDelimitedString,-6} :Company");
            writer.WriteLine($" {"WELL".PadRight(5),4}.{getDelimitedString,-12}{wellInfo.Well,-19}{getDelimitedString,-6} :Well");
            writer.WriteLine($" {"FLD".PadRight(5),4}.{getDelimitedString,-12}{wellInfo.Field,-19}{getDelimitedString,-6} :Field");
            writer.WriteLine($" {"LOC".PadRight(5),4}.{getDelimitedString,-12}{wellInfo.Location,-19}{getDelimitedString,-6} :Location");
            // Country must not be null here. Any country starting with "ca", in any letter case,
            // gets the province, UWI and licence lines. All others get the state and API lines.
            if (wellInfo.Country.ToUpper().StartsWith("CA"))
            {
                writer.WriteLine($" {"PROV".PadRight(5),4}.{getDelimitedString,-12}{wellInfo.Province,-19}{getDelimitedString,-6} :Province");
                writer.WriteLine($" {"CTRY".PadRight(5),4}.{getDelimitedString,-12}{wellInfo.Country,-19}{getDelimitedString,-6} :Country");
                writer.WriteLine($" {"UWI".PadRight(5),4}.{getDelimitedString,-12}{wellInfo.UniqueWellID,-19}{getDelimitedString,-6} :Unique Well ID");
                writer.WriteLine($" {"LIC".PadRight(5),4}.{getDelimitedString,-12}{wellInfo.LicenceNumber,-19}{getDelimitedString,-6} :Licence number");
            }
            else
            {
                writer.WriteLine($" {"STAT".PadRight(5),4}.{getDelimitedString,-12}{wellInfo.State,-19}{getDelimitedString,-6} :State");
                writer.WriteLine($" {"CTRY".PadRight(5),4}.{getDelimitedString,-12}{wellInfo.Country,-19}{getDelimitedString,-6} :Country");
                writer.WriteLine($" {"API".PadRight(5),4}.{getDelimitedString,-12}{wellInfo.ApiNumber,-19}{getDelimitedString,-6} :API Number");
            }

            writer.WriteLine($" {"SRVC".PadRight(5),4}.{getDelimitedString,-12}{wellInfo.ServiceCompany,-19}{getDelimitedString,-6} :Service company");
            // The invariant culture's short date pattern is MM/dd/yyyy, which matches the DATE
            // description and the DateTime format in writeReadings.
            string dateStr = wellInfo.LogOrServiceDate.ToString("d", DateTimeFormatInfo.InvariantInfo);
            writer.WriteLine($" {"DATE".PadRight(5),4}.{getDelimitedString,-12}{dateStr,-19}{getDelimitedString,-6} :Service Date 'MM/DD/YYYY'");

            // World coordinates write latitude, longitude and datum. Otherwise the section writes
            // X, Y, the datum and the horizontal coordinate system.
            if (wellInfo.useWorldCordinates)
            {
                writer.WriteLine($" LATI .{getDelimitedString,-12}{wellInfo.Lattitude,-19}{getDelimitedString,-6} :Latitude");
                writer.WriteLine($" LONG .{getDelimitedString,-12}{wellInfo.Longitude,-19}{getDelimitedString,-6} :Longitude");
                writer.WriteLine($" GDAT .{getDelimitedString,-12}{wellInfo.GDAT,-19}{getDelimitedString,-6} :Geodetic Datum");
            }
            else
            {
                writer.WriteLine($" X    .{getDelimitedString,-12}{wellInfo.XCord,-19}{getDelimitedString,-6} :X or East-West coordinate");
                writer.WriteLine($" Y    .{getDelimitedString,-12}{wellInfo.YCord,-19}{getDelimitedString,-6} :Y or North South coordinate");
                writer.WriteLine($" GDAT .{getDelimitedString,-12}{wellInfo.GDAT,-19}{getDelimitedString,-6} :Geodetic Datum");
                writer.WriteLine($" HZCS .{getDelimitedString,-12}{wellInfo.HZcsCord,-19}{getDelimitedString,-6} :Horizontal Co-ordinate System");
            }

            writeCurveInformation();
        }

        void writeCurveInformation()
        {
            writer.WriteLine("~Curve");
            writer.WriteLine("#MNEM.UNIT            LOG CODES            CURVE DESCRIPTION");
            writer.WriteLine("#---- ----        -------------------      -----------------");
            foreach (var curveInfo in wellInfo.CurveInformations)
            {
                // Each curve line upper-cases the mnemonic into 5 characters and pads the unit to
                // 4. It then right-aligns the separator in 32 characters before the ':' and the
                // description.
                writer.WriteLine($" {curveInfo.Mnem.ToUpper(),-5}.{curveInfo.UnitString,-4}{getDelimitedString,32}:{curveInfo.CurveDescription}");
            }
            // The ~Ascii line lists the mnemonics as given, without upper-casing, each followed by
            // the separator, in CurveInformations order. That order is the column order that
            // writeReadings values must follow.
            writer.Write("~Ascii ");
            foreach (var curveInfo in wellInfo.CurveInformations)
            {
                writer.Write(curveInfo.Mnem + getDelimitedString.ToString());
            }
            writer.WriteLine();
        }
        /// <summary>
        /// Writes one data row: a leading space, then every argument followed by the separator, the
        /// last one included. Values go out in argument order, and their count is not checked
        /// against the number of curves.
        /// </summary>
        public void writeReadings(params object[] listOfReadings)
        {
            writer.Write(" ");
            foreach (var item in listOfReadings)
            {
                // Doubles and floats use the DecimalPoints format in the invariant culture; with
                // DecimalPoints 2, 3.14159 prints as "3.14". The format is rebuilt for each value,
                // so a change to DecimalPoints applies from the next value.
                if (item is double || item is float)
                {
                    var cont_formTest = "#0.";
                    cont_formTest = cont_formTest.PadRight(3 + DecimalPoints, '0');
                    writer.Write(Convert.ToDouble(item).ToString(cont_formTest, CultureInfo.InvariantCulture) + getDelimitedString.ToString());

                }
                else if (item is DateTime)
                {
                    // Dates use two-digit month and day and a four-digit year, in the same order
                    // as the header's DATE line.
                    writer.Write(((DateTime)item).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) + getDelimitedString.ToString());
                }
                else
                {
                    // Any other value, integers included, uses its own ToString, so a null
                    // argument throws here.
                    writer.Write(item.ToString() + getDelimitedString.ToString());
                }
            }
            writer.WriteLine();
        }
        public void Dispose()
        {
            // Closing flushes the StreamWriter and BufferedStream and releases the file. Rows
            // written without a Dispose call can stay in the buffers.
            writer.Close();
        }
    }
}
