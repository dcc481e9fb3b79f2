/*
 * Turns raw three-axis accelerometer counts into g values at 900 counts per g, then derives a tilt
 * angle from vertical and a rotation angle about the vertical axis, both in degrees. Both angle
 * methods first check that the vector magnitude lies between 0.92 and 1.08 g, so they give results
 * only while gravity dominates the reading, and return NaN otherwise.
 */
namespace Mercury.Lib.HighLevel.Calibration
{
    using System;

    public class InclinometerCalibration : TemperatureSlopeCalibration, ICalculateAngle, ICalculateRotation, ICalculateAcceleration
    {
        #region Public Methods

        public double CalculateAngle(int rawx, int rawy, int rawz)
        {
            double xg = rawx / 9.0 / 100.0;
            double yg = rawy / 9.0 / 100.0;
            double zg = rawz / 9.0 / 100.0;

            double rads = Math.Sqrt(Math.Pow(xg, 2) + Math.Pow(yg, 2) + Math.Pow(zg, 2));

            if (rads >= 0.92 && rads <= 1.08)
            {
                // determine angle off of vertical
                double sinrads = Math.Sqrt(Math.Pow(xg, 2) + Math.Pow(yg, 2));
                if (sinrads > 1.0)
                {
                    sinrads = 1.0;
                }

                double angle = Math.Asin(sinrads);

                // When the arcsine result, in radians, exceeds √2/2, the angle is recomputed as
                // acos(-zg). For raw (900, 0, 0) the arcsine gives π/2, the z branch gives acos(0)
                // = π/2, and the method returns 90; raw (0, 0, -900) gives 0.
                if (angle > Math.Sqrt(2.0) / 2.0)
                {
                    // use z axis for computation
                    if (zg > 1.0)
                    {
                        zg = 1.0;
                    }

                    angle = Math.Acos(zg * -1);
                }

                angle *= 360.0 / (Math.PI * 2);

                return angle;
            }

            return double.NaN;
        }

        public double CalculateRotation(int rawx, int rawy, int rawz)
        {
            double xg = this.CalculateXAcceleration(rawx);
            double yg = this.CalculateXAcceleration(rawy);
            double zg = this.CalculateXAcceleration(rawz);

            double rads = Math.Sqrt(Math.Pow(xg, 2) + Math.Pow(yg, 2) + Math.Pow(zg, 2));

            if (rads >= 0.92 && rads <= 1.08) 
            {
                double xg1 = Math.Abs(xg);
                double yg1 = Math.Abs(yg);

                double coxy = Math.Sqrt(Math.Pow(xg, 2) + Math.Pow(yg, 2));
                double rotationAngle = double.NaN;

                // The branch is picked by which horizontal component is larger, and yg / yg1 is
                // the sign of yg. When |xg| equals |yg|, including both being zero, no branch
                // runs, so the NaN stays and the result is NaN.
                if (xg1 < yg1)
                {
                    rotationAngle = Math.Acos(xg / coxy) * (yg / yg1);
                }
                else if ((xg1 > yg1) && xg > 0.0)
                {
                    rotationAngle = Math.Asin(yg / coxy);
                }
                else if ((xg1 > yg1) && xg < 0.0)
                {
                    rotationAngle = Math.PI * (yg / yg1) - Math.Asin(yg / coxy);
                }

                rotationAngle *= 360.0 / (Math.PI * 2);
                // The result is shifted by 180 degrees. For raw (900, 0, 0) the second branch
                // gives asin(0) = 0, so the method returns 180.
                rotationAngle += 180;
                return rotationAngle;
            }

            return double.NaN;
        }

        public double CalculateXAcceleration(int rawx)
        {
            return rawx / 9.0 / 100.0;
        }

        public double CalculateYAcceleration(int rawy)
        {
            return rawy / 9.0 / 100.0;
        }

        public double CalculateZAcceleration(int rawz)
        {
            return rawz / 9.0 / 100.0;
        }

        #endregion
    }
}
