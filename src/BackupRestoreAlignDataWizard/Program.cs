/*
 * Starts the program either as the interactive wizard or as a one-shot command. With no arguments
 * it runs the wizard; with exactly two it opens the restore confirmation page when the first
 * contains "isnewer", and otherwise runs the scripted backup or restore; any other count prints
 * usage text.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using BackupRestoreAlignDataWizard.Properties;

namespace BackupRestoreAlignDataWizard
{
    static class MainBackupRestoreAlignData
    {
        /// <summary>
        /// Passing this to AttachConsole selects the console of the process that started this one.
        /// </summary>
        private const int ATTACH_PARENT_PROCESS = -1;

        [DllImport("kernel32.dll")]
        private static extern bool AttachConsole(int dwProcessId);

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if (args.Length == 0)
            {
                Application.Run(new DialogBackupRestoreAlignData());
            }
            else
            {
                if (args.Length != 2)
                {
                    // Attaches to the launching process's console so the usage lines are written
                    // there.
                    AttachConsole(ATTACH_PARENT_PROCESS);
                    System.Console.WriteLine(Resources.DialogBackupRestoreAlignDataUsage);
                    System.Console.WriteLine(Resources.Line1);
                    System.Console.WriteLine(Resources.Line2);
                }
                if (args.Length == 2)
                {
                    string cmd = args[0].ToLower();
                    // Compared after lowercasing, so any casing of the word matches.
                    if (cmd.Contains("isnewer"))
                    {
                        Application.Run(new DialogBackupRestoreAlignData(args[1]));
                    }
                    else
                    {
                        // The constructor does all the work; no message loop runs, and its
                        // exceptions reach Main uncaught.
                        new DialogBackupRestoreAlignData(args[0], args[1]);
                    }
                }
            }
        }
    }
}
