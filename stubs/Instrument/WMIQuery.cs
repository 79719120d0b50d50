// Stand-in for the WMI queries, a Windows service that is not on this machine. Removable drives
// come from DriveInfo.GetDrives(); the CPU type can't be told here, so it is Unknown.
using System.Collections.Generic;
using System.IO;

namespace Agilent.SA.Utils
{
    public enum CpuType
    {
        Unknown,
        SandyBridge
    }

    public class WMIQuery
    {
        private static readonly WMIQuery _instance = new WMIQuery();

        public static WMIQuery Instance
        {
            get { return _instance; }
        }

        public CpuType GetCpuType()
        {
            return CpuType.Unknown;
        }

        public IEnumerable<DriveInfo> RemovableDrives()
        {
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.DriveType == DriveType.Removable)
                {
                    yield return drive;
                }
            }
        }
    }
}
