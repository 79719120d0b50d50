using System;
using System.Diagnostics;
using Agilent.SA.Utils;

namespace Agilent.SA.Utility
{
    /// <summary>
    /// Ends every running instance of the instrument application.
    /// </summary>
    public class TermXsa
    {
        public TermXsa(bool waitForExit)
        {
            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    // Matched the same way as the wizard finds it running.
                    if (p.ProcessName.Contains(LauncherUtils.ApplicationName))
                    {
                        p.Kill();
                        if (waitForExit)
                        {
                            p.WaitForExit();
                        }
                    }
                }
                catch (InvalidOperationException)
                {
                    // It exited while the list was read.
                }
            }
        }
    }
}
