/*
 * Holds the header values for writing one well to a LAS export: index range and step, null value,
 * unit, well and location fields, coordinate options and the curve list. The constructor sets
 * defaults that depend on whether the index is time or depth. Every other value is filled in by
 * the caller through the setters.
 */
using System;
using System.Collections.Generic;

namespace Mercury.Lib.HighLevel.Export
{
    public class LASWellInformation
    {
        public double Start { get; set; }
        public double Stop { get; set; }
        public double Step { get; set; }
        public double NullValue { get; set; }
        /// <summary>
        /// Typed as object so it can hold either a LASTimeUnit or a DepthUnit; readers need
        /// IsTimeBased or a type check to know which enum is inside.
        /// </summary>
        public object Unit { get; set; }
        public bool IsTimeBased { get; set; }
        public string Company { get; set; }
        public string Well { get; set; }
        public string Field { get; set; }
        public string Location { get; set; }
        public string ServiceCompany { get; set; }
        public string Province { get; set; }
        public string Country { get; set; }
        public DateTime LogOrServiceDate {get;set;}
        public string State { get; set; }
        public string UniqueWellID { get; set; }
        public string ApiNumber { get; set; }
        public string LicenceNumber { get; set; }
        public string Lattitude { get; set; }
        public string Longitude { get; set; }
        public string XCord { get; set; }
        public string YCord { get; set; }
        public string HZcsCord { get; set; }
        public string GDAT { get; set; }
        public bool useWorldCordinates { get; set; }
        public DepthDirection DepthDirection {get;set;}
        public bool IsUseTVD { get; set; }
        /// <summary>
        /// The constructor does not set this, so it stays null until a caller assigns a list.
        /// </summary>
        public List<LASCurveInformation> CurveInformations { get; set; }

        /// <summary>
        /// Defaults are depth direction DOWN, unit LASTimeUnit.S or DepthUnit.M chosen by
        /// isTimeBased, and the log date set to the local time of construction; Start, Stop, Step
        /// and NullValue stay 0.
        /// </summary>
        public LASWellInformation(bool isTimeBased, bool useWorldCordinates)
        {
            this.useWorldCordinates = useWorldCordinates;
            this.IsTimeBased = isTimeBased;
            this.DepthDirection = Mercury.Lib.HighLevel.Export.DepthDirection.DOWN;
            if (this.IsTimeBased)
            {
                this.Unit = LASTimeUnit.S;
            }
            else
            {
                this.Unit = DepthUnit.M;
            }
            LogOrServiceDate = DateTime.Now;
        }
    }
}
