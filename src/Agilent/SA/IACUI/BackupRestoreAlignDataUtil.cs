/*
 * Backs up and restores the CurrentPhysics database on the local sqlphysics SQL Server instance,
 * keeping a working backup file in an align data directory read from the registry. Backup writes
 * that working file through BackupDatabase, then moves it to the caller's path and writes an XML
 * file beside it holding the serial number. Restore copies the chosen file into the working path,
 * keeping the previous one as .tmp, verifies it, then drops and rebuilds the database, falling
 * back to the temp backup if the rebuild fails. Each public method that touches the database opens
 * its own connection through OpenDatabase and closes it in a finally block, so _conn and
 * _connSqlCmd are only usable between those calls and calls on one instance must not overlap.
 * Model and serial numbers are read once from secure storage and cached for the process.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using Agilent.SA.SystemInternal;
using System.IO;
using System.Security.AccessControl;
using Agilent.SA.Utils;
using Xsa.InstConfiguration;
using Keysight.SA.Ccl.Pal;


namespace Agilent.SA.IACUI
{
    /// <summary>
    /// Utility class to backup and restore all align data in this box
    /// </summary>
    public class BackupRestoreAlignDataUtil
    {
        /// <summary>
        /// Connection to database. The login comes from the application's settings.
        /// </summary>
        private static readonly string _connectionStringX64 = "Persist Security Info = False;" +
                                               "Integrated Security   = False;" +
                                               "server                = .\\sqlphysics;" +
                                               "user id               = " + ConfigurationManager.AppSettings["PhysicsUserId"] + ";" +
                                               "password              = " + ConfigurationManager.AppSettings["PhysicsPassword"] + ";" +
                                               "TimeOut               = 10";

        /// <summary>
        /// Same server, login and 10-second connect timeout as the x64 string; OpenDatabase picks
        /// one of the two by Environment.Is64BitOperatingSystem.
        /// </summary>
        private static readonly string _connectionStringXP = "Persist Security Info = False;" +
                                                    "Integrated Security   = False;" +
                                                    "server                = .\\sqlphysics;" +
                                                    "user id               = " + ConfigurationManager.AppSettings["PhysicsUserId"] + ";" +
                                                    "password              = " + ConfigurationManager.AppSettings["PhysicsPassword"] + ";" +
                                                    "TimeOut               = 10;";

        /// <summary>
        /// Set by OpenDatabase and cleared by CloseDatabase; null whenever no operation is running.
        /// </summary>
        private SqlConnection _conn;
        /// <summary>
        /// Created from _conn in OpenDatabase and reused for every statement of one operation by
        /// changing CommandText.
        /// </summary>
        private SqlCommand _connSqlCmd;
        /// <summary>
        /// Each of these path fields calls GetWorkingAlignDataPath when the instance is
        /// constructed, so the directory is fixed per instance and a later registry change only
        /// affects new instances.
        /// </summary>
        private readonly string _backupFilename = GetWorkingAlignDataPath() + @"XSADatabase.bak";
        private readonly string _tmpFilename = GetWorkingAlignDataPath() + @"tmp.bak";
        /// <summary>
        /// Destinations for the data and log files of the restored database; every RESTORE of
        /// CurrentPhysics moves the logical files here.
        /// </summary>
        private readonly string _currentPhysics = GetWorkingAlignDataPath() + @"currentphysics.mdf";
        private readonly string _currentPhysicsLog = GetWorkingAlignDataPath() + @"currentphysics_log.ldf";
        /// <summary>
        /// Destinations for the scratch database used by GetSerialNumberInFile, kept apart from the
        /// currentphysics files so both databases can exist at the same time.
        /// </summary>
        private readonly string _tmpPhysics = GetWorkingAlignDataPath() + @"tmpphysics.mdf";
        private readonly string _tmpPhysicsLog = GetWorkingAlignDataPath() + @"tmpphysics_log.ldf";

        /// <summary>
        /// Try the registry and if it's not there default to E:\aligndatastorage
        /// </summary>
        /// <returns>The path to use as the working align data path</returns>
        private static string GetWorkingAlignDataPath()
        {
            string path = "";
            // The value is read from RegistryKeys.IACUIPath under the name WorkingAlignDataPath.
            var ok = RegHelper.TryGetKeyValue<string>(RegistryKeys.IACUIPath, "WorkingAlignDataPath", out path);
            // A missing value, an empty value or a directory that does not exist all fall back to
            // the default.
            if(!ok || path == string.Empty || !Directory.Exists(path))
            {
                // The default already ends in a separator, so it skips the branch that appends
                // one.
                path = @"E:\aligndatastorage\";
            }
            else if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                // File names are joined straight onto this path.
                path += Path.DirectorySeparatorChar;
            }
            // Example: a registry value of D:\data that exists becomes D:\data\, giving a working
            // backup of D:\data\XSADatabase.bak.
            return path;
        }

        /// <summary>
        /// Escape a value for use inside a quoted SQL string literal.
        /// </summary>
        private static string SqlLiteral(string value)
        {
            // Doubles each single quote, so a path like C:\it's\x.bak becomes C:\it''s\x.bak
            // inside the quoted literal; null stays null and concatenates as empty text.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Internal utility function to close the connection.
        /// </summary>
        private void CloseDatabase()
        {
            // Safe to call when nothing is open, which lets every finally block call it
            // unconditionally.
            if (_conn != null)
            {
                _conn.Close();
                _conn = null;
            }
        }

        /// <summary>
        /// Internal utility function to open the connection
        /// </summary>
        private void OpenDatabase()
        {
            // Any connection left from an earlier call is closed before a new one replaces it.
            CloseDatabase();

            try
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    _conn = new SqlConnection(_connectionStringX64);
                }
                else
                {
                    _conn = new SqlConnection(_connectionStringXP);
                }
                _conn.Open();
            }
            catch (Exception ex)
            {
                MessageLogger.Instance.Publish("BackupRestoreAlignDataUtil:OpenDatabase(): Sql connection failed. " + ex.ToString(),
                                                EventLogEntryType.Information);
                // The original error is logged in full and kept as the inner exception.
                throw new Exception("Sql connection failed", ex);
            }

            if (_conn != null)
            {
                _connSqlCmd = _conn.CreateCommand();
                // Allows 120 seconds per statement, since backup and restore commands can run far
                // longer than the 10-second connect timeout.
                _connSqlCmd.CommandTimeout = 120;
            }
        }

        /// <summary>
        /// Back up the database to a file.
        /// </summary>
        /// <param name="filename"></param>
       public void BackupDatabase(string filename)
        {
            // A null filename writes to tmp.bak, the file Restore uses as its fallback when a
            // restore fails.
            if (filename == null) filename = _tmpFilename;

            try
            {
                // BACKUP TO DISK adds a new backup set to an existing file, so deleting first
                // leaves exactly one set, the one the restores pick with FILE = 1.
                DeleteFile(filename);
                OpenDatabase();
                _connSqlCmd.CommandText = "BACKUP DATABASE CurrentPhysics " +
                                          "TO DISK = '" + SqlLiteral(filename) + "'";
                _connSqlCmd.ExecuteNonQuery();
            }
            catch(Exception ex)
            {
                MessageLogger.Instance.Publish("BackupRestoreAlignDataUtil: backup of CurrentPhysics to " + filename + " failed: " + ex.ToString(),
                                                EventLogEntryType.Information);
                throw new Exception("Backup alignment data command failed", ex);
            }
            finally
            {
                // Runs on success and failure, so the connection never outlives the call.
                CloseDatabase();
            }
        }

        /// <summary>
        /// Restores CurrentPhysics from restoreFileName. Failures in CreateTmpBackup or
        /// VerifyDatabaseFile propagate unwrapped before the database is touched; failures after
        /// that are logged and wrapped, and the database is always set back to multi-user mode.
        /// </summary>
        public void Restore(string restoreFileName)
        {
            try
            {
                OpenDatabase();
                // Must run before verification, because VerifyDatabaseFile checks the working
                // copy, not the caller's file.
                CreateTmpBackup(restoreFileName);
                VerifyDatabaseFile(_backupFilename);
                try
                {
                    // Single-user mode with immediate rollback disconnects other sessions so the
                    // drop that follows can succeed.
                    _connSqlCmd.CommandText = "IF EXISTS (SELECT * FROM  master.dbo.sysdatabases WHERE name = 'currentphysics') " +
                                              "ALTER DATABASE currentphysics SET SINGLE_USER WITH ROLLBACK IMMEDIATE";
                    _connSqlCmd.ExecuteNonQuery();

                    // The database is dropped before restoring so the restore builds it fresh from
                    // the working backup.
                    _connSqlCmd.CommandText = "IF EXISTS (SELECT * FROM master.dbo.sysdatabases WHERE name = 'currentphysics') drop database CurrentPhysics";
                    _connSqlCmd.ExecuteNonQuery();

                    try
                    {
                        // REPLACE overwrites any database of the same name, FILE = 1 selects the
                        // first backup set, MOVE places the logical files at the fixed working
                        // paths, and STATS = 10 reports progress every ten percent.
                        _connSqlCmd.CommandText = "RESTORE DATABASE [CurrentPhysics] " +
                                                  "FROM DISK = N'" + SqlLiteral(_backupFilename) +
                                                  "' WITH " +
                                                  "REPLACE, " +
                                                  "FILE = 1, " +
                                                  "MOVE N'currentphysics' TO N'" + SqlLiteral(_currentPhysics) + "', " +
                                                  "MOVE N'currentphysics_log' TO N'" + SqlLiteral(_currentPhysicsLog) + "', " +
                                                  "NOUNLOAD, " +
                                                  "STATS = 10 ";
                        _connSqlCmd.ExecuteNonQuery();

                        //BoxSerialNumber may not have matched backup file so update it.
                        _connSqlCmd.CommandText = "UPDATE CurrentPhysics.dbo.VersionInformation " +
                                                  "SET        BoxSerialNumber              = '" + SqlLiteral(GetSerialNumber()) + "' " +
                                                  "WHERE CAST(BoxSerialNumber AS VARCHAR) != '" + SqlLiteral(GetSerialNumber()) + "' "; //convert nvarchar to varchar (latin)
                        // Only rows whose serial differs are changed, so restoring a backup made
                        // on the same box updates nothing.
                        _connSqlCmd.ExecuteNonQuery();
                    }
                    catch(Exception ex)// unable to restore, restore the database from the temp backup so users can continue to measure current data
                    {
                        // Puts the previous working backup back in place, if there is a .tmp
                        // copy; there is none on the first restore, or when the restore file was
                        // the working backup itself.
                        if (File.Exists(_backupFilename + ".tmp"))
                        {
                            // The working backup is replaced by the saved previous copy, so the
                            // failed file does not remain as the current backup.
                            DeleteFile(_backupFilename);
                            File.Copy(_backupFilename + ".tmp", _backupFilename);
                        }

                        try
                        {
                            // Rebuilds the database from tmp.bak so measurements can continue on
                            // the earlier data; this depends on BackupDatabase having written that
                            // file beforehand.
                            _connSqlCmd.CommandText = "RESTORE DATABASE [CurrentPhysics] " +
                                                       "FROM DISK = N'" + SqlLiteral(_tmpFilename) +
                                                       "' WITH " +
                                                       "REPLACE, " +
                                                       "FILE = 1, " +
                                                       "MOVE N'currentphysics' TO N'" + SqlLiteral(_currentPhysics) + "', " +
                                                       "MOVE N'currentphysics_log' TO N'" + SqlLiteral(_currentPhysicsLog) + "', " +
                                                       "NOUNLOAD, " +
                                                       "STATS = 10 ";
                            _connSqlCmd.ExecuteNonQuery();
                        }
                        catch(Exception e2)
                        {
                            // A failed fallback is only logged; the original restore error is
                            // still the one thrown below.
                            MessageLogger.Instance.PublishData("Restoring temp backup failed: "+ 
                                                                e2.Message,
                                                                EventLogEntryType.Error);
                        }

                        // This exception is caught by the enclosing handler and wrapped again with
                        // the outer message.
                        throw new Exception("Restore could not be completed, try again.", ex);
                    }
                }
                catch (Exception e)
                {
                    MessageLogger.Instance.PublishData("BackupRestoreAlignDataUtil exception: " + e.Message, 
                                                        EventLogEntryType.Error);
                    throw new Exception("Restore could not be completed.", e);
                }
                finally
                {
                    // Runs even after a failed restore; if the database no longer exists the IF
                    // EXISTS guard makes it a no-op.
                    _connSqlCmd.CommandText = "IF EXISTS (SELECT * FROM  master.dbo.sysdatabases WHERE name = 'currentphysics') " +
                                              "ALTER DATABASE currentphysics SET MULTI_USER WITH ROLLBACK IMMEDIATE";
                    _connSqlCmd.ExecuteNonQuery();
                }

                MessageLogger.Instance.Publish(string.Format("BackupRestoreAlignDataUtil:Restore({0}) from {1} on {2} completed.",
                                                                restoreFileName, 
                                                                restoreFileName, 
                                                                GetSerialNumber()),
                                                EventLogEntryType.Information);
            }
            finally
            {
                CloseDatabase();
            }

            // Reached only when the restore succeeds, so tmp.bak is kept after a failure for a
            // later attempt.
            DeleteFile(_tmpFilename);
        }

        /// <summary>
        /// Create a temporary backup in case the restore occurs on when db in use
        /// </summary>
        /// <param name="restoreFileName"></param>
        private void CreateTmpBackup(string restoreFileName)
        {
            // Full paths are compared case-insensitively, so relative and absolute forms of the
            // working backup path count as the same file.
            if (string.Compare(Path.GetFullPath(restoreFileName), Path.GetFullPath(_backupFilename), true) == 0)
            {
                // they are both the same file, ignore the tmp file
                return;
            }

            // The current working backup is kept as XSADatabase.bak.tmp before being replaced,
            // overwriting any older .tmp.
            if (File.Exists(_backupFilename))
            {
                DeleteFile(_backupFilename + ".tmp");  // delete the old tmp file
                File.Copy(_backupFilename, _backupFilename + ".tmp");
                DeleteFile(_backupFilename);
            }

            // Overwrite is allowed, though the branch above has already removed the old working
            // file when there was one.
            File.Copy(restoreFileName, _backupFilename, true);
        }

        /// <summary>
        /// verify correct file type and not corrupt
        /// </summary>
        /// <param name="restoreFileName"></param>
        private void VerifyDatabaseFile(string restoreFileName)
        {
            // A missing file is reported separately from a corrupt one.
            if(!File.Exists(restoreFileName))
            {
                MessageLogger.Instance.Publish("BackupRestoreAlignDataUtil:VerifyDatabaseFile(): " +
                                                restoreFileName + " is not a valid file",
                                                EventLogEntryType.Information);
                throw new Exception(restoreFileName + " is not a valid file.");
            }

            try
            {
                // VERIFYONLY checks that the backup set is complete and readable without restoring
                // it.
                _connSqlCmd.CommandText = "RESTORE VERIFYONLY FROM DISK = '" + SqlLiteral(restoreFileName) + "' ";
                _connSqlCmd.ExecuteNonQuery();
            }
            catch
            {
                // Any exception from the check leads to the same corrupt-database message, and the
                // original exception is not attached.
                MessageLogger.Instance.Publish("BackupRestoreAlignDataUtil:VerifyDatabaseFile(): " +
                                                restoreFileName + " the database is corrupt.",
                                                EventLogEntryType.Information);
                throw new Exception(restoreFileName + " the database is corrupt.");
            }
        }


        /// <summary>
        /// Backup the database to a file.
        /// </summary>
        /// <param name="finalBackup"></param>
        public void Backup(string finalBackup)
        {
            // The backup is always written to the working path first and moved afterwards, so the
            // working path serves as the staging area.
            BackupDatabase(_backupFilename);

            // SQLSERVER does not overwrite existing files, so we need to delete the target file.
            FileInfo finalBackupFile = new FileInfo(finalBackup);
            FileInfo currentBackupFile = new FileInfo(_backupFilename);
            // Compared ordinally and case-insensitively on full paths; when the caller asks for
            // the working file itself, no move happens and no XML file is written.
            if (String.Compare(finalBackupFile.FullName, currentBackupFile.FullName, StringComparison.OrdinalIgnoreCase) == 0)  // target file is same as working file
            {
                return;  // no need to copy
            }
            else
            {
                // Clears the read-only attribute and removes any previous file at the destination,
                // since File.Move fails when the target already exists.
                DeleteFile(finalBackup);
                string fbBackupDir = Path.GetDirectoryName(finalBackup);
                // Every user may read the backups in a newly created directory; existing
                // directories keep their permissions.
                if(!Directory.Exists(fbBackupDir))
                {
                    Directory.CreateDirectory(fbBackupDir);
                    try
                    {
                        DirectoryInfo fbBackupDirInfo = new DirectoryInfo(fbBackupDir);
                        fbBackupDirInfo.Attributes = fbBackupDirInfo.Attributes & ~FileAttributes.ReadOnly;
                        DirectorySecurity fbBackupDirAcl = fbBackupDirInfo.GetAccessControl();
                        // The rule is inherited by subfolders and files, but NoPropagateInherit
                        // limits it to the direct children of the new directory.
                        fbBackupDirAcl.AddAccessRule(new FileSystemAccessRule("everyone",
                                                                              FileSystemRights.ReadAndExecute,
                                                                              InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                                                              PropagationFlags.NoPropagateInherit,
                                                                              AccessControlType.Allow));
                        fbBackupDirInfo.SetAccessControl(fbBackupDirAcl);
                    }
                    catch
                    {
                        // Ignore failures here, the file creation might still succeed.
                    }
                }
                // After the move the working backup no longer exists, so the next CreateTmpBackup
                // has no previous file to save as .tmp.
                File.Move(_backupFilename, finalBackup);

                // create the xml file and populate with serial number.
                string cfgFile = finalBackup + ".xml";
                // The XML file sits next to the backup as <backup>.xml and records the backup's
                // file name and this box's serial number.
                CalBackupInfoFile.CreateCalInfoXml(new CalBackupInfoFile.CalBackupInfo(Path.GetFileName(finalBackup), 
                                                                                       GetSerialNumber()),
                                                   cfgFile);
            }
        }

        /// <summary>
        /// Encapsulate a delete function that makes file not read-only.
        /// </summary>
        /// <param name="deleteThisFile"></param>
        private static void DeleteFile(string deleteThisFile)
        {
            if(File.Exists(deleteThisFile))
            {
                // Resetting the attributes lets read-only files be deleted; a missing file is
                // silently skipped.
                File.SetAttributes(deleteThisFile, FileAttributes.Normal);
                File.Delete(deleteThisFile);
            }
        }

        /// <summary>
        /// Get the serial number of a backup file we restored.
        /// This is used to determine if restore was successful.
        /// </summary>
        public string GetSerialNumberInFile(string fileAbsPath)
        {
            if (!File.Exists(fileAbsPath))
            {
                // A missing file returns a marker string in place of the serial number rather than
                // throwing.
                return fileAbsPath + " --Not Found--";
            }

            // The scratch database is named after the tmpphysics file name, without its extension.
            string tmpPhysicsName = Path.GetFileNameWithoutExtension(_tmpPhysics);
            string serialNum = string.Empty;
            // GetTempFileName creates an empty file, which the copy below overwrites.
            string tempFile = Path.GetTempFileName();
            try
            {
                OpenDatabase();

                File.Copy(fileAbsPath, tempFile, true);

                // Create a copy of the database
                _connSqlCmd.CommandText = "RESTORE DATABASE [" + tmpPhysicsName + "] " +
                                          "FROM DISK = N'" + SqlLiteral(tempFile) + "' " +
                                          "WITH " +
                                          "REPLACE, " +
                                          "FILE = 1, " +
                                          "MOVE N'currentphysics'     TO N'" + SqlLiteral(_tmpPhysics) + "', " +
                                          "MOVE N'currentphysics_log' TO N'" + SqlLiteral(_tmpPhysicsLog) + "' ";
                // The backup is restored as a separate database with its files moved to the
                // tmpphysics paths, so CurrentPhysics is not disturbed.
                _connSqlCmd.ExecuteNonQuery();

                _connSqlCmd.CommandText = "SELECT [BoxSerialNumber] FROM [" + tmpPhysicsName + "].dbo.[VersionInformation] ";
                // ExecuteScalar returns the first column of the first row, so only one serial
                // number is read.
                serialNum = _connSqlCmd.ExecuteScalar().ToString();

                // The scratch database is dropped once the serial has been read.
                _connSqlCmd.CommandText = "IF EXISTS (SELECT * FROM master.dbo.sysdatabases " +
                                          "           WHERE NAME = '" + tmpPhysicsName + "') " +
                                          "DROP DATABASE " + tmpPhysicsName;
                _connSqlCmd.ExecuteNonQuery();
            }
            finally
            {
                CloseDatabase();
                // The temporary copy is deleted whether or not the restore succeeded.
                File.Delete(tempFile);
            }

            return serialNum;
        }

        /// <summary>
        /// Get this box's serial number
        /// </summary>
        private static string _modelSerialNumbers;
        /// <summary>
        /// Like _modelSerialNumbers, these caches stay null until first read and then keep their
        /// value for the whole process.
        /// </summary>
        private static string _modelNumber;
        private static string _serialNumber;

        public static string GetModelSerialNumbers()
        {
            if(_modelSerialNumbers == null)
            {
                // Example: model M and serial S give "M_S_"; with an empty serial the result is
                // "M__".
                _modelSerialNumbers = GetModelNumber() + "_" + GetSerialNumber() + "_";
            }

            return _modelSerialNumbers;
        }

        public static string GetModelNumber()
        {
            if (_modelNumber == null)
            {
                _modelNumber = Keysight.SA.Ccl.Pal.SecureStorage.ModelNumber;
                if(!Keysight.SA.Ccl.Pal.SecureStorage.IsModelNumberValid ||
                    _modelNumber == "0")
                {
                    // An invalid model number, or the value "0", is replaced by the fixed default
                    // model string.
                    _modelNumber = "N9010A";
                }
            }

            return _modelNumber;
        }

        public static string GetSerialNumber()
        {
            if (_serialNumber == null)
            {
                // Starting from an empty string means a missing serial is cached too, so secure
                // storage is not queried again.
                _serialNumber = string.Empty;
                string model = Keysight.SA.Ccl.Pal.SecureStorage.ModelNumber;
                // The serial is taken only when both the model and serial flags are valid and the
                // model is not "0"; otherwise it stays empty.
                if (Keysight.SA.Ccl.Pal.SecureStorage.IsModelNumberValid &&
                    Keysight.SA.Ccl.Pal.SecureStorage.IsSerialNumberValid &&
                    model != "0")
                {
                    _serialNumber = Keysight.SA.Ccl.Pal.SecureStorage.SerialNumber;
                }
            }
            return _serialNumber;
        }
    }
}
