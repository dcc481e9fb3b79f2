/*
 * Shows an error dialog after an unhandled exception and gathers report files to mail to support.
 * A caller builds the dialog with a title, then calls one of the CreateSystemReport overloads.
 * Each overload writes or takes an error report path, then starts a worker thread that writes a
 * system report to the temp folder. The report paths are instance fields shared by the caller's
 * thread, the worker and sendReport. When SendReportOnButtonPress is false the worker starts
 * sending itself, through the dialog's thread if its handle exists; when true, sending waits for
 * the Send button. sendReport writes an unsent .eml draft and opens it, then deletes the temp
 * reports or shows a failure form.
 */
using MimeKit;
using MimeKit.Text;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Mail;
using System.Security.Authentication;
using System.Windows.Forms;

namespace SharedLibs.ErrorHandlers
{
	/// <summary>
	/// Extended message box that handles unhandled error catches that offers to send automated error
	/// reports for future improvements.
	/// </summary>
	public class EMessageBox : SharedLibs.Controls.DCForm
	{
		public const SslProtocols _Tls12 = SslProtocols.Tls12;
		public const SecurityProtocolType Tls12 = SecurityProtocolType.Tls12;
		private string title;
		/// <summary>
		/// Path of a tool status file to attach, empty when there is none; sendReport attaches it,
		/// and deletes it after a successful send, only if the file exists.
		/// </summary>
		private string toolReportFilename;
		/// <summary>
		/// When true, reports go out only from the Send button; when false, createSystemReport
		/// sends as soon as the system report is written. Set it before calling CreateSystemReport,
		/// because the worker reads it after writing its file.
		/// </summary>
		public bool SendReportOnButtonPress = false;
		/// <summary>
		/// Path produced by CreateErrorReport or passed in by the caller; it is empty when writing
		/// the error report failed.
		/// </summary>
		private string errorReportFilename;
		/// <summary>
		/// Assigned by the worker in createSystemReport and cleared there after a failed write; it
		/// stays null until the worker runs, and sendReport skips it in both cases because
		/// File.Exists is false for null or empty paths.
		/// </summary>
		private string systemReportFilename;
		/// <summary>
		/// Static, so all instances share these counters; each system report replaces both before
		/// getCurrentCPUUsage and getAvailableRAM read them.
		/// </summary>
		private static PerformanceCounter cpuCounter;
		private static PerformanceCounter ramCounter;

		#region Properties

		public string Title
		{
			get { return this.title; }
			set { this.title = value; }
		}
		public bool RestartSoftware
		{
			// Backed by the restart check box, so callers read whatever the user left checked once
			// the dialog closes.
			get { return restartCheckBox.Checked; }
			set { restartCheckBox.Checked = value; }
		}
		public string ErrorReport
		{
			// Write-only: replaces the text of the report box that the show-report link reveals.
			set { this.errorReportTextBox.Text = value; }
		}

		#endregion

		#region Public Commands

		/// <summary>
		/// Constructor that tracks if the software should be restarted after an unhandled error catch.
		/// </summary>
		/// <param name="title">Human readable title of the software.</param>
		/// <param name="restartSoftware">Flag to restart software after an unhandled error catch.</param>
		public EMessageBox(string title, bool restartSoftware):base(false)
		{
			// InitializeComponent has to run first, because the lines below set text on the
			// controls it creates.
			InitializeComponent();

			// Trim is called on title, so a null title throws here; the trimmed value is used for
			// every caption below.
			title = title.Trim();

			this.Text = this.title = title;
			// The & makes R the keyboard access key. With the title Editor, the box reads Restart
			// Editor and the header reads Editor has encountered.
			this.restartCheckBox.Text = $"&Restart {title}";
			this.RestartSoftware = restartSoftware;
			this.headerLabel1.Text = $"{title} has encountered";
			this.contentsLabel3.Text = $"{title}.";

			// The report panel and its Hide button start out hidden; the link label reveals them.
			collapseErrorReport(false);
		}
		/// <summary>
		/// Creates an error report text file.
		/// </summary>
		/// <param name="e">Caught exception.</param>
		/// <returns>Resultant error report text file path.</returns>
		public string CreateErrorReport(Exception e)
		{
			// The name holds the time to the second plus the AM/PM designator (tt). Two reports
			// written within the same second therefore share one name, and the later one
			// overwrites the earlier.
			DateTime reportTime = System.DateTime.Now;
			string reportFile = String.Format("{0}ErrorReport-{1:yyyyMMdd-HHmmss-tt}.txt", System.IO.Path.GetTempPath(), reportTime);

			// The writer is opened outside the try, so a failure to create the file propagates to
			// the caller instead of producing an empty path.
			using (StreamWriter w = new StreamWriter(reportFile))
			{
				try
				{
					w.WriteLine("--[ Error Information ]---------------------------------------------------------");
					w.WriteLine("");
					w.WriteLine(" Source : {0}", e.Source);
					w.WriteLine(" Message: {0}", e.Message);
					w.WriteLine(" Data   : {0}", e.Data);
					w.WriteLine("");
					w.WriteLine("--[ Stack Trace ]---------------------------------------------------------------");
					w.WriteLine("");
					w.WriteLine(e.StackTrace);
					w.WriteLine("");
					w.WriteLine("--[ System Stack Trace ]--------------------------------------------------------");
					w.WriteLine("");
					w.WriteLine(Environment.StackTrace);
					w.WriteLine("");
					w.WriteLine("--------------------------------------------------------------------------------");
				}
				catch (Exception)
				{
					// After any write failure the partial file is removed and the path set to
					// empty, so callers and sendReport treat the report as absent.
					try
					{
						if (File.Exists(reportFile))
							File.Delete(reportFile);
					}
					catch { }
					reportFile = string.Empty;
				}
				finally
				{
					// Closing here releases the file before it is read back below, which still
					// happens inside the using block.
					w.Close();
				}

				// Only the first report fills the text box: text that is already there is left
				// untouched, and a failed write skips loading altogether.
				if ((reportFile != string.Empty) && (this.errorReportTextBox.Text == string.Empty))
				{
					try
					{
						this.ErrorReport = File.ReadAllText(reportFile);
					}
					catch
					{
						// If reading the file back fails, the box is left empty rather than partly
						// filled.
						this.errorReportTextBox.Clear();
					}
				}
			}

			// Returns the full temp path, or an empty string if writing failed.
			return reportFile;
		}
		/// <summary>
		/// Creates technical system report.
		/// </summary>
		/// <param name="e">Caught exception.</param>
		public void CreateSystemReport(Exception e)
		{
			// Clearing the path means sendReport neither attaches nor deletes a tool file left
			// from an earlier call.
			this.toolReportFilename = String.Empty;  // no tool status text file report
			// The error report is written synchronously on the caller's thread. CreateErrorReport
			// touches the report text box, so call this from the thread that owns the dialog.
			this.errorReportFilename = CreateErrorReport(e);

			// write data in thread and sending email in thread later
			System.Threading.Thread t = new System.Threading.Thread(createSystemReport);
			// The new thread is a foreground thread by default, so it keeps the process alive
			// until the system report is written and, when sending automatically, sent.
			t.Start();
		}
		/// <summary>
		/// Creates a technical system report.
		/// </summary>
		/// <param name="toolReport">Tool status information file path.</param>
		/// <param name="e">Caught exception.</param>
		public void CreateSystemReport(string toolReport, Exception e)
		{
			// set report filenames
			toolReportFilename = toolReport;
			// Unlike the one-argument overload, this one takes a tool status file from the caller;
			// sendReport attaches it and deletes it after a successful send.
			this.errorReportFilename = CreateErrorReport(e);

			// write data in thread and sending email in thread later
			System.Threading.Thread t = new System.Threading.Thread(createSystemReport);
			t.Start();
		}
		/// <summary>
		/// Creates a technical system report.
		/// </summary>
		/// <param name="toolReport">Tool status information file path.</param>
		/// <param name="errorReport">Error report file path.</param>
		public void CreateSystemReport(string toolReport, string errorReport)
		{
			// set report filenames
			this.toolReportFilename = toolReport;
			// No error file is written here; the given path is used as it stands and must already
			// exist to be attached.
			this.errorReportFilename = errorReport;

			// With button-driven sending, an empty report box receives the errorReport string
			// itself, not the contents of that file.
			if ((this.SendReportOnButtonPress) && (this.errorReportTextBox.Text == string.Empty))
				this.ErrorReport = errorReport;

			// write data in thread and sending email in thread later
			System.Threading.Thread t = new System.Threading.Thread(createSystemReport);
			t.Start();
		}

		#endregion

		#region Control Commands

		/// <summary>
        /// Reveals the report from the link.
        /// </summary>
        /// <param name="sender">Link label.</param>
        /// <param name="e">Link event arguments.</param>
        private void showReportLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            this.collapseErrorReport(true);
        }
        /// <summary>
        /// Hides the error report
        /// </summary>
        /// <param name="sender">Object sending the event.</param>
        /// <param name="e">Event arguments.</param>
        private void hideReportButton_Click(object sender, EventArgs e)
        {
            this.collapseErrorReport(false);
        }
        /// <summary>
        /// Collapses the error report section.
        /// </summary>
        /// <param name="showReport">Flag to show the report.</param>
        private void collapseErrorReport(bool showReport)
        {
            // The panel and the Hide button always change visibility together.
            if (showReport)
            {
                this.reportPanel.Visible = true;
                this.hideReportButton.Visible = true;
            }
            else
            {
                this.reportPanel.Visible = false;
                this.hideReportButton.Visible = false;
            }
        }
        /// <summary>
        /// Creates a mail attachment from an existing file.
        /// </summary>
        /// <param name="filename">File path of the attachment.</param>
        /// <returns>Attachment, or null if the file is missing or unreadable.</returns>
        private Attachment CreateAttachment(string filename)
        {
            try
            {
                // Returns null for a missing or empty path and for any failure while building the
                // attachment, so callers must check for null before adding the result.
                if (File.Exists(filename) && (filename != string.Empty))
                    return new Attachment(filename);
            }
            catch { }

            return null;
        }
        /// <summary>
        /// Sends error report over as email.
        /// </summary>
        private void sendReport()
        {
            // Set when building, writing or opening the draft throws; it decides between the
            // failure form and the cleanup below.
            bool failed = false;
            DateTime reportTime;
            string reportFilename;

            reportTime = System.DateTime.Now;
            // The draft goes to the temp folder with an .eml extension, so the shell opens it with
            // the default mail program.
            reportFilename = String.Format("{0}ErrorReport-{1:yyyyMMdd-HHmmss-tt}.eml", System.IO.Path.GetTempPath(), reportTime);

            try
            {
                MimeMessage sendMail = new MimeMessage();
                // The recipient is fixed; the name and email the user typed appear only in the
                // subject.
                sendMail.To.Add(new MailboxAddress("Software", "software@support.example"));
                // When contact info is unchecked both boxes are empty, so the subject reads ##
                // ERROR REPORT from  <> ##.
                sendMail.Subject = string.Format("## ERROR REPORT from {0} <{1}> ##", nameTextBox.Text, emailTextBox.Text);

                BodyBuilder builder = new BodyBuilder();

                string contents = "------------------------------------\n THIS IS AN AUTOMATED ERROR REPORT. \n------------------------------------";

                // The user's description is appended only when it is not empty.
                if (!string.IsNullOrEmpty(descriptionTextBox.Text))
                    contents += "\n\nDescription: " + descriptionTextBox.Text;

                builder.TextBody = contents;

                // Each report file is attached only if it still exists; File.Exists is false for
                // null or empty paths, which covers reports that failed to write.
                if (File.Exists(toolReportFilename) && (toolReportFilename != string.Empty))
                    builder.Attachments.Add(toolReportFilename);

                if (File.Exists(systemReportFilename) && (systemReportFilename != string.Empty))
                    builder.Attachments.Add(systemReportFilename);

                if (File.Exists(errorReportFilename) && (errorReportFilename != string.Empty))
                    builder.Attachments.Add(errorReportFilename);

                sendMail.Body = builder.ToMessageBody();
                // X-Unsent: 1 asks mail clients that honor it to open the message as an unsent
                // draft, so the user reviews it and sends it themselves.
                sendMail.Headers.Add("X-Unsent", "1");

                // The message is only written to disk; nothing goes over the network here.
                sendMail.WriteTo(reportFilename);

                // Process.Start hands the .eml to the shell. It throws when no program is
                // associated with the extension, and that lands in the catch and brings up the
                // failure form.
                Process.Start(reportFilename);

            }
            catch
            {
                failed = true;
            }

            if (failed)
            {
                FailedToDeliverForm failForm;

                // The failure form receives the same three paths, and on this branch the temp
                // files are kept.
                failForm = new FailedToDeliverForm(this.title, this.errorReportFilename, this.toolReportFilename, this.systemReportFilename);
                failForm.ShowDialog();
            }
            // clean up temp report files
            else
            {
                // Cleanup runs only after the draft has opened; the attachments are already inside
                // the .eml, and the .eml file itself stays in the temp folder. Each delete
                // swallows its own error, so one locked file does not stop the others.
                if (File.Exists(this.errorReportFilename))
                    try { File.Delete(this.errorReportFilename); }
                    catch { }

                if (File.Exists(this.toolReportFilename))
                    try { File.Delete(this.toolReportFilename); }
                    catch { }

                if (File.Exists(this.systemReportFilename))
                    try { File.Delete(this.systemReportFilename); }
                    catch { }
            }
        }
        /// <summary>
        /// Creates system report and sends it over as an email attachment.
        /// </summary>
        private void createSystemReport()
        {
            // This runs on a worker thread, so it touches only fields and static system APIs and
            // no dialog controls; sendReport goes to the dialog's thread once it is shown.
            DateTime reportTime = System.DateTime.Now;

            // generate report file name
            systemReportFilename = String.Format("{0}SystemReport-{1:yyyyMMdd-HHmmss-tt}.txt", System.IO.Path.GetTempPath(), reportTime);

            // The file is created before the try, so only failures while gathering or writing data
            // reach the cleanup catch below.
            using (StreamWriter w = new StreamWriter(systemReportFilename))
            {
                try
                {
                    w.WriteLine("--[ Software Information ]------------------------------------------------------");
                    w.WriteLine("");
                    // The Application and AppDomain values describe the running process; the
                    // culture lines show how this machine formats numbers and dates.
                    w.WriteLine(" Name              : {0}", Application.ProductName);
                    w.WriteLine(" Version           : {0}", Application.ProductVersion);
                    w.WriteLine(" Application Path  : {0}", AppDomain.CurrentDomain.SetupInformation.ApplicationBase);
                    w.WriteLine(" Executable Path   : {0}", Application.ExecutablePath);
                    w.WriteLine(" Configuration File: {0}", AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
                    w.WriteLine(" Culture LCID      : {0}", Application.CurrentCulture.CompareInfo.LCID.ToString());
                    w.WriteLine(" Culture Name      : {0}", Application.CurrentCulture.CompareInfo.Name);
                    w.WriteLine(" Date Separator    : {0}", Application.CurrentCulture.DateTimeFormat.DateSeparator);
                    w.WriteLine(" Time Separator    : {0}", Application.CurrentCulture.DateTimeFormat.TimeSeparator);
                    w.WriteLine(" Display Name      : {0}", Application.CurrentCulture.DisplayName);
                    w.WriteLine(" Decimal Separator : {0}", Application.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                    w.WriteLine("");
                    w.WriteLine("--[ System Information ]--------------------------------------------------------");
                    w.WriteLine("");
                    w.WriteLine(" User Name       : {0}", Environment.UserName);
                    w.WriteLine(" Machine Name    : {0}", Environment.MachineName);
                    w.WriteLine(" User Domain Name: {0}", SystemInformation.UserDomainName);
                    w.WriteLine(" System Path     : {0}", Environment.SystemDirectory);
                    w.WriteLine(" OS              : {0}", Environment.OSVersion.ToString());
                    w.WriteLine(" Version         : {0}", Environment.Version.ToString());
                    w.WriteLine("");
                    w.WriteLine(" Number of Monitors: {0}", SystemInformation.MonitorCount);

                    // Writes one line per monitor, numbered from 1, for example 1 Screen
                    // Resolution: 1920x1080.
                    for (int m = 0; m < SystemInformation.MonitorCount; m++)
                        w.WriteLine(" {0} Screen Resolution: {1}x{2}", (m + 1), Screen.AllScreens[m].Bounds.Width, Screen.AllScreens[m].Bounds.Height);
                    w.WriteLine("");

                    ulong totalMemory = 0;
                    // Adds up the Capacity, in bytes, of every memory module that WMI reports.
                    foreach (ManagementObject win32_physicalmemory in new ManagementObjectSearcher("select * from Win32_PhysicalMemory").Get())
                        totalMemory += Convert.ToUInt64(win32_physicalmemory.GetPropertyValue("Capacity"));

                    // MB is 2^20 and GB is 2^30 bytes, so two modules of 4294967296 bytes each
                    // give 8192 MB and 8 GB.
                    const ulong MB = 1048576;

                    const ulong GB = 1073741824;

                    w.WriteLine(" Total Machine Memory: {0} MB", ((double)totalMemory / MB).ToString());
                    w.WriteLine(" Total Machine Memory: {0} GB", ((double)totalMemory / GB).ToString());

                    w.WriteLine(" Drive Info:");
                    w.WriteLine("\t{0,-20}{1,-20}{2,-20}{3,-20}{4,-20}", "Name", "Label", "TotalSize(MB)", "TotalFreeSpace(MB)", "Type");
                    w.WriteLine("\t{0,-20}{1,-20}{2,-20}{3,-20}{4,-20}", "----", "-----", "-------------", "------------------", "----");
                    // Label and sizes are read only from ready drives, because reading them from a
                    // drive that is not ready, such as an empty optical drive, throws IOException.
                    var drives = DriveInfo.GetDrives().Select(d => new
                    {
                        d.Name,
                        d.IsReady,
                        VolumeLabel = !d.IsReady ? null : d.VolumeLabel,
                        TotalSize = !d.IsReady ? null : (d.TotalSize / (long)MB).ToString(),
                        TotalFreeSpace = !d.IsReady ? null : (d.TotalFreeSpace / (long)MB).ToString(),
                        d.DriveType
                    });

                    foreach (var drive in drives)
                    {
                        w.Write("\t{0,-20}", drive.Name);

                        // Drives that are not ready print only their name and type, so their rows
                        // have fewer columns.
                        if (drive.IsReady)
                        {
                            w.Write("{0,-20}", drive.VolumeLabel);
                            w.Write("{0,-20}", drive.TotalSize);
                            w.Write("{0,-20}", drive.TotalFreeSpace);
                        }

                        w.WriteLine("{0,-20}", drive.DriveType);
                    }

                    // Both counters are created fresh for each report and stored in the static
                    // fields, so the getAvailableRAM and getCurrentCPUUsage calls below must come
                    // after this step.
                    cpuCounter = new PerformanceCounter();
                    cpuCounter.CategoryName = "Processor";
                    cpuCounter.CounterName = "% Processor Time";
                    cpuCounter.InstanceName = "_Total";
                    ramCounter = new PerformanceCounter("Memory", "Available MBytes");

                    w.WriteLine("");
                    w.WriteLine(" Available RAM   : {0}", getAvailableRAM());
                    w.WriteLine(" CPU Usage       : {0}", getCurrentCPUUsage());
                    w.WriteLine(" CPU Caption     : {0}", getCPUCaption());
                    w.WriteLine(" CPU Cores       : {0}", Environment.ProcessorCount);
                    w.WriteLine(" CPU Manufacturer: {0}", getCPUManufacturer());
                    w.WriteLine(" CPU Data Width  : {0} bit", getCPUDataWidth());
                    w.WriteLine(" CPU Speed       : {0} MHz", getCPUClockSpeed());
                    w.WriteLine("");
                    w.WriteLine("--------------------------------------------------------------------------------");
                }
                catch (Exception)
                {
                    // On failure the partial system report is removed and its path cleared, so
                    // sendReport attaches nothing for it; sending still goes ahead.
                    try
                    {
                        if (File.Exists(systemReportFilename))
                            File.Delete(systemReportFilename);
                    }
                    catch { }
                    systemReportFilename = string.Empty;
                }
                finally
                {
                    w.Close();
                }
            }

            // Only send with Error Handler; a shown dialog sends on its own thread, which owns its
            // text boxes and the failure form.
            if (!this.SendReportOnButtonPress)
            {
                // BeginInvoke queues sendReport on the dialog's UI thread and returns at once.
                // Without a handle there is no thread to marshal to, so sendReport runs here on
                // the worker.
                if (this.IsHandleCreated)
                    this.BeginInvoke(new MethodInvoker(sendReport));
                else
                    sendReport();
            }
        }
        /// <summary>
        /// Retrieves the current CPU utilization in percent.
        /// </summary>
        /// <returns>Percent CPU utilization as string.</returns>
        private static string getCurrentCPUUsage()
        {
            // The _Total instance gives processor time across all cores, formatted in the current
            // culture, for example 12.5 %.
            return cpuCounter.NextValue().ToString() + " %";
        }
        /// <summary>
        /// Gets the available RAM in megabytes.
        /// </summary>
        /// <returns>Available RAM in megabytes as string.</returns>
        private static string getAvailableRAM()
        {
            // Reads the Available MBytes counter set up in createSystemReport; the value is
            // already in megabytes.
            return ramCounter.NextValue().ToString() + " MB";
        }
        /// <summary>
        /// Retrieves the caption from the system for the current CPU.
        /// </summary>
        /// <returns>String of caption.</returns>
        private static string getCPUCaption()
        {
            try
            {
                // Only the first processor WMI returns is used, so on machines with several
                // sockets the others are ignored. A failed query or an empty result gives null,
                // which the report writes as an empty value.
                var data = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Processor");

                foreach (ManagementObject processor in data.Get())
                {
                    return processor["Caption"].ToString();
                }
            }
            catch (Exception)
            {
                return null;
            }

            return null;
        }
        /// <summary>
        /// Retrieves the manufacturer of the current CPU.
        /// </summary>
        /// <returns>String of manufacturer.</returns>
        private static string getCPUManufacturer()
        {
            try
            {
                // Uses the same first-processor pattern and null fallback as getCPUCaption.
                var data = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Processor");

                foreach (ManagementObject processor in data.Get())
                {
                    return processor["Manufacturer"].ToString();
                }
            }
            catch (Exception)
            {
                return null;
            }

            return null;
        }
        /// <summary>
        /// Retrieves the clock speed of the current CPU.
        /// </summary>
        /// <returns>Clock speed as integer.</returns>
        private static int getCPUClockSpeed()
        {
            try
            {
                // CurrentClockSpeed is in MHz; -1 means the query failed or returned no processor.
                var data = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Processor");

                foreach (ManagementObject processor in data.Get())
                {
                    return Convert.ToInt32(processor["CurrentClockSpeed"]);
                }
            }
            catch (Exception)
            {
                return -1;
            }

            return -1;
        }
        /// <summary>
        /// Retrieves the data width of the current CPU.
        /// </summary>
        /// <returns>Data width as integer.</returns>
        private static int getCPUDataWidth()
        {
            try
            {
                // Returns -1 for a failed or empty query, as getCPUClockSpeed does.
                var data = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Processor");

                foreach (ManagementObject processor in data.Get())
                {
                    return Convert.ToInt32(processor["DataWidth"]);
                }
            }
            catch (Exception)
            {
                return -1;
            }

            return -1;
        }
        /// <summary>
        /// Toggles the ability to allow user to send contact information.
        /// </summary>
        /// <param name="sender">Object that sends the event.</param>
        /// <param name="e">Event arguments.</param>
        private void contactInfoCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Name and email are editable only while the box is checked; unchecking wipes them, so
            // nothing typed earlier reaches the subject line.
            if (this.contactInfoCheckBox.Checked)
            {
                this.nameTextBox.ReadOnly = false;
                this.emailTextBox.ReadOnly = false;
            }
            else
            {
                this.nameTextBox.ReadOnly = true;
                this.emailTextBox.ReadOnly = true;

                this.nameTextBox.Text = "";
                this.emailTextBox.Text = "";
            }
        }
        /// <summary>
        /// Sends the error report when the send button is clicked if the flag is set.
        /// </summary>
        /// <param name="sender">Object that sends the event.</param>
        /// <param name="e">Event arguments.</param>
        private void sendReportButton_Click(object sender, EventArgs e)
        {
            // sendReportButton also carries DialogResult OK, so each click closes a modally shown
            // dialog; without SendReportOnButtonPress, closing is all a click does.
            if(this.SendReportOnButtonPress) {
                Cursor.Current = Cursors.WaitCursor;
                // This runs on the UI thread, so the failure form, if needed, is shown modally
                // over this dialog.
                sendReport();
                // The two-second pause keeps the wait cursor up while the mail program starts, and
                // blocks the UI thread meanwhile.
                System.Threading.Thread.Sleep(2000);
                Cursor.Current = Cursors.Default;
            }
        }

        #endregion

        #region Auto-Generated Code

        #region Windows Form Designer generated code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Panel headerPanel;
        private System.Windows.Forms.PictureBox melnoZoIcon;
        private System.Windows.Forms.GroupBox separatorGroupBox;
        private System.Windows.Forms.CheckBox restartCheckBox;
        private System.Windows.Forms.Label contentsLabel1;
        private System.Windows.Forms.Label contentsLabel2;
        private System.Windows.Forms.Label contentsLabel3;
        private System.Windows.Forms.Label contentsLabel4;
        private System.Windows.Forms.LinkLabel showReportLinkLabel;
        private System.Windows.Forms.Label errorReportLabel;
        /// <summary>
        /// Its text is set through ErrorReport, and CreateErrorReport fills it only while it is
        /// empty.
        /// </summary>
        private System.Windows.Forms.RichTextBox errorReportTextBox;
        /// <summary>
        /// It is the form's AcceptButton, so pressing Enter triggers it as well.
        /// </summary>
        private System.Windows.Forms.Button sendReportButton;
        /// <summary>
        /// It is the form's CancelButton: Escape or a click closes the dialog with DialogResult
        /// Cancel and sends nothing.
        /// </summary>
        private System.Windows.Forms.Button dontSendButton;
        private System.Windows.Forms.Button hideReportButton;
        private System.Windows.Forms.Label headerLabel3;
        private System.Windows.Forms.Label headerLabel2;
        private System.Windows.Forms.Label headerLabel1;
        /// <summary>
        /// Starts read-only; contactInfoCheckBox_CheckedChanged unlocks it together with
        /// emailTextBox.
        /// </summary>
        private System.Windows.Forms.TextBox nameTextBox;
        private System.Windows.Forms.TextBox emailTextBox;
        private System.Windows.Forms.Label emailLabel;
        private System.Windows.Forms.Label nameLabel;
        private System.Windows.Forms.CheckBox contactInfoCheckBox;
        private System.Windows.Forms.Label descriptionLabel;
        private System.Windows.Forms.TextBox descriptionTextBox;
        private System.Windows.Forms.Panel topPanel;
        private System.Windows.Forms.Panel reportPanel;
        private System.Windows.Forms.FlowLayoutPanel buttonPanel;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the designer components are disposed here, and only when disposing is true;
            // base.Dispose runs in both cases.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() 
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SharedLibs.ErrorHandlers.EMessageBox));
            this.headerPanel = new System.Windows.Forms.Panel();
            this.headerLabel3 = new System.Windows.Forms.Label();
            this.headerLabel2 = new System.Windows.Forms.Label();
            this.headerLabel1 = new System.Windows.Forms.Label();
            this.melnoZoIcon = new System.Windows.Forms.PictureBox();
            this.separatorGroupBox = new System.Windows.Forms.GroupBox();
            this.restartCheckBox = new System.Windows.Forms.CheckBox();
            this.contentsLabel1 = new System.Windows.Forms.Label();
            this.contentsLabel2 = new System.Windows.Forms.Label();
            this.contentsLabel3 = new System.Windows.Forms.Label();
            this.contentsLabel4 = new System.Windows.Forms.Label();
            this.showReportLinkLabel = new System.Windows.Forms.LinkLabel();
            this.errorReportLabel = new System.Windows.Forms.Label();
            this.errorReportTextBox = new System.Windows.Forms.RichTextBox();
            this.sendReportButton = new System.Windows.Forms.Button();
            this.dontSendButton = new System.Windows.Forms.Button();
            this.hideReportButton = new System.Windows.Forms.Button();
            this.nameTextBox = new System.Windows.Forms.TextBox();
            this.emailTextBox = new System.Windows.Forms.TextBox();
            this.emailLabel = new System.Windows.Forms.Label();
            this.nameLabel = new System.Windows.Forms.Label();
            this.contactInfoCheckBox = new System.Windows.Forms.CheckBox();
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.descriptionTextBox = new System.Windows.Forms.TextBox();
            this.topPanel = new System.Windows.Forms.Panel();
            this.reportPanel = new System.Windows.Forms.Panel();
            this.buttonPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.headerPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.melnoZoIcon)).BeginInit();
            this.topPanel.SuspendLayout();
            this.reportPanel.SuspendLayout();
            this.buttonPanel.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // headerPanel
            // 
            this.headerPanel.BackColor = System.Drawing.Color.White;
            this.headerPanel.Controls.Add(this.headerLabel3);
            this.headerPanel.Controls.Add(this.headerLabel2);
            this.headerPanel.Controls.Add(this.headerLabel1);
            this.headerPanel.Controls.Add(this.melnoZoIcon);
            resources.ApplyResources(this.headerPanel, "headerPanel");
            this.headerPanel.Name = "headerPanel";
            // 
            // headerLabel3
            // 
            resources.ApplyResources(this.headerLabel3, "headerLabel3");
            this.headerLabel3.Name = "headerLabel3";
            // 
            // headerLabel2
            // 
            resources.ApplyResources(this.headerLabel2, "headerLabel2");
            this.headerLabel2.Name = "headerLabel2";
            // 
            // headerLabel1
            // 
            resources.ApplyResources(this.headerLabel1, "headerLabel1");
            this.headerLabel1.Name = "headerLabel1";
            // 
            // melnoZoIcon
            // 
            resources.ApplyResources(this.melnoZoIcon, "melnoZoIcon");
            this.melnoZoIcon.Name = "melnoZoIcon";
            this.melnoZoIcon.TabStop = false;
            // 
            // separatorGroupBox
            // 
            this.separatorGroupBox.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.separatorGroupBox, "separatorGroupBox");
            this.separatorGroupBox.Name = "separatorGroupBox";
            this.separatorGroupBox.TabStop = false;
            // 
            // restartCheckBox
            // 
            resources.ApplyResources(this.restartCheckBox, "restartCheckBox");
            this.restartCheckBox.BackColor = System.Drawing.Color.Transparent;
            this.restartCheckBox.Name = "restartCheckBox";
            this.restartCheckBox.UseVisualStyleBackColor = false;
            // 
            // contentsLabel1
            // 
            resources.ApplyResources(this.contentsLabel1, "contentsLabel1");
            this.contentsLabel1.BackColor = System.Drawing.Color.Transparent;
            this.contentsLabel1.Name = "contentsLabel1";
            // 
            // contentsLabel2
            // 
            resources.ApplyResources(this.contentsLabel2, "contentsLabel2");
            this.contentsLabel2.BackColor = System.Drawing.Color.Transparent;
            this.contentsLabel2.Name = "contentsLabel2";
            // 
            // contentsLabel3
            // 
            resources.ApplyResources(this.contentsLabel3, "contentsLabel3");
            this.contentsLabel3.BackColor = System.Drawing.Color.Transparent;
            this.contentsLabel3.Name = "contentsLabel3";
            // 
            // contentsLabel4
            // 
            resources.ApplyResources(this.contentsLabel4, "contentsLabel4");
            this.contentsLabel4.BackColor = System.Drawing.Color.Transparent;
            this.contentsLabel4.Name = "contentsLabel4";
            // 
            // showReportLinkLabel
            // 
            resources.ApplyResources(this.showReportLinkLabel, "showReportLinkLabel");
            this.showReportLinkLabel.BackColor = System.Drawing.Color.Transparent;
            this.showReportLinkLabel.Name = "showReportLinkLabel";
            this.showReportLinkLabel.TabStop = true;
            this.showReportLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.showReportLinkLabel_LinkClicked);
            // 
            // errorReportLabel
            // 
            resources.ApplyResources(this.errorReportLabel, "errorReportLabel");
            this.errorReportLabel.BackColor = System.Drawing.Color.Transparent;
            this.errorReportLabel.Name = "errorReportLabel";
            // 
            // errorReportTextBox
            // 
            resources.ApplyResources(this.errorReportTextBox, "errorReportTextBox");
            this.errorReportTextBox.Name = "errorReportTextBox";
            // 
            // sendReportButton
            // 
            resources.ApplyResources(this.sendReportButton, "sendReportButton");
            this.sendReportButton.BackColor = System.Drawing.Color.Transparent;
            this.sendReportButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.sendReportButton.Name = "sendReportButton";
            this.sendReportButton.UseVisualStyleBackColor = false;
            this.sendReportButton.Click += new System.EventHandler(this.sendReportButton_Click);
            // 
            // dontSendButton
            // 
            resources.ApplyResources(this.dontSendButton, "dontSendButton");
            this.dontSendButton.BackColor = System.Drawing.Color.Transparent;
            this.dontSendButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.dontSendButton.Name = "dontSendButton";
            this.dontSendButton.UseVisualStyleBackColor = false;
            // 
            // hideReportButton
            // 
            resources.ApplyResources(this.hideReportButton, "hideReportButton");
            this.hideReportButton.BackColor = System.Drawing.Color.Transparent;
            this.hideReportButton.Name = "hideReportButton";
            this.hideReportButton.UseVisualStyleBackColor = false;
            this.hideReportButton.Click += new System.EventHandler(this.hideReportButton_Click);
            // 
            // nameTextBox
            // 
            resources.ApplyResources(this.nameTextBox, "nameTextBox");
            this.nameTextBox.Name = "nameTextBox";
            this.nameTextBox.ReadOnly = true;
            // 
            // emailTextBox
            // 
            resources.ApplyResources(this.emailTextBox, "emailTextBox");
            this.emailTextBox.Name = "emailTextBox";
            this.emailTextBox.ReadOnly = true;
            // 
            // emailLabel
            // 
            resources.ApplyResources(this.emailLabel, "emailLabel");
            this.emailLabel.BackColor = System.Drawing.Color.Transparent;
            this.emailLabel.Name = "emailLabel";
            // 
            // nameLabel
            // 
            resources.ApplyResources(this.nameLabel, "nameLabel");
            this.nameLabel.BackColor = System.Drawing.Color.Transparent;
            this.nameLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.nameLabel.Name = "nameLabel";
            // 
            // contactInfoCheckBox
            // 
            resources.ApplyResources(this.contactInfoCheckBox, "contactInfoCheckBox");
            this.contactInfoCheckBox.BackColor = System.Drawing.Color.Transparent;
            this.contactInfoCheckBox.Name = "contactInfoCheckBox";
            this.contactInfoCheckBox.UseVisualStyleBackColor = false;
            this.contactInfoCheckBox.CheckedChanged += new System.EventHandler(this.contactInfoCheckBox_CheckedChanged);
            // 
            // descriptionLabel
            // 
            resources.ApplyResources(this.descriptionLabel, "descriptionLabel");
            this.descriptionLabel.BackColor = System.Drawing.Color.Transparent;
            this.descriptionLabel.Name = "descriptionLabel";
            // 
            // descriptionTextBox
            // 
            resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
            this.descriptionTextBox.Name = "descriptionTextBox";
            // 
            // topPanel
            // 
            this.topPanel.BackColor = System.Drawing.Color.Transparent;
            this.topPanel.Controls.Add(this.restartCheckBox);
            this.topPanel.Controls.Add(this.descriptionTextBox);
            this.topPanel.Controls.Add(this.contentsLabel1);
            this.topPanel.Controls.Add(this.descriptionLabel);
            this.topPanel.Controls.Add(this.contentsLabel2);
            this.topPanel.Controls.Add(this.contactInfoCheckBox);
            this.topPanel.Controls.Add(this.contentsLabel3);
            this.topPanel.Controls.Add(this.nameLabel);
            this.topPanel.Controls.Add(this.contentsLabel4);
            this.topPanel.Controls.Add(this.emailLabel);
            this.topPanel.Controls.Add(this.showReportLinkLabel);
            this.topPanel.Controls.Add(this.emailTextBox);
            this.topPanel.Controls.Add(this.nameTextBox);
            resources.ApplyResources(this.topPanel, "topPanel");
            this.topPanel.Name = "topPanel";
            // 
            // reportPanel
            // 
            this.reportPanel.BackColor = System.Drawing.Color.Transparent;
            this.reportPanel.Controls.Add(this.errorReportLabel);
            this.reportPanel.Controls.Add(this.errorReportTextBox);
            resources.ApplyResources(this.reportPanel, "reportPanel");
            this.reportPanel.Name = "reportPanel";
            // 
            // buttonPanel
            // 
            this.buttonPanel.BackColor = System.Drawing.Color.Transparent;
            this.buttonPanel.Controls.Add(this.hideReportButton);
            this.buttonPanel.Controls.Add(this.dontSendButton);
            this.buttonPanel.Controls.Add(this.sendReportButton);
            resources.ApplyResources(this.buttonPanel, "buttonPanel");
            this.buttonPanel.Name = "buttonPanel";
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.BackColor = System.Drawing.Color.Transparent;
            this.flowLayoutPanel1.Controls.Add(this.headerPanel);
            this.flowLayoutPanel1.Controls.Add(this.separatorGroupBox);
            this.flowLayoutPanel1.Controls.Add(this.topPanel);
            this.flowLayoutPanel1.Controls.Add(this.reportPanel);
            this.flowLayoutPanel1.Controls.Add(this.buttonPanel);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // EMessageBox
            // 
            this.AcceptButton = this.sendReportButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.dontSendButton;
            this.Controls.Add(this.flowLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EMessageBox";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.headerPanel.ResumeLayout(false);
            this.headerPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.melnoZoIcon)).EndInit();
            this.topPanel.ResumeLayout(false);
            this.topPanel.PerformLayout();
            this.reportPanel.ResumeLayout(false);
            this.reportPanel.PerformLayout();
            this.buttonPanel.ResumeLayout(false);
            this.buttonPanel.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
        #endregion
        #endregion
    }
}
