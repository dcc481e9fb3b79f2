/*
 * Writes the header of a delimited text export to a caller-supplied StreamWriter. It first writes
 * tab-separated key/value lines: serial numbers, start date and time, calibration data, location,
 * company and gauge labels. Then comes a blank line, a row of column titles and a row of units.
 * All inputs arrive through the constructor and are kept in fields; WriteHeader reads them and
 * also overwrites countsRealFlag, serialNumbers, pressureColumn and temperatureColumn. Title and
 * unit cells go through the IDelimiter, but some final cells are written without it.
 */
using System;
using System.IO;

namespace Mercury.Lib.HighLevel.Conversion
{
	public class SROHeaderWriter : IHeaderWriter
	{
		/// <summary>
		/// Selects the layout: 193, 12, 24 and 26 get distinct branches, and 12 is further split by
		/// subToolID.
		/// </summary>
		private byte toolID;

		private IDelimiter delimiter;

		/// <summary>
		/// Loops over surSerialNums and gaugeLabel stop at Constants.MaxSurfaceGaugeNum. The title
		/// and unit loops over surfaceGaugeTypes do not, so that array needs at least surfaceNum
		/// entries.
		/// </summary>
		private int surfaceNum;

		private string[] surfaceGaugeTypes;

		private string[] surSerialNums;

		private StreamWriter sw;

		private string[] serialNumbers;

		private int timeUnits;

		/// <summary>
		/// A value of 0, 1 or 2 selects MM/dd/yyyy, dd/MM/yyyy or yyyy/MM/dd. Any other value
		/// writes no Start Date line, no Calibration Date line and no date unit cell.
		/// </summary>
		private int dateFormat;

		private DateTime dv;

		private DateTime tv;

		private int timeColumns;

		private string pUnits;

		private string tUnits;

		/// <summary>
		/// When true, the units row shows the names in pUnits and tUnits; when false it shows count
		/// labels. WriteHeader forces it to true for dual quartz.
		/// </summary>
		private bool countsRealFlag;

		/// <summary>
		/// For tool 193, WriteHeader overwrites this and temperatureColumn with the indices of the
		/// downhole pressure and temperature columns.
		/// </summary>
		private int pressureColumn;

		private int temperatureColumn;

		private int rtdColumn;

		private int cclColumn;

		private int timeColumn;

		private string timeUnitsString;

		private bool isVibrationEnabeld;

		private string vUnits;

		private bool isDualQuartz;

		private bool isDualPiezo;

		private bool isDownholeDisabled;

		private DateTime CalibrationDate;

		private string MaxCalPress;

		private string MaxCalTemp;

		private string[] gaugeLabel;

		private string downholeLabel;

		private string downhole2Label;

		private bool showSurfaceTemperature;

		private byte subToolID;

		private bool writeVoltage;

		private string location;

		private string companyName;

		/// <summary>
		/// Only stores references; arrays are shared with the caller rather than copied, and no
		/// argument is validated.
		/// </summary>
		public SROHeaderWriter(byte toolID, byte subToolID, IDelimiter delimiter, int surfaceNum, string[] surfaceGaugeTypes, string[] surSerialNums, StreamWriter sw, string[] serialNumbers, int timeUnits, int dateFormat, DateTime dv, DateTime tv, int timeColumns, string pUnits, string tUnits, bool countsRealFlag, int pressureColumn, int temperatureColumn, int rtdColumn, int cclColumn, int timeColumn, string timeUnitsString, bool isVibrationEnabeld, string vUnits, bool isDualQuartz, bool isDualPiezo, bool isDownholeDisabled, DateTime CalibrationDate, string MaxCalPress, string MaxCalTemp, string[] gaugeLabel, string downholeLabel, string downhole2Label, bool showSurfaceTemperature, bool writeVoltage, string location, string companyName)
		{
			this.subToolID = subToolID;
			this.toolID = toolID;
			this.delimiter = delimiter;
			this.surfaceNum = surfaceNum;
			this.surfaceGaugeTypes = surfaceGaugeTypes;
			this.surSerialNums = surSerialNums;
			this.sw = sw;
			this.serialNumbers = serialNumbers;
			this.timeUnits = timeUnits;
			this.dateFormat = dateFormat;
			this.dv = dv;
			this.tv = tv;
			this.timeColumns = timeColumns;
			this.pUnits = pUnits;
			this.tUnits = tUnits;
			this.countsRealFlag = countsRealFlag;
			this.pressureColumn = pressureColumn;
			this.temperatureColumn = temperatureColumn;
			this.rtdColumn = rtdColumn;
			this.cclColumn = cclColumn;
			this.timeColumn = timeColumn;
			this.timeUnitsString = timeUnitsString;
			this.isVibrationEnabeld = isVibrationEnabeld;
			this.vUnits = vUnits;
			this.isDualQuartz = isDualQuartz;
			this.isDualPiezo = isDualPiezo;
			this.isDownholeDisabled = isDownholeDisabled;
			this.CalibrationDate = CalibrationDate;
			this.MaxCalPress = MaxCalPress;
			this.MaxCalTemp = MaxCalTemp;
			this.gaugeLabel = gaugeLabel;
			this.downholeLabel = downholeLabel;
			this.downhole2Label = downhole2Label;
			this.showSurfaceTemperature = showSurfaceTemperature;
			this.writeVoltage = writeVoltage;
			this.location = location;
			this.companyName = companyName;
		}

		private string GetDelimitedString(string sVal)
		{
			return delimiter.GetDelimitedString(sVal);
		}

		/// <summary>
		/// curColumn counts the time columns written, then advances past the downhole columns of
		/// tool 193.
		/// </summary>
		public void WriteHeader()
		{
			int curColumn = 0;
			// This runs before anything is written, so dual quartz always gets real units in the
			// units row, whatever the caller passed.
			if (isDualQuartz)
			{
				countsRealFlag = true;
			}
			if (toolID == 193)
			{
				if (isDownholeDisabled)
				{
					sw.Write("Serial Number of Tool:\t");
				}
				else
				{
					// A null array is replaced with a single "Unknown" entry. An empty first entry
					// is overwritten in place, which also changes the caller's array.
					if (serialNumbers == null)
					{
						serialNumbers = new string[1] { "Unknown" };
					}
					if (string.IsNullOrEmpty(serialNumbers[0]) || serialNumbers[0] == "")
					{
						serialNumbers[0] = "Unknown";
					}
					if (isDualQuartz || isDualPiezo)
					{
						// If a dual gauge has only one serial number, that number is written in
						// both cells.
						if (serialNumbers != null && serialNumbers.Length > 1)
						{
							sw.Write("Serial Number of Tool:\t{0}\t{1}\t", serialNumbers[0], serialNumbers[1]);
						}
						else
						{
							sw.Write("Serial Number of Tool:\t{0}\t{1}\t", serialNumbers[0], serialNumbers[0]);
						}
					}
					else
					{
						sw.Write("Serial Number of Tool:\t{0}\t", serialNumbers[0]);
					}
				}
				// With no surface gauges the serial line is closed with padding tabs only.
				if (surfaceNum < 1)
				{
					sw.WriteLine("\t\t\t");
				}
				else
				{
					for (int i = 0; i < surfaceNum && i < Constants.MaxSurfaceGaugeNum; i++)
					{
						sw.Write("{0}\t", surSerialNums[i]);
					}
					sw.Write("\t\t\t");
					sw.WriteLine();
				}
			}
			else if (toolID == 12 && subToolID == 3)
			{
				sw.Write("Serial Number of Tool:\t");
				for (int j = 0; j < surfaceNum && j < Constants.MaxSurfaceGaugeNum; j++)
				{
					sw.Write("{0}\t", surSerialNums[j]);
				}
				sw.Write("\t\t\t");
				sw.WriteLine();
			}
			else if (toolID == 12 || toolID == 24 || toolID == 26)
			{
				sw.Write("Serial Number of Tool:\t");
				for (int k = 0; k < surfaceNum && k < Constants.MaxSurfaceGaugeNum; k++)
				{
					sw.Write("{0}\t", surSerialNums[k]);
				}
				sw.Write("\t\t\t");
				sw.WriteLine();
			}
			// Start Time always uses the 24-hour HH:mm:ss format, but the date format follows
			// dateFormat.
			if (dateFormat == 0)
			{
				sw.WriteLine("Start Date:\t{0:MM/dd/yyyy}\t(MM/dd/yyyy)\t\t\t", dv);
			}
			else if (dateFormat == 1)
			{
				sw.WriteLine("Start Date:\t{0:dd/MM/yyyy}\t(dd/MM/yyyy)\t\t\t", dv);
			}
			else if (dateFormat == 2)
			{
				sw.WriteLine("Start Date:\t{0:yyyy/MM/dd}\t(yyyy/MM/dd)\t\t\t", dv);
			}
			sw.WriteLine("Start Time:\t{0:HH:mm:ss}\t(HH:mm:ss 24-hour)\t\t\t", tv);
			// Tools 24 and 26 get no calibration date, pressure or temperature lines.
			if (toolID != 24 && toolID != 26)
			{
				if (dateFormat == 0)
				{
					sw.WriteLine("Calibration Date:\t{0:MM/dd/yyyy}\t(MM/dd/yyyy)\t\t\t", CalibrationDate);
				}
				else if (dateFormat == 1)
				{
					sw.WriteLine("Calibration Date:\t{0:dd/MM/yyyy}\t(dd/MM/yyyy)\t\t\t", CalibrationDate);
				}
				else if (dateFormat == 2)
				{
					sw.WriteLine("Calibration Date:\t{0:yyyy/MM/dd}\t(yyyy/MM/dd)\t\t\t", CalibrationDate);
				}
				sw.WriteLine("Max Cal Press:\t{0}\t\t\t\t", MaxCalPress);
				sw.WriteLine("Max Cal Temp:\t{0}\t\t\t\t", MaxCalTemp);
			}
			if (!string.IsNullOrEmpty(location))
			{
				sw.WriteLine("Location:\t{0}\t\t\t\t", location);
			}
			if (!string.IsNullOrEmpty(companyName))
			{
				sw.WriteLine("Company Name:\t{0}\t\t\t\t", companyName);
			}
			// This scans only the first min(surfaceNum, MaxSurfaceGaugeNum) surface labels. When
			// surfaceNum is zero, gaugeLabel is not read at all and may be null.
			bool anyGaugeLabel = false;
			for (int l = 0; l < surfaceNum && l < Constants.MaxSurfaceGaugeNum; l++)
			{
				if (!string.IsNullOrEmpty(gaugeLabel[l]))
				{
					anyGaugeLabel = true;
					break;
				}
			}
			// Tool 12 or a disabled downhole gauge writes a bare "Label:" with no downhole cell.
			// Tool 193 writes its downhole label. Other tools, such as 24 or 26, write no prefix,
			// so the row starts directly with a tab.
			if (anyGaugeLabel || !string.IsNullOrEmpty(downholeLabel))
			{
				if (toolID == 12 || isDownholeDisabled)
				{
					sw.Write("Label:");
				}
				else if (toolID == 193)
				{
					sw.Write("Label:\t{0}", downholeLabel);
				}
				if (toolID == 193 && (isDualQuartz || isDualPiezo))
				{
					sw.Write("\t{0}", downhole2Label);
				}
				for (int m = 0; m < surfaceNum && m < Constants.MaxSurfaceGaugeNum; m++)
				{
					sw.Write("\t{0}", gaugeLabel[m]);
				}
				sw.Write("\t\t\t\t");
				sw.WriteLine();
			}
			// An empty line separates the key/value block from the title row.
			sw.WriteLine("");
			// timeColumns 0 gives date and real time, 1 gives elapsed time, 2 gives all three;
			// e.g. 2 leaves curColumn at 3.
			if (timeColumns == 0 || timeColumns == 2)
			{
				sw.Write(GetDelimitedString("Date"));
				sw.Write(GetDelimitedString("Real Time"));
				curColumn += 2;
			}
			if (timeColumns == 1 || timeColumns == 2)
			{
				sw.Write(GetDelimitedString("Elapsed Time"));
				curColumn++;
			}
			// Example: with timeColumns 2 and tool 193 enabled, pressureColumn becomes 3 and
			// temperatureColumn 4. curColumn then becomes 7 for dual quartz, or 5 otherwise.
			if (toolID == 193)
			{
				if (isDownholeDisabled)
				{
					pressureColumn = curColumn;
					temperatureColumn = curColumn + 1;
				}
				else
				{
					sw.Write(GetDelimitedString("Pressure"));
					if (isDualQuartz || isDualPiezo)
					{
						sw.Write(GetDelimitedString("Temperature"));
						sw.Write(GetDelimitedString("Pressure"));
					}
					// The downhole temperature is the last cell unless surface gauges or vibration
					// columns follow, so it is written bare when nothing follows.
					if (surfaceNum > 0 || isVibrationEnabeld)
					{
						sw.Write(GetDelimitedString("Temperature"));
					}
					else
					{
						sw.Write("Temperature");
					}
					pressureColumn = curColumn;
					temperatureColumn = curColumn + 1;
					// Dual quartz takes four columns (pressure, temperature, pressure,
					// temperature); dual piezo writes four titles but advances curColumn by only 2.
					curColumn += (isDualQuartz ? 4 : 2);
				}
			}
			// Surface gauges of types 8 and 24 count as pressure gauges: Pressure, plus
			// Temperature in some cases. Every other type gets a single Temperature column.
			for (int n = 0; n < surfaceNum; n++)
			{
				if (surfaceGaugeTypes[n].Equals(MercuryHelper.SurfaceGaugeType(8)) || surfaceGaugeTypes[n].Equals(MercuryHelper.SurfaceGaugeType(24)))
				{
					sw.Write(GetDelimitedString("Pressure"));
					// The extra temperature title appears when surface temperature is shown, or
					// for tool 12 sub-tools 2 and 3 in counts mode. The units loop below matches
					// both cases.
					if (showSurfaceTemperature || (toolID == 12 && (subToolID == 2 || subToolID == 3) && !countsRealFlag))
					{
						sw.Write(GetDelimitedString("Temperature"));
					}
				}
				else
				{
					sw.Write(GetDelimitedString("Temperature"));
				}
			}
			// Vibration adds two columns with Y written bare as the last cell. The voltage column
			// is only considered when vibration is off.
			if (isVibrationEnabeld)
			{
				sw.Write(GetDelimitedString("Vibration X"));
				sw.Write("Vibration Y");
			}
			else if (toolID == 12 && (subToolID == 2 || subToolID == 3) && writeVoltage)
			{
				sw.Write("Voltage");
			}
			// Both rows end with sw.NewLine, after whatever trailing delimiter the last cell had.
			sw.Write(sw.NewLine);
			// The units row follows the same order and conditions as the title row, so each unit
			// sits under its title.
			if (timeColumns == 0 || timeColumns == 2)
			{
				if (dateFormat == 0)
				{
					sw.Write(GetDelimitedString("(MM/dd/yyyy)"));
				}
				else if (dateFormat == 1)
				{
					sw.Write(GetDelimitedString("(dd/MM/yyyy)"));
				}
				else if (dateFormat == 2)
				{
					sw.Write(GetDelimitedString("(yyyy/MM/dd)"));
				}
				sw.Write(GetDelimitedString("(hh:mm:ss)"));
			}
			if (timeColumns == 1 || timeColumns == 2)
			{
				sw.Write(GetDelimitedString(string.Format("({0})", timeUnitsString)));
			}
			// A disabled downhole gauge writes no downhole units, matching the title row, which
			// wrote no downhole titles.
			if (toolID == 193 && !isDownholeDisabled)
			{
				if (countsRealFlag)
				{
					sw.Write(GetDelimitedString(string.Format("({0})", pUnits)));
					if (isDualQuartz || isDualPiezo)
					{
						sw.Write(GetDelimitedString(string.Format("({0})", tUnits)));
						sw.Write(GetDelimitedString(string.Format("({0})", pUnits)));
					}
					if (surfaceNum > 0 || isVibrationEnabeld)
					{
						sw.Write(GetDelimitedString(string.Format("({0})", tUnits)));
					}
					else
					{
						sw.Write(string.Format("({0})", tUnits));
					}
				}
				else
				{
					sw.Write(GetDelimitedString("(pCounts)"));
					if (isDualQuartz || isDualPiezo)
					{
						sw.Write(GetDelimitedString("(tCounts)"));
						sw.Write(GetDelimitedString("(pCounts)"));
					}
					if (surfaceNum > 0 || isVibrationEnabeld)
					{
						sw.Write(GetDelimitedString("(tCounts)"));
					}
					else
					{
						sw.Write("(tCounts)");
					}
				}
			}
			for (int n = 0; n < surfaceNum; n++)
			{
				if (surfaceGaugeTypes[n].Equals(MercuryHelper.SurfaceGaugeType(8)) || surfaceGaugeTypes[n].Equals(MercuryHelper.SurfaceGaugeType(24)))
				{
					// In counts mode, tool 12 sub-tools 2 and 3 write both count labels and skip
					// the showSurfaceTemperature check.
					if (toolID == 12 && (subToolID == 2 || subToolID == 3) && !countsRealFlag)
					{
						sw.Write(GetDelimitedString("(pCounts)"));
						sw.Write(GetDelimitedString("(tCounts)"));
						continue;
					}
					sw.Write(GetDelimitedString(string.Format("({0})", pUnits)));
					if (showSurfaceTemperature)
					{
						sw.Write(GetDelimitedString(string.Format("({0})", tUnits)));
					}
				}
				else if (toolID == 12 && (subToolID == 2 || subToolID == 3) && !countsRealFlag)
				{
					sw.Write(GetDelimitedString("(tCounts)"));
				}
				else
				{
					sw.Write(GetDelimitedString(string.Format("({0})", tUnits)));
				}
			}
			// Two vibration units are written, the second bare, to match the Vibration X and Y
			// titles.
			if (isVibrationEnabeld)
			{
				sw.Write(GetDelimitedString(string.Format("({0})", vUnits)));
				sw.Write(string.Format("({0})", vUnits));
			}
			else if (toolID == 12 && (subToolID == 2 || subToolID == 3) && writeVoltage)
			{
				// The voltage unit depends on countsRealFlag: "(V)" when it is true, "(counts)"
				// otherwise.
				if (countsRealFlag)
				{
					sw.Write("(V)");
				}
				else
				{
					sw.Write("(counts)");
				}
			}
			sw.Write(sw.NewLine);
		}
	}
}
