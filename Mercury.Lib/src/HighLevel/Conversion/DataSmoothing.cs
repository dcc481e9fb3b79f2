/*
 * Smooths pressure and temperature values in place, using two independent schemes that keep
 * history between calls. DoDataSmoothing keeps a fixed ten-sample window; once it is full, each
 * enabled value is replaced by the mean of the sorted window, optionally trimming the extremes,
 * and Reset restarts its fill count. The SMART methods keep sliding lists of
 * SmartDataSmoothingNumSamples readings and return a trimmed mean. The pressure list restarts
 * whenever a reading jumps more than the threshold from the previous raw reading, and
 * InitSMARTDataSmoothing clears both lists. Each instance holds one stream's history, so separate
 * streams need separate instances, for example from Clone.
 */
using System;
using System.Collections.Generic;

namespace Mercury.Lib.HighLevel.Conversion
{
    public class DataSmoothing
    {
        /// <summary>
        /// These flags only decide whether DoDataSmoothing overwrites its outputs; the window is
        /// filled either way.
        /// </summary>
        bool _pressureDataSmoothing, _temperatureDataSmoothing;
        const int DataSmoothingNumSamples = 10;
        /// <summary>
        /// Number of calls since Reset, capped at 10. Smoothing starts only once it reaches
        /// DataSmoothingNumSamples.
        /// </summary>
        int DataSmoothingNumSamplesInBuffer;
        /// <summary>
        /// Index 0 holds the newest value. Each call shifts older values toward the end and drops
        /// the oldest.
        /// </summary>
        double[] DataSmoothingPressureArray = new double[DataSmoothingNumSamples];
        double[] DataSmoothingTemperatureArray = new double[DataSmoothingNumSamples];
        /// <summary>
        /// The largest change in raw pressure between calls that still keeps the SMART pressure
        /// list; defaults to 2.176.
        /// </summary>
        double _dataSmoothingThresholdInPsia = 2.176;

        public double dataSmoothingThresholdInPsia { get { return _dataSmoothingThresholdInPsia; } private set { _dataSmoothingThresholdInPsia = value; } }

        int _SmartDataSmoothingNumSamples = 5;
        public int SmartDataSmoothingNumSamples
        {
            get { return _SmartDataSmoothingNumSamples; }
            set { _SmartDataSmoothingNumSamples = value; }
        }
        /// <summary>
        /// After each smoothed output the oldest value is removed, so a steady list stays one short
        /// of SmartDataSmoothingNumSamples between calls.
        /// </summary>
        List<double> SmartDataSmoothingPressureList = new List<double>();
        List<double> SmartDataSmoothingTemperatureList = new List<double>();
        /// <summary>
        /// Raw, unsmoothed inputs from the previous call. Both start at 0, so a first pressure more
        /// than the threshold from 0 clears the list, which is still empty.
        /// </summary>
        double dPrevPressure, dPrevTemperature;

        /// <summary>
        /// Smoothing is off for both outputs; the threshold and SMART sample count keep their field
        /// defaults of 2.176 and 5.
        /// </summary>
        public DataSmoothing()
        {
            this._pressureDataSmoothing = this._temperatureDataSmoothing = false;
        }

        public DataSmoothing(bool pressureDataSmoothing, bool temperatureDataSmoothing, double threshold, int smartNumSamples)
        {
            this._pressureDataSmoothing = pressureDataSmoothing;
            this._temperatureDataSmoothing = temperatureDataSmoothing;
            this._dataSmoothingThresholdInPsia = threshold;
            this._SmartDataSmoothingNumSamples = smartNumSamples;
        }

        /// <summary>
        /// Creates another object with the same values as this one.
        /// </summary>
        /// <returns></returns>
        public DataSmoothing Clone()
        {
            // Copies settings only, so the new instance starts with empty windows and lists and a
            // zero fill count.
            return new DataSmoothing(_pressureDataSmoothing, _temperatureDataSmoothing, _dataSmoothingThresholdInPsia, _SmartDataSmoothingNumSamples);
        }

        /// <summary>
        /// Changes settings without clearing any history, so existing windows and lists carry over.
        /// </summary>
        public void changeSettings(bool pressureDataSmoothing, bool temperatureDataSmoothing, double threshold, int smartNumSamples)
        {
            this._pressureDataSmoothing = pressureDataSmoothing;
            this._temperatureDataSmoothing = temperatureDataSmoothing;
            this._dataSmoothingThresholdInPsia = threshold;
            this._SmartDataSmoothingNumSamples = smartNumSamples;
        }

        /// <summary>
        /// Only the fill count is cleared. The old array contents stay, but the next ten calls
        /// refill the window and return their inputs unchanged before smoothing resumes.
        /// </summary>
        public void Reset()
        {
            DataSmoothingNumSamplesInBuffer = 0;
        }
        /// <summary>
        /// Each call pushes the new pair into the window before anything else, so history builds
        /// even while both flags are false.
        /// </summary>
        public void DoDataSmoothing(ref double dPressure, ref double dTemperature, bool IncludeEndPoints)
        {
            // shift
            for (int i = (DataSmoothingNumSamples - 1); i > 0; i--)
            {
                DataSmoothingPressureArray[i] = DataSmoothingPressureArray[i - 1];
                DataSmoothingTemperatureArray[i] = DataSmoothingTemperatureArray[i - 1];
            }
            // write to 0th spot
            DataSmoothingPressureArray[0] = (dPressure);
            DataSmoothingTemperatureArray[0] = (dTemperature);
            // let buffer fill up first (with last data in array), then can do data smoothing
            if (DataSmoothingNumSamplesInBuffer < DataSmoothingNumSamples)
            {
                // After Reset, calls 1 to 10 return unchanged. From call 11 on, each value is a
                // mean of the latest ten inputs.
                DataSmoothingNumSamplesInBuffer += 1;
                return;
            }

            // make alias sized arrays for pressure and temperature
            double[] SortedPressureArray = new double[DataSmoothingNumSamplesInBuffer];
            double[] SortedTemperatureArray = new double[DataSmoothingNumSamplesInBuffer];
            // then copy pressure and temperature numsmoothing samples to this array
            Array.Copy(DataSmoothingPressureArray, SortedPressureArray, DataSmoothingNumSamplesInBuffer);
            Array.Copy(DataSmoothingTemperatureArray, SortedTemperatureArray, DataSmoothingNumSamplesInBuffer);
            // then sort the array
            Array.Sort(SortedPressureArray);
            Array.Sort(SortedTemperatureArray);

            //--------adding the numbers together		
            double PressureSum = 0;
            double TempSum = 0;

            bool excludeEnds = !IncludeEndPoints; // index 0 is lowest, so skip lowest value
            int endloc = (DataSmoothingNumSamplesInBuffer);
            // Excluding the ends skips sorted indices 0 and 9 and divides by 8, so inputs 1
            // through 10 give (2+...+9)/8 = 5.5. Including them divides all ten by 10.
            endloc -= (!IncludeEndPoints ? 1 : 0);
            int numSamples = DataSmoothingNumSamplesInBuffer;
            numSamples -= (IncludeEndPoints ? 0 : 2);
            for (int j = (excludeEnds ? 1 : 0); j < endloc; ++j)
            {
                PressureSum += SortedPressureArray[j];
                TempSum += SortedTemperatureArray[j];
            }
            // Output
		    if(_pressureDataSmoothing)
			    dPressure = PressureSum/(numSamples);
            if(_temperatureDataSmoothing)
			    dTemperature = TempSum/(numSamples);
	        
        }

        /// <summary>
        /// Clears both SMART lists, but not the previous readings used for the jump test.
        /// </summary>
        public void InitSMARTDataSmoothing()
        {
            SmartDataSmoothingPressureList.Clear();
            SmartDataSmoothingTemperatureList.Clear();
        }

        /// <summary>
        /// Returns the average of the list.
        ///   If include end points:
        ///      average all points
        ///   if !include end points:
        ///      sort list, skip lowest and highest points, average the rest
        /// </summary>
        /// <param name="list"></param>
        /// <param name="IncludeEndPoints"></param>
        /// <returns></returns>
        private double DoSubSMARTDataSmoothing(List<double> list, bool IncludeEndPoints)
        {
            double sum;
            
            double[] _list = list.ToArray();
            // reject endpoints
            Array.Sort(_list);
            bool excludeEnds = !IncludeEndPoints; // index 0 is lowest, so skip lowest value
            // With the ends excluded the list needs at least three values. With two or fewer,
            // nothing is summed, numSamples stays 0, and the result is 0/0, which is NaN.
            int endloc = IncludeEndPoints ? _list.Length : (_list.Length - 1);
            int i, numSamples = 0;
            sum = 0;
            for (i = (excludeEnds ? 1 : 0); i < endloc; i++)
            {
                sum += _list[i];
                numSamples++;
            }


            return sum / numSamples;
        }
    
        public void DoSMARTPressureSmoothing(ref double dPressure, bool IncludeEndPoints)
        {
            double orginalPres = dPressure; 
            // A jump beyond the threshold discards the history so the output follows a step change
            // at once. With threshold 2.176, going from 100 to 105 clears the list, and 105 is
            // returned raw until the list refills.
            if (Math.Abs(dPressure - dPrevPressure) > dataSmoothingThresholdInPsia)
                SmartDataSmoothingPressureList.Clear();

            SmartDataSmoothingPressureList.Add(dPressure);
            // With 5 samples, the fifth reading in a row without a jump is the first smoothed one;
            // after that, every reading is smoothed while the list stays full.
            if (SmartDataSmoothingPressureList.Count >= SmartDataSmoothingNumSamples)
            {
                dPressure = DoSubSMARTDataSmoothing(SmartDataSmoothingPressureList, IncludeEndPoints);
                // AFTER call to _DoSMART, can remove first point, waiting to add next point
                SmartDataSmoothingPressureList.RemoveAt(0);
            }
            dPrevPressure = orginalPres;
        }
        /// <summary>
        /// Uses the same sliding window as pressure, but no jump test ever clears this list.
        /// </summary>
        public void DoSMARTTemperatureSmoothing(ref double dTemperature, bool IncludeEndPoints)
        {
            double originalTemp = dTemperature;
            SmartDataSmoothingTemperatureList.Add(dTemperature);
            if (SmartDataSmoothingTemperatureList.Count >= SmartDataSmoothingNumSamples)
            {
                dTemperature = DoSubSMARTDataSmoothing(SmartDataSmoothingTemperatureList, IncludeEndPoints);
                // AFTER call to _DoSMART, can remove first point, waiting to add next point
                SmartDataSmoothingTemperatureList.RemoveAt(0);
            }
            dPrevTemperature = originalTemp;
        }
    }
}
