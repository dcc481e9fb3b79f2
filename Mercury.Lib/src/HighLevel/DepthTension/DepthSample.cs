/*
 * One log row; DepthWriter treats ElapsedTime as seconds after the start time.
 */
namespace Mercury.Lib.HighLevel.DepthTension
{
    public class DepthSample
    {
        public double ElapsedTime;
        public double Depth;
        public double Tension;
        public double Speed;
        public string Event;
    }
}
