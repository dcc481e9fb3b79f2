/*
 * Describes one job by its starting sector and its length in sectors, one by default. The
 * constructor zeroes the counters, sets the text fields to empty strings and sets StartDateTime to
 * the local time at construction.
 */
namespace Mercury.Lib.HighLevel.Tool
{
    public class JobContainer
    {
        public int StartingSector;
        public int SizeInSectors;
        public int BadBlockNum;
        public int NumberOfSamples;
        public System.DateTime StartDateTime;
        public string Location;
        public string Company;

        public JobContainer(int start, int size = 1)
        {
            StartingSector = start;
            SizeInSectors = size;
            BadBlockNum = 0;
            NumberOfSamples = 0;
            StartDateTime = System.DateTime.Now;
            Location = "";
            Company = "";
        }
    }
}
