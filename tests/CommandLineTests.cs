/*
 * Runs the wizard's command-line program against the StandIns fixture shared by the "instrument"
 * collection and checks exit codes, output and the files left behind. The constructor ends any
 * running instrument application, so no test sees one left over from another. Backup and restore
 * are checked both for their data and for restarting the application, and failing restores for
 * their logged errors.
 */
using System.IO;
using Agilent.SA.IACUI;
using Xunit;

namespace Tests
{
    [Collection("instrument")]
    public class CommandLineTests
    {
        private readonly StandIns _standIns;

        public CommandLineTests(StandIns standIns)
        {
            _standIns = standIns;
            // Each test starts with the instrument application not running.
            StandIns.EndXsa();
        }

        [Fact]
        public void AnyOtherNumberOfArgumentsPrintsTheUsageLines()
        {
            string output;
            Assert.Equal(0, StandIns.RunProgram(out output, "help"));
            // Mono's X11 driver may warn on standard error before the usage lines.
            Assert.Contains("Usage:", output);
            // From "Usage:" to the end of the output there must be exactly three lines.
            Assert.Equal(3, output.Substring(output.IndexOf("Usage:")).Trim().Split('\n').Length);
        }

        [Fact]
        public void BackupAndRestoreEndTheRunningApplicationAndStartItAgain()
        {
            string file = Path.Combine(_standIns.Work, "scripted", "cal.bak");
            _standIns.SetData(StandIns.Serial, "align data A");
            string output;
            using (System.Diagnostics.Process xsa = StandIns.StartXsa())
            {
                // The output is the assertion message, so a nonzero exit code shows what the
                // program printed.
                Assert.True(StandIns.RunProgram(out output, "backup", file) == 0, output);
                // This is checked inside the using block, before the Process handle is disposed.
                Assert.True(xsa.HasExited);
            }
            // The first process has exited, so the single running instance must have been started
            // again by the program.
            Assert.Single(StandIns.RunningXsa());
            Assert.Contains("align data A", File.ReadAllText(file));
            Assert.Contains(StandIns.Serial, File.ReadAllText(file + ".xml"));

            _standIns.SetData(StandIns.Serial, "align data B");
            Assert.True(StandIns.RunProgram(out output, "restore", file) == 0, output);
            // The restore brings back the "align data A" content taken in the backup, with the
            // serial row kept first, over the later "align data B".
            Assert.Equal("BoxSerialNumber=" + StandIns.Serial + "\nalign data A", File.ReadAllText(_standIns.DataFile));
            Assert.Single(StandIns.RunningXsa());
        }

        [Fact]
        public void RestoreOfAFileThatIsNoBackupIsLoggedAndFails()
        {
            string file = Path.Combine(_standIns.Work, "corrupt.bak");
            File.WriteAllText(file, "not a backup");
            string output;
            Assert.NotEqual(0, StandIns.RunProgram(out output, "restore", file));
            Assert.Contains("Error: restore on " + file + " failed", output);

            // A backup without the VersionInformation row fails after the drop, on a first restore.
            File.WriteAllText(_standIns.DataFile, "align data without a serial");
            // The backup is made in process, from a data file that has no BoxSerialNumber line, so
            // the later restore reaches the serial lookup and fails there.
            new BackupRestoreAlignDataUtil().Backup(file);
            _standIns.SetData(StandIns.Serial, "align data B");
            File.Delete(_standIns.AlignFolder + "XSADatabase.bak");
            File.Delete(_standIns.AlignFolder + "XSADatabase.bak.tmp");
            Assert.NotEqual(0, StandIns.RunProgram(out output, "restore", file));
            Assert.Contains("Invalid object name", output);
            // XSADatabase.bak must be present after the failed restore, although it and its .tmp
            // file were deleted before the run.
            Assert.True(File.Exists(_standIns.AlignFolder + "XSADatabase.bak"));
        }
    }
}
