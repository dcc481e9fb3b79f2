// Stand-in for Windows Installer, which these machines lack. Renamed *.msi and zipped, it is the "installer" the
// software updater runs: it records the arguments it got and exits with the code it is told.
//   MSI_STUB_LOG        file that receives the arguments, one line per run
//   MSI_STUB_EXIT_CODE  exit code to return (default 0)
using System;
using System.IO;

namespace MsiInstaller
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var log = Environment.GetEnvironmentVariable("MSI_STUB_LOG");
            if (!string.IsNullOrEmpty(log))
            {
                File.AppendAllText(log, string.Join(" ", args) + Environment.NewLine);
            }
            int code;
            return int.TryParse(Environment.GetEnvironmentVariable("MSI_STUB_EXIT_CODE"), out code) ? code : 0;
        }
    }
}
