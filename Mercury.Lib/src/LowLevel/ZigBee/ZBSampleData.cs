/*
 * Holds one decoded sample and formats it as text, showing the tool ID as two hex digits and the
 * readings to three decimals.
 */
using System.Text;

namespace Mercury.Lib.LowLevel.ZigBee {

   public class ZBSampleData {
      public byte ToolID { get; set; }
      public string SerialNumber { get; set; }
      public string Label { get; set; }
      public float Pressure { get; set; }
      public float Temperature { get; set; }
      public double ElapsedTime { get; set; }

      public override string ToString() {
         StringBuilder sb = new StringBuilder();
         // ElapsedTime is not included, and a NaN pressure prints as the culture's NaN symbol.
         sb.AppendFormat("ToolID: {0:X2}, SerialNumber: {1}, Label: {2}, Pressure: {3:0.000}, Temperature: {4:0.000}",
            this.ToolID, this.SerialNumber, this.Label, this.Pressure, this.Temperature);
         return sb.ToString();
      }
   }
}
