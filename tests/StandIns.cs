using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Agilent.SA.Utils;
using BackupRestoreAlignDataWizard;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// What the program finds on an instrument: the secure storage's model and serial number, the
    /// working align data folder in the registry, the instrument application on the PATH and the
    /// SQL Server stand-in holding CurrentPhysics.
    /// </summary>
    public class StandIns : IDisposable
    {
        public const string Serial = "MY1234";
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        public static readonly string XsaFolder = Path.Combine(Root, "stubs/XsaApp/bin/Debug/net10.0");
        public readonly string Work = Path.Combine(Path.GetTempPath(), "wizard-tests-" + Guid.NewGuid().ToString("N"));
        private readonly object _oldWorkingPath;
        private Process _server;

        public StandIns()
        {
            Environment.SetEnvironmentVariable("INSTRUMENT_MODEL_NUMBER", "N9020B");
            Environment.SetEnvironmentVariable("INSTRUMENT_SERIAL_NUMBER", Serial);
            Environment.SetEnvironmentVariable("PATH", XsaFolder + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Directory.CreateDirectory(AlignFolder);
            _oldWorkingPath = Registry.GetValue(RegistryKeys.IACUIPath, "WorkingAlignDataPath", null);
            SetWorkingPath(AlignFolder);
            StartServer();
        }

        /// <summary>
        /// Flushed at once, since Mono writes the registry to its files only later, and the
        /// programs that the tests start read those files.
        /// </summary>
        private static void SetWorkingPath(object path)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RegistryKeys.IACUIPath.Substring(@"HKEY_LOCAL_MACHINE\".Length)))
            {
                key.SetValue("WorkingAlignDataPath", path);
                key.Flush();
            }
        }

        public string AlignFolder
        {
            get { return Path.Combine(Work, "align") + Path.DirectorySeparatorChar; }
        }

        public string DataFile
        {
            get { return AlignFolder + "currentphysics.mdf"; }
        }

        /// <summary>
        /// Puts content in CurrentPhysics: its data file is the VersionInformation row and the rest.
        /// </summary>
        public void SetData(string serial, string content)
        {
            File.WriteAllText(DataFile, "BoxSerialNumber=" + serial + "\n" + content);
        }

        public void StartServer()
        {
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(Root, "stubs/SqlPhysics/bin/Debug/net10.0/SqlPhysics"),
                                                         string.Format("\"{0}\" \"{1}\" {2}", Path.Combine(Work, "catalog"), AlignFolder, Serial));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            _server = Process.Start(info);
            // The first line says it listens.
            string listening = _server.StandardOutput.ReadLine();
            if (listening == null || !listening.StartsWith("SqlPhysics:"))
            {
                throw new InvalidOperationException("The SQL Server stand-in did not start: " + _server.StandardError.ReadToEnd());
            }
            // SqlClient keeps a failed open's error for a while; a new server starts anew.
            SqlConnection.ClearAllPools();
        }

        public void StopServer()
        {
            _server.Kill();
            _server.WaitForExit();
        }

        public static Process StartXsa()
        {
            return Process.Start(Path.Combine(XsaFolder, LauncherUtils.ApplicationName));
        }

        /// <summary>
        /// The instrument applications running. One that has ended lingers here a moment as a
        /// zombie, still listed under its name, so this waits until none is left.
        /// </summary>
        public static Process[] RunningXsa()
        {
            for (int tries = 0; ; tries++)
            {
                Process[] found = Process.GetProcesses().Where(p => Holds(() => p.ProcessName, LauncherUtils.ApplicationName)).ToArray();
                if (tries == 100 || !found.Any(p => Holds(() => File.ReadAllText("/proc/" + p.Id + "/stat"), ") Z ")))
                {
                    return found;
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Whether what is read of a process holds the text; false once the process is gone.
        /// </summary>
        private static bool Holds(Func<string> read, string text)
        {
            try
            {
                return read().Contains(text);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void EndXsa()
        {
            new Agilent.SA.Utility.TermXsa(true);
            for (int tries = 0; tries < 100 && RunningXsa().Any(); tries++)
            {
                Thread.Sleep(100);
            }
            Assert.Empty(RunningXsa());
        }

        /// <summary>
        /// Runs the program as its users do, with mono, and gives its exit code and output. The
        /// output goes through a file, since an application that the program starts keeps a pipe open.
        /// </summary>
        public static int RunProgram(out string output, params string[] args)
        {
            string log = Path.GetTempFileName();
            ProcessStartInfo info = new ProcessStartInfo("sh", "-c 'exec mono \"$0\" \"$@\" > \"$LOG\" 2>&1' " +
                                                               Path.Combine(Root, "src/BackupRestoreAlignDataWizard/bin/Debug/net48/BackupRestoreAlignDataWizard.exe") + " " +
                                                               string.Join(" ", args.Select(a => "\"" + a + "\"")));
            info.UseShellExecute = false;
            info.EnvironmentVariables["LOG"] = log;
            using (Process program = Process.Start(info))
            {
                program.WaitForExit();
                output = File.ReadAllText(log);
                File.Delete(log);
                return program.ExitCode;
            }
        }

        /// <summary>
        /// Clicks the button with this text on the next modal dialog that comes up, and gives the
        /// dialog's caption and texts.
        /// </summary>
        public static Func<string> Answer(string buttonText)
        {
            string seen = null;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
                {
                    Button button = dialog.Controls.OfType<Button>().FirstOrDefault(b => b.Text == buttonText);
                    if (button != null)
                    {
                        timer.Dispose();
                        seen = dialog.Text + "\n" + string.Join("\n", dialog.Controls.Cast<Control>().Select(c => c.Text));
                        button.PerformClick();
                        return;
                    }
                }
            };
            timer.Start();
            return () => seen;
        }

        public void Dispose()
        {
            StopServer();
            EndXsa();
            if (_oldWorkingPath != null)
            {
                SetWorkingPath(_oldWorkingPath);
            }
            Directory.Delete(Work, true);
        }
    }

    [CollectionDefinition("instrument")]
    public class InstrumentCollection : ICollectionFixture<StandIns>
    {
    }

    /// <summary>
    /// The wizard on screen, its controls read and clicked as a user would.
    /// </summary>
    public class Wizard : IDisposable
    {
        public readonly DialogBackupRestoreAlignData Form;

        public Wizard(DialogBackupRestoreAlignData form)
        {
            Form = form;
            Form.Show();
            Application.DoEvents();
        }

        public T Get<T>(string name)
        {
            return (T)typeof(DialogBackupRestoreAlignData).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        public Button NextButton
        {
            get { return Get<Button>("m_nextButton"); }
        }

        public string Path
        {
            get { return Get<TextBox>("m_page3PathBox").Text; }
            set { Get<TextBox>("m_page3PathBox").Text = value; }
        }

        public string Output
        {
            get { return Get<RichTextBox>("m_outputBox").Text; }
        }

        public bool Shows(string page)
        {
            return Get<Panel>(page).Visible;
        }

        public void Click(string button)
        {
            Get<Button>(button).PerformClick();
            Application.DoEvents();
        }

        public void Next()
        {
            Click("m_nextButton");
        }

        /// <summary>
        /// From the welcome page to the path page, in backup or in restore mode.
        /// </summary>
        public void GoToPathPage(bool backup)
        {
            Next();
            Get<RadioButton>(backup ? "m_backupRadioButton" : "m_restoreRadioButton").Checked = true;
            Next();
        }

        public void Dispose()
        {
            // Closed already, when the wizard exited.
            if (Form.Visible)
            {
                Form.Close();
            }
            Application.DoEvents();
        }
    }
}
