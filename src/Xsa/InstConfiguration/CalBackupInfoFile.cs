/*
 * Writes a backup's file name and the instrument serial number to the given path as a small XML
 * document, replacing any file already there. The root is CalBackupInfo, with one child element
 * per value, and a null value gives an empty element.
 */
using System.Xml.Linq;

namespace Xsa.InstConfiguration
{
    /// <summary>
    /// The XML file written beside an alignment data backup.
    /// </summary>
    public static class CalBackupInfoFile
    {
        public class CalBackupInfo
        {
            public CalBackupInfo(string fileName, string serialNumber)
            {
                FileName = fileName;
                SerialNumber = serialNumber;
            }

            public string FileName { get; private set; }
            public string SerialNumber { get; private set; }
        }

        public static void CreateCalInfoXml(CalBackupInfo info, string path)
        {
            new XElement("CalBackupInfo",
                         new XElement("FileName", info.FileName),
                         new XElement("SerialNumber", info.SerialNumber)).Save(path);
        }
    }
}
