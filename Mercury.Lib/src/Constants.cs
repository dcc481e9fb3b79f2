namespace Mercury.Lib
{
    /// <summary>
    /// Class constants.
    /// </summary>
    public class Constants
    {
        #region Constructor

        // Make sure this can NOT be instantiated.
        private Constants() { }

        #endregion

        /// <summary>
        /// Upper bound on surface gauges; code that sizes arrays or validates gauge indexes against
        /// this assumes no more than six.
        /// </summary>
        public const int MaxSurfaceGaugeNum = 6;

        #region Gauge Classification

        /// <summary>
        /// Defined in Mercury firmware. 
        /// </summary>
        public const byte DualQuartzSRO   = 7;
        /// <summary>
        /// These codes share one byte with DownholeDisabled, so each must stay distinct from 255.
        /// </summary>
        public const byte DualPiezoSRO    = 8;
        public const byte SinglePiezoVibration = 3;


        /// <summary>
        /// Gauge Classification value when QSRO is not enabled in Mercury.
        /// </summary>
        public const byte DownholeDisabled = 255;

        #endregion
    }
}
