/*
 * Downloads an update package from a given location, unpacks it and runs the Windows Installer
 * package found inside, keeping the user informed through labels and buttons. The constructor
 * prepares a temporary file, a matching temporary folder and a web client. The Load handler resets
 * the controls and starts an asynchronous download into that file. Its progress and completion
 * handlers drive the progress bar and then call TryToInstallUpdate, which extracts the zip into
 * the folder, runs the first .msi found, waits for it and shows restart, close or retry buttons
 * depending on the exit code. Try again re-enters the Load handler, and disposal removes both
 * temporary items.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Windows.Forms;
using SharedLibs.Controls;
using SharedLibs.SoftwareUpdater.Properties;

namespace SharedLibs.SoftwareUpdater
{
    public partial class SoftwareUpdaterForm : DCForm
    {
        /// <summary>
        /// Set to null during disposal. The Load handler skips the download when it is null.
        /// </summary>
        private WebClient _webClient;
        private string _appPath;
        private Uri _location;
        private FileInfo _tempFile;
        private DirectoryInfo _tempPath;
        /// <summary>
        /// Cleared when no application path was passed, which keeps the restart button hidden after
        /// a successful install.
        /// </summary>
        private bool _localPathKnown = true;
        /// <summary>
        /// When true, a successful install exits the application at once instead of showing the
        /// completion message.
        /// </summary>
        private bool _autoCloseForm;

        public SoftwareUpdaterForm(string appPath, Uri location, bool autoClose)
        {
            InitializeComponent();

            MatchSystemDarkMode = true;

            _appPath = appPath;
            _autoCloseForm = autoClose;
            if (string.IsNullOrEmpty(appPath))
            {
                _localPathKnown = false;
            }
            _location = location;
            // Path.GetTempFileName creates an empty file on disk. The download overwrites it and
            // disposal deletes it.
            _tempFile = new FileInfo(Path.GetTempFileName());
            var tempName = Path.GetFileNameWithoutExtension(_tempFile.Name);
            // The extraction folder is named after the temp file, e.g. temp file tmp1A2B.tmp gives
            // folder tmp1A2B inside the temp directory.
            _tempPath = new DirectoryInfo($"{Path.GetTempPath()}\\{tempName}");

            _webClient = new WebClient();
            // This is strange, annoys me a lot.
            // When it gets the default proxy service it tries 
            // to download proxy file through HTTP!!!
            // Much time wasted because of this.
            _webClient.Proxy = null;
            // Both handlers are detached again in Dispose before the client is disposed.
            _webClient.DownloadProgressChanged += _webClient_DownloadProgressChanged;
            _webClient.DownloadFileCompleted += _webClient_DownloadFileCompleted;

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Each cleanup step has its own try, so a failure in one, such as a locked file, does
            // not skip the others or the base disposal.
            try
            {
                if (_webClient != null)
                {
                    _webClient.DownloadProgressChanged -= _webClient_DownloadProgressChanged;
                    _webClient.DownloadFileCompleted -= _webClient_DownloadFileCompleted;
                    _webClient.Dispose();
                    _webClient = null;
                }
            }
#pragma warning disable CS0168 // Variable is declared but never used
            catch(Exception error)
#pragma warning restore CS0168 // Variable is declared but never used
            {
                // Doesn't matter anymore.
            }
            try
            {
                if (_tempFile != null && _tempFile.Exists)
                {
                    _tempFile.Delete();
                }
            }
#pragma warning disable CS0168 // Variable is declared but never used
            catch (Exception error)
#pragma warning restore CS0168 // Variable is declared but never used
            {
                // Doesn't matter anymore.
            }
            try
            {
                if (_tempPath != null && _tempPath.Exists)
                {
                    // The delete is recursive because the folder holds the extracted package
                    // contents.
                    _tempPath.Delete(true);
                }
            }
#pragma warning disable CS0168 // Variable is declared but never used
            catch (Exception error)
#pragma warning restore CS0168 // Variable is declared but never used
            {
                // Doesn't matter anymore.
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The try-again button also re-enters this handler, so it must put every control back into
        /// the downloading state before starting a new download into the same temp file.
        /// </summary>
        private void SoftwareUpdaterForm_Load(object sender, EventArgs e)
        {
            UpdateLabel.Text = Resources.DownloadProgressMessage;
            UpdateDownloadProgress(0);
            // The link label opens this address when clicked, letting the user fetch the package
            // by hand when the download or extraction fails.
            UpdateDownloadLinkLabel.Tag = _location.ToString();
            RestartNowButton.Visible = RestartNowButton.Enabled = false;
            TryAgainButton.Visible = TryAgainButton.Enabled = false;
            CloseButton.Visible = true;
            CloseButton.Enabled = false;
            // Force TLS 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            if (_webClient != null)
            {
                try
                {
                    // Returns immediately. Results arrive through the progress and completion
                    // handlers, and only errors raised while starting the request reach the catch
                    // below.
                    _webClient.DownloadFileAsync(_location, _tempFile.FullName);
                }
#pragma warning disable CS0168 // Variable is declared but never used
                catch(Exception error1)
#pragma warning restore CS0168 // Variable is declared but never used
                {
                    UpdateLabel.Text = Resources.CantDownloadUpdateMessage;
                    UpdateDownloadLinkLabel.Visible = true;
                    CloseButton.Visible = CloseButton.Enabled = true;
                }
            }
        }

        private void UpdateDownloadLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            var linkLabel = sender as LinkLabel;
            if(linkLabel != null)
            {
                // The Tag set in the Load handler holds the update address, which the shell opens
                // with its default handler.
                Process.Start(linkLabel.Tag as string);
            }
            else
            {
                MessageBox.Show(this, Resources.CantOpenLinkMeessage, Resources.ProgramName, 
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        private void RestartNowButton_Click(object sender, EventArgs e)
        {
            // Only reachable after a successful install with a known path, since the button stays
            // hidden otherwise.
            Process.Start(_appPath);
            // Exiting closes the form, and its disposal then deletes the temporary file and
            // folder.
            Application.Exit();
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        private void TryAgainButton_Click(object sender, EventArgs e)
        {
            SoftwareUpdaterForm_Load(this, new EventArgs());
        }

        private void UpdateDownloadProgress(int progressPercentage)
        {
            // The resource string is a format pattern with one placeholder that receives the
            // percentage, e.g. 42.
            PercentageLabel.Text = string.Format(Resources.DownloadProgressPercentage, progressPercentage);
            DownloadProgressBar.Value = progressPercentage;
        }

        private void _webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            UpdateDownloadProgress(e.ProgressPercentage);
        }

        private void _webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // The bar is filled on every completion, including failed or cancelled downloads,
            // before the outcome is checked.
            UpdateDownloadProgress(100);
            if (e.Error == null)
            {
                UpdateLabel.Text = Resources.DownloadCompletedMessage;
                // Successful download; try to install.
                TryToInstallUpdate();
            }
            else
            {
                // A failed download offers retry, which restarts the whole download through the
                // Load handler.
                UpdateLabel.Text = Resources.DownloadFailureMessage;
                RestartNowButton.Visible = false;
                CloseButton.Enabled = true;
                TryAgainButton.Visible = TryAgainButton.Enabled = true;
            }
        }

        private void TryToInstallUpdate()
        {
            // Expecting zip file.
            try
            {
                // Remove files left over from an earlier attempt.
                if (Directory.Exists(_tempPath.FullName))
                {
                    // ZipFile.ExtractToDirectory throws when a file it would write already exists,
                    // so a folder left from an earlier attempt is removed first.
                    Directory.Delete(_tempPath.FullName, true);
                }
                // Extract msi file.
                ZipFile.ExtractToDirectory(_tempFile.FullName, _tempPath.FullName);
                // Only the top level of the extracted folder is searched, and the first match is
                // run if several .msi files are present.
                var msiFiles = _tempPath.GetFiles("*.msi");
                if ((msiFiles != null) && (msiFiles.Length > 0) && msiFiles[0].Exists)
                {
                    // Run the msi.
                    var process = Process.Start(new ProcessStartInfo
                    {
                        FileName = msiFiles[0].FullName,
                        Arguments = "/qb REINSTALLMODE=amus ",
                        UseShellExecute = true,
                    });
                    // Wait for process to start.
                    process.WaitForInputIdle();
                    // Wait for process to finish.
                    process.WaitForExit();
                    // The exit code picks the outcome: 0 is success, 1602 is the Windows Installer
                    // code for a user cancelling, and any other value is reported as a failure.
                    switch (process.ExitCode)
                    {
                        case 0:
                            {
                                // Successful installation.
                                if (_autoCloseForm)
                                {
                                    // With auto-close the updater ends without showing any
                                    // completion message.
                                    Application.Exit();
                                }
                                else
                                {
                                    UpdateLabel.Text = Resources.UpdateCompleteMessage;
                                    if (_localPathKnown)
                                    {
                                        // Restart is offered only when an application path was
                                        // given, since the button starts that path.
                                        RestartNowButton.Visible = RestartNowButton.Enabled = true;
                                    }
                                    CloseButton.Visible = CloseButton.Enabled = true;
                                }
                                break;
                            }
                        case 1602:
                            {
                                UpdateLabel.Text = Resources.UpdateCancelledByUserMessage;
                                // A cancelled install offers no retry, so the user can only close.
                                RestartNowButton.Visible = TryAgainButton.Visible = false;
                                CloseButton.Visible = CloseButton.Enabled = true;
                                break;
                            }
                        default:
                            {
                                // The failure message is formatted with the installer's exit code,
                                // e.g. an exit code of 5 is inserted into the message's
                                // placeholder.
                                UpdateLabel.Text = string.Format(Resources.UpdateFailedMessage, process.ExitCode);
                                RestartNowButton.Visible = false;
                                CloseButton.Visible = CloseButton.Enabled = true;
                                TryAgainButton.Visible = TryAgainButton.Enabled = true;
                                break;
                            }
                    }

                }
                else
                {
                    // No .msi was found in the archive, so the manual download link is shown and
                    // only closing is offered.
                    UpdateLabel.Text = Resources.CantFindMSIFileMessage;
                    UpdateDownloadLinkLabel.Visible = true;
                    RestartNowButton.Visible = TryAgainButton.Visible = false;
                    CloseButton.Visible = CloseButton.Enabled = true;
                }
            }
#pragma warning disable CS0168 // Variable is declared but never used
            catch(Exception error)
#pragma warning restore CS0168 // Variable is declared but never used
            {
                // Any exception raised while deleting, extracting, starting or waiting on the
                // installer lands here, including a package that is not a valid zip, and retry is
                // offered.
                UpdateLabel.Text = Resources.CantExtractMessage;
                RestartNowButton.Visible = false;
                CloseButton.Enabled = true;
                TryAgainButton.Visible = TryAgainButton.Enabled = true;
            }
        }
    }
}
