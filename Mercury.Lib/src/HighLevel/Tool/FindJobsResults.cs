/*
 * Holds the outcome of a job search as four job lists, each with its own error flag. It also holds
 * a Jobs reference, and both totals are computed from that. The constructor starts every list
 * empty and every flag false, and points Jobs at Jobs1, so the totals describe Jobs1 until a
 * caller reassigns Jobs.
 */
using System.Collections.Generic;

namespace Mercury.Lib.HighLevel.Tool
{
    public class FindJobsResults
    {
        public List<JobContainer> Jobs1;
        public List<JobContainer> Jobs2;
        public List<JobContainer> Jobs3;
        public List<JobContainer> Jobs4;

        public List<JobContainer> Jobs;

        public bool Jobs1error;
        public bool Jobs2error;
        public bool Jobs3error;
        public bool Jobs4error;

        public FindJobsResults()
        {
            Jobs1 = new List<JobContainer>();
            Jobs2 = new List<JobContainer>();
            Jobs3 = new List<JobContainer>();
            Jobs4 = new List<JobContainer>();
            Jobs1error = false;
            Jobs2error = false;
            Jobs3error = false;
            Jobs4error = false;
            Jobs = Jobs1;
        }

        public int TotalNumberOfSamples
        {
            get
            {
                int total = 0;

                // Adds up each job's NumberOfSamples; an empty list gives 0.
                foreach (JobContainer job in Jobs)
                {
                    total += job.NumberOfSamples;
                }

                return total;
            }
        }

        public int TotalNumberOfJobs
        {
            get { return Jobs.Count; }
        }
    }
}
