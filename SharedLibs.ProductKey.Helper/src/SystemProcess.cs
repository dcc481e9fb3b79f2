/*
 * Opens Windows Explorer with the given file selected, by running explorer through the shell with
 * "/select," followed by the quoted path.
 */
using System.Diagnostics;

namespace SharedLibs.ProductKey.Helper
{
    public static class SystemProcess
    {
    	
        public static void LocateFileInExplorer(string filename)
        {
            Process fileBrowser = new Process();
            fileBrowser.StartInfo.UseShellExecute = true;
            
            fileBrowser.StartInfo.FileName = "explorer";
            fileBrowser.StartInfo.Arguments = string.Format("/select,\"{0}\"", filename);
            
            fileBrowser.Start();

        }
    }
}
