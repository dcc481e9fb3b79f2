/*
 * Converts depths between metres and another unit at 0.3048 m to the foot. ConvertTo takes metres
 * to the given unit, so 3.048 m gives 10 ft, and ConvertFrom takes that unit back to metres. For
 * M, or any unit not listed, the input is returned unchanged.
 */
using Mercury.Lib.HighLevel.Export;

namespace Mercury.Lib
{
    public class DepthUtilities
    {
        public static double ConvertTo(DepthUnit unit, double data)
        {
            switch (unit)
            {
                case DepthUnit.M:
                    break;
                case DepthUnit.F:
                    return data = data / 0.3048;
            }

            return data;
        }

        public static double ConvertFrom(DepthUnit unit, double data)
        {
            switch (unit)
            {
                case DepthUnit.M:
                    break;
                case DepthUnit.F:
                    return data = data * 0.3048;
            }

            return data;
        }
    }
}
