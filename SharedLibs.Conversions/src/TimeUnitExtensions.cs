namespace SharedLibs.Conversions
{
    /// <summary>
    /// Extension form of <see cref="UnitConverter.GetTimeUnitString"/>.
    /// </summary>
    public static class TimeUnitExtensions
    {
        /// <summary>
        /// The text of the time unit, as <see cref="UnitConverter.GetTimeUnitString"/> gives it.
        /// </summary>
        public static string GetTimeUnitString(this TimeUnit timeUnit)
        {
            return UnitConverter.GetTimeUnitString(timeUnit);
        }
    }
}
