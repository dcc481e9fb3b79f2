/*
 * Starts the updater. A static constructor first hooks assembly resolution so that dependencies
 * stored as embedded resources can load. Main then reads the command-line switches and, only when
 * an update location was given, opens the update form with the parsed application path, location
 * and auto-close flag. Each switch is matched on its first two characters in either case, and its
 * value is the rest of the argument with surrounding quotes trimmed.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace SharedLibs.SoftwareUpdater
{
    public static class Program
    {
        /// <summary>
        /// Runs once before Main, so the resolve handler is registered before any type from an
        /// embedded dependency is first needed.
        /// </summary>
        static Program()
        {
            // Handle Xamarin style dynamically loading assemblies from embedded resources.
            AppDomain.CurrentDomain.AssemblyResolve += delegate (object sender, ResolveEventArgs e)
            {
                try
                {
                    var assemblyName = new AssemblyName(e.Name).Name;
                    var filename = $"{assemblyName}.dll";
                    var assembly = Assembly.GetExecutingAssembly();
                    var resources = assembly.GetManifestResourceNames();
                    foreach (var resourceName in resources)
                    {
                        // The first resource whose name ends with the file name is loaded, so a
                        // resource named with a namespace prefix such as
                        // "SharedLibs.SoftwareUpdater.Foo.dll" matches.
                        if (!string.IsNullOrEmpty(resourceName) && resourceName.EndsWith(filename))
                        {
                            using (var stream = assembly.GetManifestResourceStream(resourceName))
                            {
                                var rawAssembly = new byte[stream.Length];
                                stream.Read(rawAssembly, 0, rawAssembly.Length);
                                return Assembly.Load(rawAssembly);
                            }
                        }
                    }
                }
#pragma warning disable CS0168 // Variable is declared but never used
                catch (Exception error)
                {
                    // Do nothing, go on and throw a exception anyway.
                }
#pragma warning restore CS0168 // Variable is declared but never used
                // Returning null lets the runtime report its normal load failure when no resource
                // matched or reading one threw.
                return null;
            };
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            if (args == null)
            {
                // No update.
                return;
            }
            string updateToAppPath = string.Empty;
            bool updateAutomatically = false;
            Uri updateFromLocation = null;
            try
            {
                foreach (var arg in args)
                {
                    // Arguments shorter than a two-character switch are skipped so that Substring
                    // below cannot fail on them.
                    if (arg.Length < 2)
                    {
                        continue;
                    }
                    switch (arg.Substring(0, 2))
                    {
                        case "-p":
                        case "-P":
                            {
                                // A later -p replaces an earlier one. An empty value leaves the
                                // form without a known application path.
                                updateToAppPath = TrimQuotes(arg.Substring(2));
                                break;
                            }
                        case "-l":
                        case "-L":
                            {
                                // The Uri constructor throws on an empty or malformed location,
                                // and the catch below then ends the program without opening a
                                // window.
                                updateFromLocation = new Uri(TrimQuotes(arg.Substring(2)));
                                break;
                            }
                        case "-a":
                        case "-A":
                            {
                                updateAutomatically = true;
                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }
                }
            }
#pragma warning disable CS0168 // Variable is declared but never used
            catch (Exception error)
#pragma warning restore CS0168 // Variable is declared but never used
            {
                // No updates.
                return;
            }
            // Without -l there is nothing to download, so the updater exits silently. A missing -p
            // only hides the restart option later.
            if (updateFromLocation == null)
            {
                // No update.
                return;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new SoftwareUpdaterForm(updateToAppPath, updateFromLocation, updateAutomatically));
        }

        /// <summary>
        /// Removes leading and trailing quotation marks.
        /// </summary>
        /// <param name="s">A string to trim.</param>
        /// <returns>Trimmed string.</returns>
        public static string TrimQuotes(string s)
        {
            // Removes every double quote at either end, e.g. "C:\App\app.exe" with its quotes
            // becomes C:\App\app.exe. Quotes inside the string stay.
            return s.Trim('\"');
        }
    }
}
