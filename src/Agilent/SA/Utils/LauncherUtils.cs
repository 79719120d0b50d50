using System;
using System.Diagnostics;

namespace Agilent.SA.Utils
{
    /// <summary>
    /// Starts the instrument application, Agilent.SA.xSA, found on the PATH.
    /// </summary>
    public class LauncherUtils : IDisposable
    {
        public const string ApplicationName = "Agilent.SA.xSA";

        private Process _process;

        public class CmdLineArgs
        {
            private readonly string[] _args;

            public CmdLineArgs(string[] args)
            {
                _args = args;
            }

            public override string ToString()
            {
                return string.Join(" ", _args);
            }
        }

        /// <summary>
        /// Starts the application with the given arguments, then waits up to waitMilliseconds
        /// for it to exit (0 does not wait). The working directory is the current one when null.
        /// </summary>
        public void RunSA(CmdLineArgs args, int waitMilliseconds, string workingDirectory)
        {
            ProcessStartInfo info = new ProcessStartInfo(ApplicationName, args.ToString());
            info.UseShellExecute = false;
            info.WorkingDirectory = workingDirectory ?? Environment.CurrentDirectory;
            _process = Process.Start(info);
            if (waitMilliseconds > 0)
            {
                _process.WaitForExit(waitMilliseconds);
            }
        }

        public void Dispose()
        {
            if (_process != null)
            {
                _process.Dispose();
                _process = null;
            }
        }
    }
}
