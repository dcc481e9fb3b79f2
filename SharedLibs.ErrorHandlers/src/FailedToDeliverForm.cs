/*
 * Shows a warning dialog listing three report file paths after a failed delivery, and lets the
 * user open an Explorer window at the error report. InitializeComponent builds the controls and
 * loads their text and layout from resources. The constructor then fills in the path labels and
 * widens the form to fit the longest one, recentring the buttons. The click handler uses the
 * stored error report path.
 */
using System.Diagnostics;
using SharedLibs.Controls;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

namespace SharedLibs.ErrorHandlers
{
    /// <summary>
    /// Closing with OKButton gives DialogResult.Cancel, and Enter triggers the open-folder button.
    /// </summary>
    public class FailedToDeliverForm : DCForm
    {
        /// <summary>
        /// Only errorReportFilename is read later, by openFolderButton_Click; the labels hold the
        /// prefixed display text instead.
        /// </summary>
        private string errorReportFilename;
        private string toolReportFilename;
        private string systemReportFilename;
        private System.ComponentModel.IContainer components;
        private Label failedDeliverLabel1;
        private PictureBox warningIcon;
        private Label errorReportLabel;
        private Label toolReportLabel;
        private Label systemReportLabel;
        private Button OKButton;
        private Button openFolderButton;
        private Label errorReport;
        private Label toolReport;
        private Label systemReport;

        public FailedToDeliverForm(string title, string errorReport, string toolReport, string systemReport)
        {
            // This must run first, because the controls set below stay null until it creates them.
            this.InitializeComponent();
            this.Text = title;
            this.errorReportFilename = errorReport;
            this.toolReportFilename = toolReport;
            this.systemReportFilename = systemReport;
            this.errorReport.Text = string.Format("Error Report: {0}", errorReport);
            this.toolReport.Text = string.Format("Tool Report: {0}", toolReport);
            this.systemReport.Text = string.Format("System Report: {0}", systemReport);
            // maxwidth starts at 0 and ends as the widest of the three path labels; the form can
            // only grow here, never shrink.
            var maxwidth = 0;
            // Reading Width here assumes the report labels resize to their new text, so the widest
            // one sets how far the form must grow.
            maxwidth = this.errorReport.Width > maxwidth ? this.errorReport.Width : maxwidth;
            maxwidth = this.toolReport.Width > maxwidth ? this.toolReport.Width : maxwidth;
            maxwidth = this.systemReport.Width > maxwidth ? this.systemReport.Width : maxwidth;
            // Only errorReport's X is added, so the three path labels are treated as sharing one
            // left edge.
            var requiredwidth = maxwidth + this.errorReport.Location.X;
            if (this.Width < requiredwidth)
            {
                // The extra 32 pixels leave a right-hand margin past the longest path.
                this.Width = requiredwidth + 32;
                // Centres the pair of buttons: the span from OKButton's left edge to
                // openFolderButton's right edge is subtracted from the new form width and the rest
                // is halved, e.g. (532 - 170) / 2 = 181.
                this.OKButton.Left = (this.Width - (this.openFolderButton.Right - this.OKButton.Left)) / 2;
                // Places the second button after the first with both margins as the gap, so the
                // pair keeps its designer spacing.
                this.openFolderButton.Left = this.OKButton.Left + this.OKButton.Width + this.OKButton.Margin.Right + this.openFolderButton.Margin.Left;
            }
            // warningIcon's minimum and maximum sizes pin it at 32×32 whatever the bitmap's size.
            this.warningIcon.Image = Bitmap.FromHicon(SystemIcons.Warning.Handle);
        }

        private void openFolderButton_Click(object sender, System.EventArgs e)
        {
            // "/n" opens a new Explorer window; with a file appended the arguments become e.g.
            // /n,/select,"C:\r\err.txt", which highlights that file.
            var arguments = new StringBuilder("/n");
            // Without an existing error report file, explorer is started with only "/n" and the
            // path is not selected.
            if (File.Exists(errorReportFilename))
            {
                arguments.Append(",/select,\"");
                arguments.Append(errorReportFilename);
                arguments.Append("\"");
            }
            // Explorer is started and not waited on, so the dialog stays open.
            Process.Start("explorer.exe", arguments.ToString());
        }

        protected override void Dispose(bool disposing)
        {
            // Nothing in InitializeComponent assigns components, so it can be null here.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each control's text, position and size come from the form's resources via
        /// ApplyResources, and the constructor's width logic reads those values.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(FailedToDeliverForm));
            this.failedDeliverLabel1 = new Label();
            this.errorReportLabel = new Label();
            this.toolReportLabel = new Label();
            this.systemReportLabel = new Label();
            this.OKButton = new Button();
            this.openFolderButton = new Button();
            this.errorReport = new Label();
            this.toolReport = new Label();
            this.systemReport = new Label();
            this.warningIcon = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)this.warningIcon).BeginInit();
            this.SuspendLayout();
            // 
            // failedDeliverLabel1
            // 
            this.failedDeliverLabel1.AccessibleDescription = null;
            this.failedDeliverLabel1.AccessibleName = null;
            resources.ApplyResources(this.failedDeliverLabel1, "failedDeliverLabel1");
            this.failedDeliverLabel1.BackColor = Color.Transparent;
            this.failedDeliverLabel1.Name = "failedDeliverLabel1";
            // 
            // errorReportLabel
            // 
            this.errorReportLabel.AccessibleDescription = null;
            this.errorReportLabel.AccessibleName = null;
            resources.ApplyResources(this.errorReportLabel, "errorReportLabel");
            this.errorReportLabel.BackColor = Color.Transparent;
            this.errorReportLabel.Name = "errorReportLabel";
            // 
            // toolReportLabel
            // 
            this.toolReportLabel.AccessibleDescription = null;
            this.toolReportLabel.AccessibleName = null;
            resources.ApplyResources(this.toolReportLabel, "toolReportLabel");
            this.toolReportLabel.BackColor = Color.Transparent;
            this.toolReportLabel.Name = "toolReportLabel";
            // 
            // systemReportLabel
            // 
            this.systemReportLabel.AccessibleDescription = null;
            this.systemReportLabel.AccessibleName = null;
            resources.ApplyResources(this.systemReportLabel, "systemReportLabel");
            this.systemReportLabel.BackColor = Color.Transparent;
            this.systemReportLabel.Name = "systemReportLabel";
            // 
            // OKButton
            // 
            this.OKButton.AccessibleDescription = null;
            this.OKButton.AccessibleName = null;
            resources.ApplyResources(this.OKButton, "OKButton");
            this.OKButton.BackColor = Color.Transparent;
            this.OKButton.BackgroundImage = null;
            this.OKButton.DialogResult = DialogResult.Cancel;
            this.OKButton.Font = null;
            this.OKButton.Name = "OKButton";
            this.OKButton.UseVisualStyleBackColor = false;
            // 
            // openFolderButton
            // 
            this.openFolderButton.AccessibleDescription = null;
            this.openFolderButton.AccessibleName = null;
            resources.ApplyResources(this.openFolderButton, "openFolderButton");
            this.openFolderButton.BackColor = Color.Transparent;
            this.openFolderButton.BackgroundImage = null;
            this.openFolderButton.Font = null;
            this.openFolderButton.Name = "openFolderButton";
            this.openFolderButton.UseVisualStyleBackColor = false;
            this.openFolderButton.Click += new System.EventHandler(this.openFolderButton_Click);
            // 
            // errorReport
            // 
            this.errorReport.AccessibleDescription = null;
            this.errorReport.AccessibleName = null;
            resources.ApplyResources(this.errorReport, "errorReport");
            this.errorReport.BackColor = Color.Transparent;
            this.errorReport.Font = null;
            this.errorReport.Name = "errorReport";
            // 
            // toolReport
            // 
            this.toolReport.AccessibleDescription = null;
            this.toolReport.AccessibleName = null;
            resources.ApplyResources(this.toolReport, "toolReport");
            this.toolReport.BackColor = Color.Transparent;
            this.toolReport.Font = null;
            this.toolReport.Name = "toolReport";
            // 
            // systemReport
            // 
            this.systemReport.AccessibleDescription = null;
            this.systemReport.AccessibleName = null;
            resources.ApplyResources(this.systemReport, "systemReport");
            this.systemReport.BackColor = Color.Transparent;
            this.systemReport.Font = null;
            this.systemReport.Name = "systemReport";
            // 
            // warningIcon
            // 
            this.warningIcon.AccessibleDescription = null;
            this.warningIcon.AccessibleName = null;
            resources.ApplyResources(this.warningIcon, "warningIcon");
            this.warningIcon.BackColor = Color.Transparent;
            this.warningIcon.BackgroundImage = null;
            this.warningIcon.Font = null;
            this.warningIcon.ImageLocation = null;
            this.warningIcon.MaximumSize = new Size(32, 32);
            this.warningIcon.MinimumSize = new Size(32, 32);
            this.warningIcon.Name = "warningIcon";
            this.warningIcon.TabStop = false;
            // 
            // FailedToDeliverForm
            // 
            this.AcceptButton = this.openFolderButton;
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.CancelButton = this.OKButton;
            this.Controls.Add(this.systemReport);
            this.Controls.Add(this.toolReport);
            this.Controls.Add(this.errorReport);
            this.Controls.Add(this.openFolderButton);
            this.Controls.Add(this.OKButton);
            this.Controls.Add(this.systemReportLabel);
            this.Controls.Add(this.toolReportLabel);
            this.Controls.Add(this.errorReportLabel);
            this.Controls.Add(this.warningIcon);
            this.Controls.Add(this.failedDeliverLabel1);
            this.Font = null;
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FailedToDeliverForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            ((System.ComponentModel.ISupportInitialize)this.warningIcon).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
