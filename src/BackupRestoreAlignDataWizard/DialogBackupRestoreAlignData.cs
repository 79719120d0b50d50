/*
 * Runs a four-page wizard that backs up or restores alignment data, and also a windowless scripted
 * mode that does the same in one call. The form moves through pages 0 to 3 by showing one panel at
 * a time; Next and Back change m_currentPage, SetActivePage shows the panel, and
 * CheckMoveOnCriteria sets the Next button's text and whether it is enabled for that page.
 * m_doingBackup, set by the radio buttons, decides which file dialog, default path, prompts and
 * operation are used. A running Agilent.SA.xSA process is detected first and, if it was running,
 * is started again when the form closes or the scripted operation finishes.
 */
using System;
using System.Windows.Forms;
using Agilent.SA.IACUI;
using System.ComponentModel;
using System.IO;
using Agilent.SA.SystemInternal;
using Agilent.SA.Utils;
using System.Diagnostics;

namespace BackupRestoreAlignDataWizard
{
    public partial class DialogBackupRestoreAlignData : System.Windows.Forms.Form
    {
        // Storage
        private int m_currentPage;
        /// <summary>
        /// True for backup and false for restore; read by the path defaults, the page prompts and
        /// the page-2 checks.
        /// </summary>
        private bool m_doingBackup;

        /// <summary>
        /// Reaching this page number runs the operation; the pages shown are 0 to 3.
        /// </summary>
        private const int c_numPages = 4;

        /// <summary>
        /// Required member needed for backups and restores.
        /// </summary>
        private BackupRestoreAlignDataUtil m_backupRestoreAlignDataUtil;
        /// <summary>
        /// Set once the running process has been accepted for closing; makes the form restart it on
        /// close.
        /// </summary>
        private bool m_xsaWasRunning;
        /// <summary>
        /// Set when the user cancels the close prompt; the Load handler reads it to exit.
        /// </summary>
        private bool m_cancel;

        /// <summary>
        /// Kept only while the close prompt is shown; stays null when no matching process runs.
        /// </summary>
        ClosingXsaMsgBox _closingXSA = null;

        // constructor for use by users
        public DialogBackupRestoreAlignData()
        {
            // The prompt is shown before the controls exist, so a Cancel here only sets m_cancel
            // and the form still builds.
            IsXsaRunningGUI();

            InitializeComponent();
            m_backupRestoreAlignDataUtil = new BackupRestoreAlignDataUtil();
            // The designer already checks this button, so setting it again raises no
            // CheckedChanged; the direct call sets backup mode and the Next state.
            m_backupRadioButton.Checked = true;
            m_backupRadioButton_CheckedChanged(null, null);
            GetSaveLocation();
        }

        /// <summary>
        /// Opens the wizard in restore mode directly on the confirmation page with the given file.
        /// </summary>
        public DialogBackupRestoreAlignData(string filename)
        {
            IsXsaRunningGUI();

            InitializeComponent();
            m_backupRestoreAlignDataUtil = new BackupRestoreAlignDataUtil();
            // The direct handler call after this makes restore mode final whatever order the two
            // radio CheckedChanged events fired in.
            m_restoreRadioButton.Checked = true;
            m_restoreRadioButton_CheckedChanged(null, null);
            // Must follow the handler call, which clears the path box.
            m_page3PathBox.Text = filename;
            // Page 3 is the confirmation page, so Next from here runs the restore at once.
            m_currentPage = 3;
            SetActivePage(m_currentPage);
        }

        private void IsXsaRunningGUI()
        {
            if (IsXsaRunning())
            {
                _closingXSA = new ClosingXsaMsgBox();
                // Closing the prompt with Cancel leaves m_xsaWasRunning false, so nothing is
                // restarted later.
                DialogResult result = _closingXSA.ShowDialog(this);
                if (DialogResult.Cancel == result)
                {
                    m_cancel = true;
                    return;
                }
                m_xsaWasRunning = true;
            }
        }

        // constructor for use by scripts
        public DialogBackupRestoreAlignData(string cmd, string filename)
        {
            // Does the whole operation inside the constructor; no window is shown or run.
            m_backupRestoreAlignDataUtil = new BackupRestoreAlignDataUtil();

            // Lowercased so "Backup" or "RESTORE" match; Contains means any command containing the
            // word counts.
            cmd = cmd.ToLower();
            // The process is stopped before touching the data and restarted at the end only if it
            // was running.
            if (IsXsaRunning())
            {
                m_xsaWasRunning = true;
                KillXsa();
            }
            if (cmd.Contains("backup"))
            {
                try
                {
                    m_backupRestoreAlignDataUtil.Backup(filename);
                }
                catch (Exception ex)
                {
                    MessageLogger.Instance.PublishData(String.Format("{0} on {1} failed: {2}", cmd, filename, ex.Message), EventLogEntryType.Error);
                    // Rethrowing after logging skips the success log and the restart below.
                    throw;
                }
            }
            else if (cmd.Contains("restore"))
            {
                try
                {
                    m_backupRestoreAlignDataUtil.Restore(filename);
                }
                catch (Exception ex)
                {
                    MessageLogger.Instance.PublishData(String.Format("{0} on {1} failed: {2}", cmd, filename, ex.Message), EventLogEntryType.Error);
                    throw;
                }
            }
            // Reached when neither call threw, including when the command contains neither word.
            MessageLogger.Instance.PublishData(String.Format("{0} on {1} succeeded.", cmd, filename), EventLogEntryType.Information);
            
            if (m_xsaWasRunning)
            {
                StartXsa();
            }
        }

        #region Widget behavior

        /// <summary>
        /// Page 4 runs the operation and turns Next into Finish; a further Next makes the page 5
        /// and exits.
        /// </summary>
        private void m_nextButton_Click(object sender, System.EventArgs e)
        {
            m_currentPage++;
            if (m_currentPage > 0)
            {
                m_backButton.Enabled = true;
            }
            // Page 3 is the confirmation page, so the backup directory is checked when leaving the
            // path page.
            if (m_currentPage == 3 && m_doingBackup)
            {
                // ensure that the chosen path exists; query to create if it doesn't (if directory was typed wrong, for example
                string filename = Path.GetFileName(m_page3PathBox.Text);
                // Lowercased so an extension like ".BAK" counts as present.
                string extension = Path.GetExtension(m_page3PathBox.Text).ToLower();
                string pathName = Path.GetDirectoryName(m_page3PathBox.Text);
                // With no extension the last segment is taken as a directory name and appended to
                // the directory part.
                if (extension.Equals(string.Empty))
                    pathName += filename;

                // When creation fails or the user declines, the page counter is stepped back and
                // the path page stays shown.
                if (!Directory.Exists(pathName))
                {
                    QueryUser queryUI = new QueryUser();
                    queryUI.Message = string.Format("The directory {0} does not exist.", pathName);
                    queryUI.Query = "Would you like to create it?";
                    if (queryUI.ShowDialog(this) == DialogResult.OK)
                    {
                        try
                        {
                            Directory.CreateDirectory(pathName);
                        }
                        catch
                        {
                            // Undoes the increment so the wizard stays on the path page.
                            m_currentPage--;
                            MessageBox.Show(pathName + " could not be created.\nYou may not have write access in this location.", "Error");
                            return;
                        }
                    }
                    else
                    {
                        m_currentPage--;
                        return;
                    }
                }
            }

            // final one means we don't need to set enabled/visible properties differently--we specified them properly in the IDE
            // we already know where to find the alignment data, and we know the available resources
            if (m_currentPage == c_numPages && m_nextButton.Text != "Finish")
            {
                // All three buttons stay disabled while the operation runs, and only Next is
                // enabled again as Finish.
                m_backButton.Enabled = false;
                m_cancelButton.Enabled = false;
                m_nextButton.Enabled = false;
                if (m_backupRadioButton.Checked)
                {
                    // Tracks failure so the success text is written only when Backup returned
                    // normally.
                    bool failed = false;
                    try
                    {
                        m_backupRestoreAlignDataUtil.Backup(m_page3PathBox.Text);
                    }
                    catch (Exception ex)
                    {
                        failed = true;
                        m_outputBox.Text = "Failed to back up alignment data." + Environment.NewLine + ex.Message;
                        MessageLogger.Instance.PublishData("Failed to back up alignment data: " + ex.Message, EventLogEntryType.Error);
                    }
                    if (!failed)
                    {
                        m_outputBox.Text = "Alignment data backed up successfully!";
                    }
                }
                else
                {
                    try
                    {
                        // make sure database is backed up, since we're overwriting it
                        try
                        {
                            // Backs up the current data before it is overwritten; the null
                            // argument is passed through as is.
                            m_backupRestoreAlignDataUtil.BackupDatabase(null);
                        }
                        catch(Exception ex)
                        {
                            QueryUser queryUI = new QueryUser();
                            queryUI.Message = "The current alignment data could not be backed up." + Environment.NewLine + ex.Message;
                            queryUI.Query = "Would you like to restore anyway?";
                            // Cancel throws into the outer catch, which shows the failure text and
                            // logs the user's abort.
                            if (queryUI.ShowDialog(this) == DialogResult.Cancel)
                            {
                                throw new Exception("User aborted the restore process", ex);
                            }
                        }
                        // The serial number stored in the chosen file is compared with the
                        // instrument's; a match restores without asking.
                        string sNumInFile = m_backupRestoreAlignDataUtil.GetSerialNumberInFile(m_page3PathBox.Text);
                        string sNum = BackupRestoreAlignDataUtil.GetSerialNumber();
                        bool restoreIt = true;
                        // On a mismatch the OK button is the default, so Enter continues and ESC
                        // cancels.
                        if (sNumInFile != sNum)
                        {
                            string newline = Environment.NewLine;
                            DialogResult result = MessageBox.Show(string.Format("Serial number information in the backup file is different from that of this instrument."
                                + newline + "If you restore the file, the instrument may no longer satisfy the specification." + newline + newline
                                + "Serial number in the file:               {0}" + newline + "Serial number of the instrument:  {1}" + newline + newline
                                + "Would you like to continue the restore process anyway?" + newline + "Press Enter to continue or ESC to cancel.", sNumInFile, sNum), "Continue?",
                                MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                            if (result == DialogResult.Cancel)
                            {
                                m_outputBox.Text = "Restoration was canceled.";
                                restoreIt = false;
                            }
                        }
                        // False only when the user cancelled the serial number warning, which has
                        // already set the output text.
                        if (restoreIt)
                        {
                            // restore
                            m_backupRestoreAlignDataUtil.Restore(m_page3PathBox.Text);
                            m_outputBox.Text = "Alignment data restored successfully!";
                        }
                    }
                    catch (Exception ex)
                    {
                        m_outputBox.Text = "Failed to restore alignment data.";
                        MessageLogger.Instance.PublishData("Failed to restore alignment data: " + ex.Message, EventLogEntryType.Error);
                    }
                }
                // The Finish text keeps the operation from running again if this branch is reached
                // a second time.
                m_nextButton.Text = "Finish";
                m_nextButton.Enabled = true;
                return;
            }
            // Pressing Finish on page 4 makes the counter 5.
            if (m_currentPage == 5)
            {
                Application.Exit();
                return;
            }
            SetActivePage(m_currentPage);
        }

        /// <summary>
        /// Shows exactly one of the four panels for pages 0 to 3; other values hide nothing and
        /// show nothing.
        /// </summary>
        private void SetActivePage(int page)
        {
            switch (page)
            {
                case 0:
                    m_page1.Visible = true;
                    m_page2Panel.Visible = false;
                    m_page3Panel.Visible = false;
                    m_page4Panel.Visible = false;
                    
                    break;
                case 1:
                    m_page1.Visible = false;
                    m_page2Panel.Visible = true;
                    m_page3Panel.Visible = false;
                    m_page4Panel.Visible = false;

                    break;
                case 2:
                    m_page1.Visible = false;
                    m_page2Panel.Visible = false;
                    m_page3Panel.Visible = true;
                    m_page4Panel.Visible = false;
                    // Fills in the default path each time the path page is shown, replacing what
                    // the box held.
                    SetFileDialogProperties();

                    break;
                case 3:
                    m_page1.Visible = false;
                    m_page2Panel.Visible = false;
                    m_page3Panel.Visible = false;
                    m_page4Panel.Visible = true;

                    break;
            }
            // Run after the panels change so the Next button matches the newly shown page.
            CheckMoveOnCriteria();
        }

        /// <summary>
        /// Searches removable drives only for the CPU types in the condition; with no ready
        /// matching drive it falls back to the Personal folder.
        /// </summary>
        private string GetSaveLocation()
        {
            // look for drive on machine with label CAL_BACKUP
            if (WMIQuery.Instance.GetCpuType() >= CpuType.SandyBridge || WMIQuery.Instance.GetCpuType() == CpuType.Unknown)
            {
                foreach (DriveInfo drive in WMIQuery.Instance.RemovableDrives())
                {
                    if (drive.IsReady && drive.VolumeLabel.Equals("CAL_BACKUP"))
                    {
                        // The trailing separator matters: the path box is built by plain
                        // concatenation with the file name.
                        return Path.Combine(drive.RootDirectory.FullName, "AlignmentBackups" + Path.DirectorySeparatorChar);
                    }
                }
            }
            // not anywhere else, so the alignment data goes in the user's My Documents
            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            return Path.Combine(documentsPath, "AlignmentBackups" + Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Sets the default folder and file for the current mode and copies the result into the
        /// path box.
        /// </summary>
        private void SetFileDialogProperties()
        {
            if (m_doingBackup)
            {
                m_backupFileDialog.InitialDirectory = GetSaveLocation();
                string serialNums = BackupRestoreAlignDataUtil.GetModelSerialNumbers();
                var thisDay = DateTime.Now;
                // Month and day are padded to two digits, so month 3 and day 5 give "03" and "05",
                // and the time gives six digits, making the name serials, year, month, day, time,
                // then ".bak".
                m_backupFileDialog.FileName = string.Format("{0}{1}{2:00}{3:00}{4}.bak", serialNums, thisDay.Year, thisDay.Month, thisDay.Day, thisDay.ToString("HHmmss"));
                // Concatenated directly, relying on the trailing separator from GetSaveLocation.
                m_page3PathBox.Text = m_backupFileDialog.InitialDirectory + m_backupFileDialog.FileName;
            }
            else
            {
                m_restoreFileDialog.InitialDirectory = GetSaveLocation();
                // An empty result means no .bak file was found or the folder could not be read.
                string mostRecentBackup = GetRecentFileName(m_restoreFileDialog.InitialDirectory);
                if (!mostRecentBackup.Equals(string.Empty))
                {
                    m_page3PathBox.Text = mostRecentBackup;
                    m_restoreFileDialog.FileName = mostRecentBackup;
                }
                else
                {
                    // With no file found, the box holds only a folder, so Next stays disabled
                    // until a file is chosen.
                    m_page3PathBox.Text = m_restoreFileDialog.InitialDirectory;
                }
            }
        }

        /// <summary>
        /// Returns the last .bak path in the order Directory.GetFiles gives, or an empty string
        /// when there is none or the lookup throws.
        /// </summary>
        private string GetRecentFileName(string directory)
        {
            try
            {
                string[] fileNames = Directory.GetFiles(directory, "*.bak");
                if (fileNames.Length > 0)
                {
                    return fileNames[fileNames.Length - 1];
                }
                else
                {
                    return "";
                }
            }
            catch
            {
                return ""; // we don't want the program to crash due to trying to Directory.GetFiles on the user's download directory
            }
        }

        /// <summary>
        /// Sets the Next button's text and enabled state for the current page; called on page
        /// changes, mode changes and every path edit.
        /// </summary>
        private void CheckMoveOnCriteria()
        {
            switch (m_currentPage)
            {
                case 0:
                    m_nextButton.Text = "Next >";
                    // nothing to select, so we can move on
                    m_nextButton.Enabled = true;
                    break;
                case 1:
                    m_nextButton.Text = "Next >";
                    if (!m_backupRadioButton.Checked && !m_restoreRadioButton.Checked)
                    {
                        m_nextButton.Enabled = false;
                    }
                    else
                    {
                        m_nextButton.Enabled = true;
                    }
                    break;
                case 2:
                    m_nextButton.Text = "Next >";
                    // An empty path blocks Next in both modes.
                    if (m_page3PathBox.Text == "")
                    {
                        m_nextButton.Enabled = false;
                    }
                    else
                    {
                        if (m_doingBackup)
                        {
                            string extension = Path.GetExtension(m_page3PathBox.Text).ToLower();
                            // Backup needs a .bak extension, compared after lowercasing; the
                            // directory itself is checked later by Next.
                            if (!extension.Equals(".bak"))
                            {
                                m_nextButton.Enabled = false;
                                return;
                            }
                            m_nextButton.Enabled = true;
                        }
                        else
                        {
                            // Restore needs an existing file at the typed path.
                            if (!File.Exists(m_page3PathBox.Text))
                            {
                                m_nextButton.Enabled = false;
                            }
                            else
                            {
                                m_nextButton.Enabled = true;
                            }
                        }
                    }
                    break;
                case 3:
                    // Reads the radio button rather than m_doingBackup to pick the Save or Restore
                    // label.
                    if (m_backupRadioButton.Checked)
                    {
                        m_nextButton.Text = "Save";
                    }
                    else
                    {
                        m_nextButton.Text = "Restore";
                    }
                    m_nextButton.Enabled = true;
                    break;
            }
        }

        /// <summary>
        /// Steps back one page; the Back button is disabled on page 0 so the counter does not go
        /// below it.
        /// </summary>
        private void m_backButton_Click(object sender, System.EventArgs e)
        {
            m_currentPage--;
            // Pages before the confirmation page can always move on again by the time Next is
            // checked.
            if (m_currentPage < 3)
            {
                m_nextButton.Enabled = true;
            }
            if (m_currentPage == 0)
            {
                m_backButton.Enabled = false;
            }
            SetActivePage(m_currentPage);
        }

        private void m_cancelButton_Click(object sender, System.EventArgs e)
        {
            Application.Exit();
        }

        /// <summary>
        /// Clears the path so the path page refills it for the new mode; the constructor calls this
        /// with null arguments, which are never read.
        /// </summary>
        private void m_backupRadioButton_CheckedChanged(object sender, System.EventArgs e)
        {
            m_doingBackup = true;
            m_page3PathBox.Text = "";
            CheckMoveOnCriteria();
        }

        /// <summary>
        /// Same as the backup handler but selects restore mode.
        /// </summary>
        private void m_restoreRadioButton_CheckedChanged(object sender, System.EventArgs e)
        {
            m_doingBackup = false;
            m_page3PathBox.Text = "";
            CheckMoveOnCriteria();
        }

        /// <summary>
        /// Updates the prompt each time the path page appears, so it follows mode changes made on
        /// page 1.
        /// </summary>
        private void OnPage3VisibleChanged(object sender, System.EventArgs e)
        {
            if (m_page3Panel.Visible)
            {
                if (m_doingBackup)
                {
                    m_page3Textbox.Text = "Select storage location (outside of instrument is recommended):";
                }
                else
                {
                    m_page3Textbox.Text = "Select location containing a backup of this instrument's alignment data:";
                }
            }
        }

        /// <summary>
        /// Copies the chosen path onto the confirmation page each time it appears.
        /// </summary>
        private void OnPage4VisibleChanged(object sender, System.EventArgs e)
        {
            if (m_page4Panel.Visible)
            {
                if (m_doingBackup)
                {
                    m_page4Text.Text = "Backup alignment data to:";
                }
                else
                {
                    m_page4Text.Text = "Restore alignment data from:";
                }
                // Shown read-only; the operation itself still reads m_page3PathBox.
                m_page4Path.Text = m_page3PathBox.Text;
            }
        }

        private void m_page3PathBox_TextChanged(object sender, System.EventArgs e)
        {
            CheckMoveOnCriteria();
        }

        /// <summary>
        /// The dialog result is not read; the FileOk handlers write the path box only when the user
        /// confirms a file.
        /// </summary>
        private void m_browseButton_Click(object sender, System.EventArgs e)
        {
            if (m_doingBackup)
                m_backupFileDialog.ShowDialog();
            else
            {
                m_restoreFileDialog.ShowDialog();
            }
        }

        /// <summary>
        /// The path box edit also reruns CheckMoveOnCriteria through its TextChanged handler.
        /// </summary>
        private void OnRestoreFileDialogReturned(object sender, System.ComponentModel.CancelEventArgs e)
        {
            m_page3PathBox.Text = m_restoreFileDialog.FileName;
        }

        private void OnBackupFileDialogReturned(object sender, System.ComponentModel.CancelEventArgs e)
        {
            m_page3PathBox.Text = m_backupFileDialog.FileName;
        }
        #endregion

        /// <summary>
        /// Scans the current process list for a name containing Agilent.SA.xSA and stops at the
        /// first match.
        /// </summary>
        private bool IsXsaRunning()
        {
            Process[] ps = Process.GetProcesses();

            foreach (Process p in ps)
            {
                // Substring match, so any process whose name contains this text counts as running.
                // Under Mono, a process that ended after the list was taken has no name to read.
                try
                {
                    if (p.ProcessName.Contains("Agilent.SA.xSA"))
                    {
                        return true;
                    }
                }
                catch (InvalidOperationException)
                {
                }
            }

            return false;
        }

        private void KillXsa()
        {
            // Only constructing this object is used; no reference to it is kept.
            new Agilent.SA.Utility.TermXsa(true);
        }

        /// <summary>
        /// The launcher is disposed right after the start call returns.
        /// </summary>
        private void StartXsa()
        {
            LauncherUtils launcher = new LauncherUtils();
            launcher.RunSA(new LauncherUtils.CmdLineArgs(new string[] { "-s" }), 0, null);
            launcher.Dispose();
        }

        /// <summary>
        /// Exits once the form loads when the user cancelled the close prompt in the constructor.
        /// </summary>
        private void DialogBackupRestoreAlignData_Load(object sender, EventArgs e)
        {
            if (m_cancel)
            {
                Application.Exit();
            }
        }

        private void DialogBackupRestoreAlignData_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Restarts on every close, whether through Cancel, Finish or the window's close box.
            // FormClosing, since under Mono Application.Exit raises it but not FormClosed.
            if (m_xsaWasRunning)
            {
                StartXsa();
            }
        }
    }
}
