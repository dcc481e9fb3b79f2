/*
 * Tests the error dialog (EMessageBox) and the FailedToDeliverForm it opens when a report cannot
 * be handed to a mail client, with each test body run through UiThread.Run. The tests read the
 * dialogs' private controls and file-name fields through the reflection helper Field, because the
 * reports are written to files and only those fields record where. The system report is built on a
 * worker thread, so WaitForSystemReport polls its file until it is complete. Every report, draft
 * and temporary file a test makes is deleted before its asserts run or in a finally block. The
 * collection attribute keeps these tests from running in parallel with the others that change PATH
 * and process-wide settings.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using MimeKit;
using SharedLibs.ErrorHandlers;
using Xunit;

namespace Tests
{
    [Collection("Dialogs and machine identifiers")]
    public class ErrorHandlersTests
    {
        /// <summary>
        /// Gets a non-public instance field by exact name. GetField returns null for a misspelled
        /// name, so the GetValue call then throws instead of returning a default, and the cast
        /// fails if T does not match the field's type.
        /// </summary>
        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// The exception is thrown and caught rather than just constructed so that it carries a
        /// stack trace with this method's frame in it; the first test looks for "Thrown" in the
        /// report's trace section.
        /// </summary>
        private static Exception Thrown(string message)
        {
            try
            {
                throw new InvalidOperationException(message);
            }
            catch (Exception e)
            {
                return e;
            }
        }

        /// <summary>
        /// Waits for the worker thread to finish the system report and returns its text.
        /// </summary>
        private static string WaitForSystemReport(EMessageBox box)
        {
            // Polls every 50 ms for up to 20 seconds, then gives up with a TimeoutException.
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < 20000)
            {
                string file = Field<string>(box, "systemReportFilename");
                if (!string.IsNullOrEmpty(file) && File.Exists(file))
                {
                    string text = File.ReadAllText(file);
                    // The file can be read while it is still being written, so it counts as
                    // finished only once it holds the CPU Speed line and ends in the closing
                    // dashes.
                    if (text.Contains("CPU Speed") && text.TrimEnd().EndsWith("-----"))
                        return text;
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException("no system report");
        }

        [Fact]
        public void ErrorReportHoldsTheThrownException()
        {
            UiThread.Run(() =>
            {
                // The title is passed with surrounding spaces; the last assert expects the
                // dialog's Text to come back trimmed.
                using (var box = new EMessageBox(" Logger ", false))
                {
                    string file = box.CreateErrorReport(Thrown("probe failed"));
                    try
                    {
                        string text = File.ReadAllText(file);
                        // The report name carries an eight-digit date, a six-digit time and an AM
                        // or PM marker before ".txt".
                        Assert.Matches(@"ErrorReport-\d{8}-\d{6}-[AP]M\.txt$", file);
                        Assert.Contains(" Message: probe failed", text);
                        // Only the text before the system stack trace heading is searched, so the
                        // match has to come from the exception's own trace and not from the system
                        // trace.
                        Assert.Contains("Thrown", text.Split(new[] { "--[ System Stack Trace ]" }, StringSplitOptions.None)[0]);
                        Assert.Equal(text, Field<RichTextBox>(box, "errorReportTextBox").Text);
                        Assert.Equal("Logger", box.Text);
                    }
                    finally
                    {
                        File.Delete(file);
                    }
                }
            });
        }

        [Fact]
        public void ErrorReportKeepsTextSetEarlier()
        {
            UiThread.Run(() =>
            {
                using (var box = new EMessageBox("Logger", false))
                {
                    // Text set on ErrorReport before the report is created must survive:
                    // CreateErrorReport still writes its file, but it leaves the text box alone.
                    box.ErrorReport = "set by the caller";
                    File.Delete(box.CreateErrorReport(Thrown("x")));

                    Assert.Equal("set by the caller", Field<RichTextBox>(box, "errorReportTextBox").Text);
                }
            });
        }

        [Fact]
        public void SystemReportHasThisMachinesMemoryAndCpu()
        {
            UiThread.Run(() =>
            {
                using (var box = new EMessageBox("Logger", false))
                {
                    box.SendReportOnButtonPress = true;
                    box.CreateSystemReport(Thrown("x"));
                    string text = WaitForSystemReport(box);
                    File.Delete(Field<string>(box, "errorReportFilename"));
                    File.Delete(Field<string>(box, "systemReportFilename"));

                    // MemTotal in /proc/meminfo is in kB, so it is multiplied by 1024 to get bytes
                    // and divided by 1048576 for MB. For example, 16384000 kB becomes 16777216000
                    // bytes, which is 16000 MB.
                    ulong memory = ulong.Parse(Regex.Match(File.ReadAllText("/proc/meminfo"), @"MemTotal:\s+(\d+)").Groups[1].Value) * 1024;
                    string cpuinfo = File.ReadAllText("/proc/cpuinfo");
                    // Only the first "cpu MHz" entry is read, parsed with the invariant culture
                    // and rounded, so 2399.998 is expected to appear as 2400 MHz.
                    double mhz = double.Parse(Regex.Match(cpuinfo, @"cpu MHz\s*:\s*([\d.]+)").Groups[1].Value, CultureInfo.InvariantCulture);
                    Assert.Contains(" Total Machine Memory: " + ((double)memory / 1048576) + " MB", text);
                    Assert.Contains(" CPU Manufacturer: " + Regex.Match(cpuinfo, @"vendor_id\s*:\s*(\S+)").Groups[1].Value, text);
                    Assert.Contains(" CPU Speed       : " + Math.Round(mhz) + " MHz", text);
                    Assert.Contains(" CPU Data Width  : 64 bit", text);
                }
            });
        }

        [Fact]
        public void ContactCheckBoxClearsTheFields()
        {
            UiThread.Run(() =>
            {
                using (var box = new EMessageBox("Logger", false))
                {
                    var contact = Field<CheckBox>(box, "contactInfoCheckBox");
                    var name = Field<TextBox>(box, "nameTextBox");
                    // Ticking the contact box makes the name field editable. Clearing it again
                    // must both lock the field and throw away what was typed.
                    contact.Checked = true;
                    Assert.False(name.ReadOnly);
                    name.Text = "Ann";
                    contact.Checked = false;

                    Assert.True(name.ReadOnly);
                    Assert.Equal("", name.Text);
                }
            });
        }

        [Fact]
        public void SendWritesTheDraftAndShowsThePathsWhenNoMailClientTakesIt()
        {
            UiThread.Run(() =>
            {
                // Starting one second early lets a draft written in the same second as the start
                // still pass the last-write-time filter used below.
                DateTime start = DateTime.Now.AddSeconds(-1);
                // A GUID in the name keeps this tool report from colliding with files left by
                // other runs.
                string toolReport = Path.Combine(Path.GetTempPath(), "ToolReport-" + Guid.NewGuid().ToString("N") + ".txt");
                File.WriteAllText(toolReport, "tool status");
                string[] shownPaths = null;
                using (var box = new EMessageBox("Logger", false))
                using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
                {
                    box.SendReportOnButtonPress = true;
                    Field<CheckBox>(box, "contactInfoCheckBox").Checked = true;
                    Field<TextBox>(box, "nameTextBox").Text = "Ann";
                    Field<TextBox>(box, "emailTextBox").Text = "ann@example.com";
                    Field<TextBox>(box, "descriptionTextBox").Text = "pressed Start";
                    // This overload also takes a tool report path, which later turns up both as an
                    // attachment and as a label on the failure form.
                    box.CreateSystemReport(toolReport, Thrown("x"));
                    WaitForSystemReport(box);
                    string errorReport = Field<string>(box, "errorReportFilename");
                    string systemReport = Field<string>(box, "systemReportFilename");
                    // The timer ticks every 100 ms on this thread. Once the failure form is open,
                    // it copies the form's three path labels and closes it, which lets the send
                    // finish.
                    timer.Tick += (s, e) =>
                    {
                        var failForm = Application.OpenForms.OfType<FailedToDeliverForm>().FirstOrDefault();
                        if (failForm == null)
                            return;
                        shownPaths = new[] { "errorReport", "toolReport", "systemReport" }.Select(n => Field<Label>(failForm, n).Text).ToArray();
                        failForm.Close();
                    };
                    timer.Start();
                    box.Show();
                    Field<Button>(box, "sendReportButton").PerformClick();

                    // Single fails if no draft, or more than one, was written since the start of
                    // the test.
                    string eml = Directory.GetFiles(Path.GetTempPath(), "ErrorReport-*.eml").Single(f => File.GetLastWriteTime(f) >= start);
                    MimeMessage draft = MimeMessage.Load(eml);
                    File.Delete(eml);
                    string[] attached = draft.Attachments.OfType<MimePart>().Select(a => a.FileName).ToArray();
                    foreach (string file in new[] { toolReport, errorReport, systemReport })
                        File.Delete(file);

                    Assert.Equal(new[] { "software@support.example" }, draft.To.Mailboxes.Select(m => m.Address));
                    // The subject is built from the name and address typed into the contact
                    // fields.
                    Assert.Equal("## ERROR REPORT from Ann <ann@example.com> ##", draft.Subject);
                    // The description is appended to the body after one blank line. Line endings
                    // are normalised first so the check does not depend on them.
                    Assert.EndsWith("\n\nDescription: pressed Start", draft.TextBody.Replace("\r\n", "\n"));
                    Assert.Equal("1", draft.Headers["X-Unsent"]);
                    // The attachments come in tool, system, error order, while the labels read
                    // below list error, tool, system.
                    Assert.Equal(new[] { toolReport, systemReport, errorReport }.Select(Path.GetFileName), attached);
                    Assert.Equal(new[] { "Error Report: " + errorReport, "Tool Report: " + toolReport, "System Report: " + systemReport }, shownPaths);
                }
            });
        }

        [Fact]
        public void ShownDialogSendsByItselfOnItsOwnThread()
        {
            UiThread.Run(() =>
            {
                // This test does not set SendReportOnButtonPress and clicks no button. The dialog
                // is shown first and then sends once the report is ready.
                DateTime start = DateTime.Now.AddSeconds(-1);
                bool? onDialogThread = null;
                using (var box = new EMessageBox("Logger", false))
                using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
                {
                    timer.Tick += (s, e) =>
                    {
                        var failForm = Application.OpenForms.OfType<FailedToDeliverForm>().FirstOrDefault();
                        // The onDialogThread check makes the tick record its result and queue the
                        // close only once, even if the form is still listed on later ticks.
                        if (failForm == null || onDialogThread != null)
                            return;
                        // The timer runs on the thread that created the message box.
                        // InvokeRequired being false means the failure form belongs to that same
                        // thread.
                        onDialogThread = !failForm.InvokeRequired;
                        failForm.BeginInvoke(new MethodInvoker(failForm.Close));
                    };
                    timer.Start();
                    box.Show();
                    box.CreateSystemReport(Thrown("x"));
                    var clock = Stopwatch.StartNew();
                    // This thread has to keep pumping messages with DoEvents, or the timer would
                    // never tick. The wait is capped at 30 seconds, and a timeout leaves
                    // onDialogThread null, which fails the final assert.
                    while (onDialogThread == null && clock.ElapsedMilliseconds < 30000)
                    {
                        Application.DoEvents();
                        Thread.Sleep(20);
                    }

                    foreach (string file in new[] { Field<string>(box, "errorReportFilename"), Field<string>(box, "systemReportFilename") })
                        File.Delete(file);
                    // All drafts written since the start are removed. The test does not check how
                    // many there are, so Where is used instead of Single.
                    foreach (string eml in Directory.GetFiles(Path.GetTempPath(), "ErrorReport-*.eml").Where(f => File.GetLastWriteTime(f) >= start))
                        File.Delete(eml);
                    Assert.True(onDialogThread);
                }
            });
        }

        [Fact]
        public void FailedToDeliverFormWidensToThePaths()
        {
            UiThread.Run(() =>
            {
                // A file name of 150 characters is too wide for the label unless the form grows to
                // fit it.
                string longPath = "/tmp/" + new string('r', 150) + ".txt";
                using (var form = new FailedToDeliverForm("Logger", longPath, "", "/tmp/s.txt"))
                {
                    var errorReport = Field<Label>(form, "errorReport");

                    Assert.Equal("Error Report: " + longPath, errorReport.Text);
                    Assert.Equal("System Report: /tmp/s.txt", Field<Label>(form, "systemReport").Text);
                    // The form must leave at least 32 pixels between the label's right edge and
                    // its own width.
                    Assert.True(form.Width >= errorReport.Right + 32);
                    Assert.True(Field<Button>(form, "openFolderButton").Left > Field<Button>(form, "OKButton").Right);
                }
            });
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void OpenFolderSelectsTheErrorReportWhenItExists(bool exists)
        {
            UiThread.Run(() =>
            {
                // The file name contains spaces, so the expected single argument line also shows
                // that the whole path reaches explorer in one piece.
                string errorReport = Path.Combine(Path.GetTempPath(), "Error Report " + Guid.NewGuid().ToString("N") + ".txt");
                if (exists)
                    File.WriteAllText(errorReport, "report");
                using (var form = new FailedToDeliverForm("Logger", errorReport, "", ""))
                {
                    form.Show();
                    // ArgumentsOf points PATH at the stubs/explorer directory, runs the click, and
                    // returns the lines logged by the program that got launched.
                    string[] arguments = ExplorerStandIn.ArgumentsOf(() => Field<Button>(form, "openFolderButton").PerformClick());
                    File.Delete(errorReport);

                    // An existing report is opened with "/n,/select," followed by its path; when
                    // the file is missing, only "/n" is passed.
                    Assert.Equal(new[] { exists ? "/n,/select," + errorReport : "/n" }, arguments);
                }
            });
        }
    }
}
