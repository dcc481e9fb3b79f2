/*
 * Collects the settings for a main form and its info page into one object, which is filled through
 * the nested Builder. The outer constructor is private, so instances only come from a Builder.
 * Each Builder method sets one property and returns the same builder, so calls can be chained, and
 * Build hands the finished object over. All properties have private setters except the two
 * progress bar values, which stay writable after building. Properties that are never set keep
 * their defaults: null for strings and arrays, zero, false, and DateTime.MinValue for dates.
 */
using System;
using System.Globalization;

namespace Mercury.Lib.HighLevel.Conversion
{
	public class MainFormArgs
	{
		/// <summary>
		/// Being nested, the builder can call the outer type's private constructor and private
		/// setters. That is why it is the only way to create and fill a MainFormArgs.
		/// </summary>
		public sealed class Builder
		{
			/// <summary>
			/// The instance under construction: every setter writes straight into it, and Build
			/// sets it to null when it hands the instance over.
			/// </summary>
			private MainFormArgs Args = new MainFormArgs();

			public Builder CalibrationDate(DateTime CalibrationDate)
			{
				Args.CalibrationDate = CalibrationDate;
				return this;
			}

			/// <summary>
			/// This stores the string form in MaxCalPress. It is separate from the double set by
			/// MaximumCalibrationPressure, and nothing here keeps the two consistent.
			/// </summary>
			public Builder MaximumCalibrationPressureString(string MaxCalPress)
			{
				Args.MaxCalPress = MaxCalPress;
				return this;
			}

			/// <summary>
			/// This stores the string form in MaxCalTemp. It is independent of the double set by
			/// MaximumCalibrationTemperature.
			/// </summary>
			public Builder MaximumCalibrationTemperatureString(string MaxCalTemp)
			{
				Args.MaxCalTemp = MaxCalTemp;
				return this;
			}

			/// <summary>
			/// Only the array reference is stored, so later changes the caller makes to the same
			/// array show up in the built object.
			/// </summary>
			public Builder PressureDecimalPlaces(int[] PressureDecimalPlaces)
			{
				Args.PressureDecimalPlaces = PressureDecimalPlaces;
				return this;
			}

			public Builder SerialNumber(string SerialNumber)
			{
				Args.SerialNumber = SerialNumber;
				return this;
			}

			/// <summary>
			/// The sample count is stored as given: zero or negative values are not rejected here.
			/// </summary>
			public Builder SmartDataSmoothingNumSamples(int SmartDataSmoothingNumSamples)
			{
				Args.SmartDataSmoothingNumSamples = SmartDataSmoothingNumSamples;
				return this;
			}

			public Builder SupervisorMode(bool SupervisorMode)
			{
				Args.SupervisorMode = SupervisorMode;
				return this;
			}

			public Builder TemperatureDecimalPlaces(int[] TemperatureDecimalPlaces)
			{
				Args.TemperatureDecimalPlaces = TemperatureDecimalPlaces;
				return this;
			}

			/// <summary>
			/// The culture is only stored here; nothing in this type applies it to a thread.
			/// </summary>
			public Builder ThreadCultureInfo(CultureInfo ThreadCultureInfo)
			{
				Args.ThreadCultureInfo = ThreadCultureInfo;
				return this;
			}

			public Builder AtmosphericCorrection(bool atmosphericCorrection)
			{
				Args.atmosphericCorrection = atmosphericCorrection;
				return this;
			}

			public Builder DataSmoothingThresholdInPsia(double dataSmoothingThresholdInPsia)
			{
				Args.dataSmoothingThresholdInPsia = dataSmoothingThresholdInPsia;
				return this;
			}

			public Builder Downhole2Label(string downhole2Label)
			{
				Args.downhole2Label = downhole2Label;
				return this;
			}

			public Builder DownholeLabel(string downholeLabel)
			{
				Args.downholeLabel = downholeLabel;
				return this;
			}

			/// <summary>
			/// Stores the caller's array reference as is; its length is not checked against any
			/// gauge count.
			/// </summary>
			public Builder GaugeLabels(string[] gaugeLabel)
			{
				Args.gaugeLabel = gaugeLabel;
				return this;
			}

			/// <summary>
			/// The method name and the property name differ: this sets gpBarIncrementConvert.
			/// </summary>
			public Builder ProgressBarIncrementConvert(double gpBarIncrementConvert)
			{
				Args.gpBarIncrementConvert = gpBarIncrementConvert;
				return this;
			}

			public Builder ProgressBarOffset(double gpBarOffset)
			{
				Args.gpBarOffset = gpBarOffset;
				return this;
			}

			public Builder MaximumCalibrationPressure(double maximumCalibrationPressure)
			{
				Args.maximumCalibrationPressure = maximumCalibrationPressure;
				return this;
			}

			public Builder MaximumCalibrationTemperature(double maximumCalibrationTemperature)
			{
				Args.maximumCalibrationTemperature = maximumCalibrationTemperature;
				return this;
			}

			public Builder PressureDataSmoothing(bool pressureDataSmoothing)
			{
				Args.pressureDataSmoothing = pressureDataSmoothing;
				return this;
			}

			public Builder ShowSurfaceTemperature(bool showSurfaceTemperature)
			{
				Args.showSurfaceTemperature = showSurfaceTemperature;
				return this;
			}

			public Builder TemperatureDataSmoothing(bool temperatureDataSmoothing)
			{
				Args.temperatureDataSmoothing = temperatureDataSmoothing;
				return this;
			}

			public Builder ToolConnectedFlag(bool toolConnectedFlag)
			{
				Args.toolConnectedFlag = toolConnectedFlag;
				return this;
			}

			/// <summary>
			/// The InfoPage_ methods fill the camel-case label and text properties. The prefix
			/// exists only in the builder method names, not in the property names.
			/// </summary>
			public Builder InfoPage_CalibrationDateLabel(string calibrationDateLabel)
			{
				Args.calibrationDateLabel = calibrationDateLabel;
				return this;
			}

			/// <summary>
			/// calibrationDateTime is a separate value from CalibrationDate; setting one does not
			/// set the other.
			/// </summary>
			public Builder InfoPage_CalibrationDateTime(DateTime calibrationDateTime)
			{
				Args.calibrationDateTime = calibrationDateTime;
				return this;
			}

			public Builder InfoPage_DateProgrammedLabel(string dateProgrammedLabel)
			{
				Args.dateProgrammedLabel = dateProgrammedLabel;
				return this;
			}

			public Builder InfoPage_FirmwareWeekText(string fwWeekText)
			{
				Args.fwWeekText = fwWeekText;
				return this;
			}

			public Builder InfoPage_FirmwareYearText(string fwYearText)
			{
				Args.fwYearText = fwYearText;
				return this;
			}

			public Builder InfoPage_MaximumCalibrationPressureLabel(string maxCalPressLabel)
			{
				Args.maxCalPressLabel = maxCalPressLabel;
				return this;
			}

			public Builder InfoPage_MaximumCalibrationPressureText(string maxCalPressText)
			{
				Args.maxCalPressText = maxCalPressText;
				return this;
			}

			public Builder InfoPage_MaximumCalibrationTemperatureLabel(string maxCalTempLabel)
			{
				Args.maxCalTempLabel = maxCalTempLabel;
				return this;
			}

			public Builder InfoPage_MaximumCalibrationTemperatureText(string maxCalTempText)
			{
				Args.maxCalTempText = maxCalTempText;
				return this;
			}

			public Builder InfoPage_ProgrammedDateTime(DateTime programmedDateTime)
			{
				Args.programmedDateTime = programmedDateTime;
				return this;
			}

			public Builder InfoPage_SampleCapacityLabel(string sampleCapacityLabel)
			{
				Args.sampleCapacityLabel = sampleCapacityLabel;
				return this;
			}

			public Builder InfoPage_SampleCapacityText(string sampleCapacityText)
			{
				Args.sampleCapacityText = sampleCapacityText;
				return this;
			}

			public Builder InfoPage_SerialNumberText(string serialNumberText)
			{
				Args.serialNumberText = serialNumberText;
				return this;
			}

			public Builder InfoPage_ToolModelLabel(string toolModelLabel)
			{
				Args.toolModelLabel = toolModelLabel;
				return this;
			}

			public Builder InfoPage_ToolModelText(string toolModelText)
			{
				Args.toolModelText = toolModelText;
				return this;
			}

			/// <summary>
			/// Build clears Args after returning it, so each builder yields at most one object. A
			/// second Build returns null, and any setter called afterwards throws a
			/// NullReferenceException.
			/// </summary>
			public MainFormArgs Build()
			{
				MainFormArgs builderArgs = Args;
				Args = null;
				return builderArgs;
			}
		}

		public DateTime CalibrationDate { get; private set; }

		public string MaxCalPress { get; private set; }

		public string MaxCalTemp { get; private set; }

		public int[] PressureDecimalPlaces { get; private set; }

		public string SerialNumber { get; private set; }

		public int SmartDataSmoothingNumSamples { get; private set; }

		public bool SupervisorMode { get; private set; }

		public int[] TemperatureDecimalPlaces { get; private set; }

		public CultureInfo ThreadCultureInfo { get; private set; }

		public bool atmosphericCorrection { get; private set; }

		public double dataSmoothingThresholdInPsia { get; private set; }

		public string downhole2Label { get; private set; }

		public string downholeLabel { get; private set; }

		public string[] gaugeLabel { get; private set; }

		/// <summary>
		/// Unlike the other properties, the two progress bar values have public setters and can be
		/// changed after Build.
		/// </summary>
		public double gpBarIncrementConvert { get; set; }

		public double gpBarOffset { get; set; }

		public double maximumCalibrationPressure { get; private set; }

		public double maximumCalibrationTemperature { get; private set; }

		public bool pressureDataSmoothing { get; private set; }

		public bool showSurfaceTemperature { get; private set; }

		public bool temperatureDataSmoothing { get; private set; }

		public bool toolConnectedFlag { get; private set; }

		public string calibrationDateLabel { get; private set; }

		public DateTime calibrationDateTime { get; private set; }

		public string dateProgrammedLabel { get; private set; }

		public string fwWeekText { get; private set; }

		public string fwYearText { get; private set; }

		public string maxCalPressLabel { get; private set; }

		public string maxCalPressText { get; private set; }

		public string maxCalTempLabel { get; private set; }

		public string maxCalTempText { get; private set; }

		public DateTime programmedDateTime { get; private set; }

		public string sampleCapacityLabel { get; private set; }

		public string sampleCapacityText { get; private set; }

		public string serialNumberText { get; private set; }

		public string toolModelLabel { get; private set; }

		public string toolModelText { get; private set; }

		/// <summary>
		/// Private, so code outside this type has to go through Builder.
		/// </summary>
		private MainFormArgs()
		{
		}
	}
}
