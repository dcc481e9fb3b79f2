namespace SharedLibs.SoftwareUpdater
{
    partial class SoftwareUpdaterForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

#region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SoftwareUpdaterForm));
            this.RestartNowButton = new System.Windows.Forms.Button();
            this.DownloadProgressBar = new System.Windows.Forms.ProgressBar();
            this.PercentageLabel = new System.Windows.Forms.Label();
            this.UpdateLabel = new System.Windows.Forms.Label();
            this.CloseButton = new System.Windows.Forms.Button();
            this.TryAgainButton = new System.Windows.Forms.Button();
            this.UpdateDownloadLinkLabel = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // RestartNowButton
            // 
            resources.ApplyResources(this.RestartNowButton, "RestartNowButton");
            this.RestartNowButton.BackColor = System.Drawing.Color.Transparent;
            this.RestartNowButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.RestartNowButton.Name = "RestartNowButton";
            this.RestartNowButton.UseVisualStyleBackColor = false;
            this.RestartNowButton.Click += new System.EventHandler(this.RestartNowButton_Click);
            // 
            // DownloadProgressBar
            // 
            resources.ApplyResources(this.DownloadProgressBar, "DownloadProgressBar");
            this.DownloadProgressBar.Name = "DownloadProgressBar";
            // 
            // PercentageLabel
            // 
            resources.ApplyResources(this.PercentageLabel, "PercentageLabel");
            this.PercentageLabel.BackColor = System.Drawing.Color.Transparent;
            this.PercentageLabel.Name = "PercentageLabel";
            // 
            // UpdateLabel
            // 
            resources.ApplyResources(this.UpdateLabel, "UpdateLabel");
            this.UpdateLabel.BackColor = System.Drawing.Color.Transparent;
            this.UpdateLabel.Name = "UpdateLabel";
            // 
            // CloseButton
            // 
            resources.ApplyResources(this.CloseButton, "CloseButton");
            this.CloseButton.BackColor = System.Drawing.Color.Transparent;
            this.CloseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.UseVisualStyleBackColor = false;
            this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
            // 
            // TryAgainButton
            // 
            resources.ApplyResources(this.TryAgainButton, "TryAgainButton");
            this.TryAgainButton.BackColor = System.Drawing.Color.Transparent;
            this.TryAgainButton.Name = "TryAgainButton";
            this.TryAgainButton.UseVisualStyleBackColor = false;
            this.TryAgainButton.Click += new System.EventHandler(this.TryAgainButton_Click);
            // 
            // UpdateDownloadLinkLabel
            // 
            resources.ApplyResources(this.UpdateDownloadLinkLabel, "UpdateDownloadLinkLabel");
            this.UpdateDownloadLinkLabel.BackColor = System.Drawing.Color.Transparent;
            this.UpdateDownloadLinkLabel.Name = "UpdateDownloadLinkLabel";
            this.UpdateDownloadLinkLabel.TabStop = true;
            this.UpdateDownloadLinkLabel.VisitedLinkColor = System.Drawing.Color.Blue;
            this.UpdateDownloadLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.UpdateDownloadLinkLabel_LinkClicked);
            // 
            // SoftwareUpdaterForm
            // 
            this.AcceptButton = this.RestartNowButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.CloseButton;
            this.Controls.Add(this.UpdateDownloadLinkLabel);
            this.Controls.Add(this.CloseButton);
            this.Controls.Add(this.UpdateLabel);
            this.Controls.Add(this.PercentageLabel);
            this.Controls.Add(this.DownloadProgressBar);
            this.Controls.Add(this.RestartNowButton);
            this.Controls.Add(this.TryAgainButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SoftwareUpdaterForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Load += new System.EventHandler(this.SoftwareUpdaterForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

#endregion

        private System.Windows.Forms.Button RestartNowButton;
        private System.Windows.Forms.ProgressBar DownloadProgressBar;
        private System.Windows.Forms.Label PercentageLabel;
        private System.Windows.Forms.Label UpdateLabel;
        private System.Windows.Forms.Button CloseButton;
        private System.Windows.Forms.Button TryAgainButton;
        private System.Windows.Forms.LinkLabel UpdateDownloadLinkLabel;
    }
}
