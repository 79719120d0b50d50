/*
 * Typed access to three strings in the assembly's embedded resources. Each property asks the one
 * shared ResourceManager on every read, so the current UI culture picks the text, and a name that
 * is missing gives null.
 */
using System.Resources;

namespace BackupRestoreAlignDataWizard.Properties
{
    /// <summary>
    /// The strings in Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static readonly ResourceManager resourceManager =
            new ResourceManager("BackupRestoreAlignDataWizard.Properties.Resources", typeof(Resources).Assembly);

        internal static string DialogBackupRestoreAlignDataUsage
        {
            get { return resourceManager.GetString("DialogBackupRestoreAlignDataUsage"); }
        }

        internal static string Line1
        {
            get { return resourceManager.GetString("Line1"); }
        }

        internal static string Line2
        {
            get { return resourceManager.GetString("Line2"); }
        }
    }
}
