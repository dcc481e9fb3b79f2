/*
 * Runs SoftwareUpdaterForm end to end on the single UI thread that UiThread provides. Each test
 * zips MsiInstaller.exe under a chosen entry name into its own temp folder and opens the form on a
 * file URI. It then pumps messages until the status label leaves the download texts, and reads
 * private controls and resource strings by reflection. The installer's exit code and log path are
 * set through environment variables, which Dispose clears.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Windows.Forms;
using SharedLibs.SoftwareUpdater;
using Xunit;

namespace Tests
{
    public class UpdaterTests : TempFolderTests
    {
        public override void Dispose()
        {
            // The variables are cleared before the folder is deleted, so a later test does not
            // inherit an exit code or a log path that no longer exists.
            Environment.SetEnvironmentVariable("MSI_STUB_EXIT_CODE", null);
            Environment.SetEnvironmentVariable("MSI_STUB_LOG", null);
            base.Dispose();
        }

        private static string Resource(string name)
        {
            // The expected texts come from the form's own internal Resources class, so the
            // assertions compare against the exact strings the form displays.
            var type = typeof(SoftwareUpdaterForm).Assembly.GetType("SharedLibs.SoftwareUpdater.Properties.Resources");
            return (string)type.GetProperty(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        }

        private static Control Field(Form form, string name)
        {
            return (Control)typeof(SoftwareUpdaterForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        /// <summary>Zips the installer stand-in as Update.msi (or under another name), and runs the updater on it
        /// until its label leaves the download texts.</summary>
        private Form RunUpdate(string entryName, string url = null)
        {
            // The entry name decides whether the updater finds an installer in the archive. Only
            // "Update.msi" is treated as one in these tests.
            var zip = Path.Combine(dir, "update.zip");
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                archive.CreateEntryFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MsiInstaller.exe"), entryName);
            }
            var form = new SoftwareUpdaterForm("/bin/true", new Uri(url ?? zip), false);
            form.Show();
            var label = Field(form, "UpdateLabel");
            var watch = Stopwatch.StartNew();
            // DoEvents processes the posted download callbacks on this thread. Without it, the
            // label would never change. After 30 seconds the loop gives up, and the assertions on
            // the label then fail.
            while (watch.Elapsed < TimeSpan.FromSeconds(30)
                && (label.Text == Resource("DownloadProgressMessage") || label.Text == Resource("DownloadCompletedMessage")))
            {
                Application.DoEvents();
            }
            return form;
        }

        [Fact]
        public void Update_RunsTheInstallerAndOffersRestart()
        {
            UiThread.Run(() =>
            {
                var log = Path.Combine(dir, "msi.log");
                Environment.SetEnvironmentVariable("MSI_STUB_LOG", log);
                using (var form = RunUpdate("Update.msi"))
                {
                    Assert.Equal(Resource("UpdateCompleteMessage"), Field(form, "UpdateLabel").Text);
                    Assert.True(Field(form, "RestartNowButton").Visible);
                    Assert.False(Field(form, "TryAgainButton").Visible);
                    Assert.Equal("100 %", Field(form, "PercentageLabel").Text);
                }
                // The log is written by MsiInstaller.exe and must contain the install arguments
                // the updater passed.
                Assert.Contains("/qb REINSTALLMODE=amus", File.ReadAllText(log));
            });
        }

        [Fact]
        public void Update_FailedInstallerOffersTryAgain()
        {
            UiThread.Run(() =>
            {
                Environment.SetEnvironmentVariable("MSI_STUB_EXIT_CODE", "3");
                using (var form = RunUpdate("Update.msi"))
                {
                    // The failure text is formatted with the installer's exit code, here 3.
                    Assert.Equal(string.Format(Resource("UpdateFailedMessage"), 3), Field(form, "UpdateLabel").Text);
                    Assert.True(Field(form, "TryAgainButton").Visible);
                    Assert.False(Field(form, "RestartNowButton").Visible);
                }
            });
        }

        [Fact]
        public void Update_ZipWithoutInstallerShowsTheLink()
        {
            UiThread.Run(() =>
            {
                using (var form = RunUpdate("readme.txt"))
                {
                    Assert.Equal(Resource("CantFindMSIFileMessage"), Field(form, "UpdateLabel").Text);
                    Assert.True(Field(form, "UpdateDownloadLinkLabel").Visible);
                }
            });
        }

        [Fact]
        public void Update_FailedDownloadOffersTryAgain()
        {
            UiThread.Run(() =>
            {
                // A URI to a file that does not exist makes the download fail and leads to the
                // retry state.
                using (var form = RunUpdate("Update.msi", new Uri(Path.Combine(dir, "missing.zip")).ToString()))
                {
                    Assert.Equal(Resource("DownloadFailureMessage"), Field(form, "UpdateLabel").Text);
                    Assert.True(Field(form, "TryAgainButton").Visible);
                }
            });
        }

        /// <summary>
        /// Each argument lacks a usable update location. The empty string case still passes a
        /// one-element array. Main must return without leaving any form open.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("-p/bin/true")]
        [InlineData("-lnot a url")]
        public void Main_WithoutAnUpdateLocationShowsNoWindow(string arg)
        {
            UiThread.Run(() =>
            {
                Program.Main(new[] { arg });
                Assert.Empty(Application.OpenForms);
            });
        }
    }
}
