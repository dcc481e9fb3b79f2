using System;
using System.Windows.Forms;
using SharedLibs.ErrorHandlers;

namespace Examples.ErrorReport
{
    /// <summary>
    /// Catches an exception and shows the crash-report dialog with its error and system reports.
    /// Send writes the e-mail draft and, where no mail client takes it, lists the report paths.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            try
            {
                var readings = new int[4];
                Console.WriteLine(readings[readings.Length]);
            }
            catch (Exception e)
            {
                using (var box = new EMessageBox("Example Program", false))
                {
                    box.SendReportOnButtonPress = true;
                    box.CreateSystemReport(e);
                    box.ShowDialog();
                }
            }
        }
    }
}
