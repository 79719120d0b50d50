using System;
using System.IO;
using System.Text.RegularExpressions;
using Agilent.SA.IACUI;
using BackupRestoreAlignDataWizard;
using Xunit;

namespace Tests
{
    [Collection("instrument")]
    public class WizardTests
    {
        /// <summary>
        /// Lies in the user's home folder, outside the per-fixture Work folder, so backups stay
        /// between tests unless ClearSaveLocation removes them; the wizard's default backup path
        /// points here.
        /// </summary>
        private static readonly string SaveLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "AlignmentBackups");
        private readonly StandIns _standIns;

        public WizardTests(StandIns standIns)
        {
            // xUnit hands every test of the collection the same StandIns instance, so changes to
            // its server, data file or folders carry over to the next test.
            _standIns = standIns;
            // Each test starts with the instrument application not running.
            StandIns.EndXsa();
        }

        /// <summary>
        /// Deleting is skipped when the folder is absent; the backup test needs it absent to get
        /// the "does not exist" query.
        /// </summary>
        private static void ClearSaveLocation()
        {
            if (Directory.Exists(SaveLocation))
            {
                Directory.Delete(SaveLocation, true);
            }
        }

        /// <summary>
        /// A backup of CurrentPhysics holding this serial and content, alone in the save location.
        /// </summary>
        private string MakeBackup(string serial, string content)
        {
            // Clearing first leaves saved.bak as the only backup, which the restore test expects
            // the wizard to propose.
            ClearSaveLocation();
            string file = Path.Combine(SaveLocation, "saved.bak");
            _standIns.SetData(serial, content);
            // The backup is made directly through the utility, not the wizard, so it holds the
            // data written just before; callers then overwrite the data with SetData, which tells
            // restored content apart from current content.
            new BackupRestoreAlignDataUtil().Backup(file);
            return file;
        }

        [Fact]
        public void OpensOnTheWelcomePageAndNextAndBackMoveAcrossThePages()
        {
            using (Wizard wizard = new Wizard(new DialogBackupRestoreAlignData()))
            {
                Assert.True(wizard.Shows("m_page1"));
                Assert.False(wizard.Get<System.Windows.Forms.Button>("m_backButton").Enabled);
                wizard.GoToPathPage(true);
                Assert.True(wizard.Shows("m_page3Panel"));
                // The default name is model, serial, an underscore, fourteen digits and .bak, with
                // N9020B and MY1234 taken from the fixture's environment variables.
                Assert.Matches("^" + Regex.Escape(SaveLocation + "/N9020B_MY1234_") + @"\d{14}\.bak$", wizard.Path);

                wizard.Path = Path.Combine(_standIns.Work, "backup.txt");
                // With this .txt path in backup mode, Next stays disabled on the path page.
                Assert.False(wizard.NextButton.Enabled);

                wizard.Click("m_backButton");
                wizard.Get<System.Windows.Forms.RadioButton>("m_restoreRadioButton").Checked = true;
                wizard.Next();
                wizard.Path = Path.Combine(_standIns.Work, "missing.bak");
                // In restore mode a path to a file that does not exist keeps Next disabled; the
                // empty any.bak written next is enough to enable it.
                Assert.False(wizard.NextButton.Enabled);
                File.WriteAllText(Path.Combine(_standIns.Work, "any.bak"), "");
                wizard.Path = Path.Combine(_standIns.Work, "any.bak");
                wizard.Next();
                Assert.True(wizard.Shows("m_page4Panel"));
                Assert.Equal("Restore", wizard.NextButton.Text);

                // Three Back clicks lead from the confirm page through the path page and the mode
                // page to the welcome page.
                for (int page = 0; page < 3; page++)
                {
                    wizard.Click("m_backButton");
                }
                Assert.True(wizard.Shows("m_page1"));
                Assert.False(wizard.Get<System.Windows.Forms.Button>("m_backButton").Enabled);
            }
        }

        [Fact]
        public void ClosingPromptOkEndsTheApplicationAndTheWizardStartsItAgainWhenItCloses()
        {
            using (System.Diagnostics.Process xsa = StandIns.StartXsa())
            {
                // Set up before the wizard is created, because its running prompt comes up while
                // the form is being built; the timer clicks OK from the message loop the modal
                // dialog runs.
                Func<string> prompt = StandIns.Answer("OK");
                using (Wizard wizard = new Wizard(new DialogBackupRestoreAlignData()))
                {
                    Assert.Contains("running", prompt());
                    Assert.True(xsa.HasExited);
                    Assert.Empty(StandIns.RunningXsa());
                    wizard.Click("m_cancelButton");
                }
                // After the wizard is cancelled and disposed, exactly one instrument application
                // is running again.
                Assert.Single(StandIns.RunningXsa());
            }
        }

        [Fact]
        public void ClosingPromptCancelExitsAndLeavesTheApplicationRunning()
        {
            using (System.Diagnostics.Process xsa = StandIns.StartXsa())
            {
                // Cancel on the prompt closes the wizard, so the form is not visible once the
                // constructor returns.
                StandIns.Answer("Cancel");
                Wizard wizard = new Wizard(new DialogBackupRestoreAlignData());
                Assert.False(wizard.Form.Visible);
                Assert.False(xsa.HasExited);
                // Called by hand since the form is already closed; Wizard.Dispose then skips
                // Close.
                wizard.Dispose();
                Assert.Single(StandIns.RunningXsa());
            }
        }

        [Fact]
        public void BackupCreatesTheMissingFolderAndWritesTheFileAndItsXml()
        {
            ClearSaveLocation();
            _standIns.SetData(StandIns.Serial, "align data A");
            using (Wizard wizard = new Wizard(new DialogBackupRestoreAlignData()))
            {
                wizard.GoToPathPage(true);
                string file = wizard.Path;
                // Registered before Next, which brings up the query about the missing folder; OK
                // lets the wizard create the folder and go on.
                Func<string> query = StandIns.Answer("OK");
                wizard.Next();
                Assert.Contains("The directory " + SaveLocation + " does not exist.", query());
                Assert.True(wizard.Shows("m_page4Panel"));
                Assert.Equal("Save", wizard.NextButton.Text);

                wizard.Next();
                Assert.Equal("Alignment data backed up successfully!", wizard.Output);
                Assert.Contains("align data A", File.ReadAllText(file));
                // Next to the backup lies a file named like it plus ".xml", holding the backup's
                // file name and the serial.
                string xml = File.ReadAllText(file + ".xml");
                Assert.Contains(Path.GetFileName(file), xml);
                Assert.Contains(StandIns.Serial, xml);

                Assert.Equal("Finish", wizard.NextButton.Text);
                wizard.Next();
                Assert.False(wizard.Form.Visible);
            }
        }

        [Fact]
        public void BackupWithTheServerStoppedSaysItFailed()
        {
            // The save folder is made to exist so that no folder query comes up, and two Next
            // clicks go straight to Save.
            Directory.CreateDirectory(SaveLocation);
            _standIns.StopServer();
            try
            {
                using (Wizard wizard = new Wizard(new DialogBackupRestoreAlignData()))
                {
                    wizard.GoToPathPage(true);
                    wizard.Next();
                    wizard.Next();
                    Assert.StartsWith("Failed to back up alignment data." + Environment.NewLine, wizard.Output);
                    Assert.Contains("Backup alignment data command failed", wizard.Output);
                }
            }
            finally
            {
                // Restarted in finally, since later tests in the collection need the server.
                _standIns.StartServer();
            }
        }

        [Fact]
        public void RestoreProposesTheLastBackupAndReplacesTheData()
        {
            string file = MakeBackup(StandIns.Serial, "align data A");
            _standIns.SetData(StandIns.Serial, "align data B");
            using (Wizard wizard = new Wizard(new DialogBackupRestoreAlignData()))
            {
                wizard.GoToPathPage(false);
                // The proposed path is the backup MakeBackup just made.
                Assert.Equal(file, wizard.Path);
                wizard.Next();
                Assert.Equal("Restore", wizard.NextButton.Text);
                wizard.Next();
                Assert.Equal("Alignment data restored successfully!", wizard.Output);
            }
            // Checked after the wizard is closed: the data file is back to content A, serial line
            // included.
            Assert.Equal("BoxSerialNumber=" + StandIns.Serial + "\nalign data A", File.ReadAllText(_standIns.DataFile));
        }

        [Fact]
        public void RestoreOfABackupWithAnotherSerialWarnsAndTakesTheInstrumentsSerial()
        {
            string file = MakeBackup("OTHER1", "align data A");
            _standIns.SetData(StandIns.Serial, "align data B");
            // Cancel runs before OK, so the first pass sees data B left untouched and the second
            // pass shows A restored over it.
            foreach (string answer in new[] { "Cancel", "OK" })
            {
                using (Wizard wizard = new Wizard(new DialogBackupRestoreAlignData()))
                {
                    wizard.GoToPathPage(false);
                    wizard.Next();
                    Func<string> warning = StandIns.Answer(answer);
                    wizard.Next();
                    Assert.Contains("Continue?", warning());
                    if (answer == "Cancel")
                    {
                        Assert.Equal("Restoration was canceled.", wizard.Output);
                        Assert.Equal("BoxSerialNumber=" + StandIns.Serial + "\nalign data B", File.ReadAllText(_standIns.DataFile));
                    }
                    else
                    {
                        Assert.Equal("Alignment data restored successfully!", wizard.Output);
                        // Though the backup held OTHER1, the restored data carries the
                        // instrument's serial MY1234.
                        Assert.Equal("BoxSerialNumber=" + StandIns.Serial + "\nalign data A", File.ReadAllText(_standIns.DataFile));
                    }
                }
            }
        }

        [Fact]
        public void RestoreOfAFileThatIsNoBackupFailsAndKeepsTheData()
        {
            string file = Path.Combine(_standIns.Work, "corrupt.bak");
            File.WriteAllText(file, "not a backup");
            _standIns.SetData(StandIns.Serial, "align data B");
            // The current data can't be saved first either: the user is told why and goes on.
            string savedData = _standIns.AlignFolder + "tmp.bak";
            // A folder takes up the name tmp.bak in the align folder, so the current data can't be
            // saved there as a file.
            Directory.CreateDirectory(savedData);
            try
            {
                using (Wizard wizard = new Wizard(new DialogBackupRestoreAlignData()))
                {
                    wizard.GoToPathPage(false);
                    wizard.Path = file;
                    wizard.Next();
                    // OK on the query goes on with the restore, which then fails on the file that
                    // is no backup.
                    Func<string> query = StandIns.Answer("OK");
                    wizard.Next();
                    Assert.Contains("The current alignment data could not be backed up.\nBackup alignment data command failed", query());
                    Assert.Equal("Failed to restore alignment data.", wizard.Output);
                }
            }
            finally
            {
                // Left in place, it would bring up the query in every later restore.
                Directory.Delete(savedData);
            }
            // The failed restore leaves data B as it was.
            Assert.Equal("BoxSerialNumber=" + StandIns.Serial + "\nalign data B", File.ReadAllText(_standIns.DataFile));
        }

        [Fact]
        public void IsNewerOpensOnTheRestoreConfirmPageAndRestores()
        {
            string file = MakeBackup(StandIns.Serial, "align data A");
            _standIns.SetData(StandIns.Serial, "align data B");
            // Given a backup path, the wizard opens straight on the confirm page instead of the
            // welcome page.
            using (Wizard wizard = new Wizard(new DialogBackupRestoreAlignData(file)))
            {
                Assert.True(wizard.Shows("m_page4Panel"));
                Assert.Equal(file, wizard.Get<System.Windows.Forms.RichTextBox>("m_page4Path").Text);
                Assert.Equal("Restore", wizard.NextButton.Text);
                wizard.Next();
                Assert.Equal("Alignment data restored successfully!", wizard.Output);
            }
            Assert.Equal("BoxSerialNumber=" + StandIns.Serial + "\nalign data A", File.ReadAllText(_standIns.DataFile));
            // It was not running, so closing the wizard does not start it.
            Assert.Empty(StandIns.RunningXsa());
        }

        [Fact]
        public void ModelFallsBackToN9010AWhenMissingOrZero()
        {
            // An empty model and the model "0" are each tried in turn.
            foreach (string model in new[] { "", "0" })
            {
                Environment.SetEnvironmentVariable("INSTRUMENT_MODEL_NUMBER", model);
                // The numbers are kept for the process's lifetime, so they are read in a new domain.
                AppDomain domain = AppDomain.CreateDomain("instrument", null, AppDomain.CurrentDomain.SetupInformation);
                try
                {
                    // The result is handed back through the new domain's data, since DoCallBack
                    // gives no return value.
                    domain.DoCallBack(ReadModelSerialNumbers);
                    // The expected value is the fallback model N9010A followed by two underscores,
                    // with nothing between or after them.
                    Assert.Equal("N9010A__", domain.GetData("numbers"));
                }
                finally
                {
                    AppDomain.Unload(domain);
                    // Reset in finally so that later tests still see N9020B in the default backup
                    // name.
                    Environment.SetEnvironmentVariable("INSTRUMENT_MODEL_NUMBER", "N9020B");
                }
            }
        }

        /// <summary>
        /// Static and parameterless to fit the delegate DoCallBack takes; it runs inside the new
        /// domain and stores the result under "numbers".
        /// </summary>
        private static void ReadModelSerialNumbers()
        {
            AppDomain.CurrentDomain.SetData("numbers", BackupRestoreAlignDataUtil.GetModelSerialNumbers());
        }

        [Fact]
        public void SerialNumberInFileIsTheBackupsOrMarksAMissingFile()
        {
            string file = MakeBackup("OTHER2", "align data A");
            BackupRestoreAlignDataUtil util = new BackupRestoreAlignDataUtil();
            Assert.Equal("OTHER2", util.GetSerialNumberInFile(file));
            // A missing file gives its path followed by " --Not Found--" instead of throwing.
            Assert.Equal(file + "x --Not Found--", util.GetSerialNumberInFile(file + "x"));
        }
    }
}
