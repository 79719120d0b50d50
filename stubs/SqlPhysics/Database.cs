// Part of the SQL Server stand-in (see Program.cs): runs the statements that the wizard sends.
// A database's content is its data file, a text file whose line "BoxSerialNumber=<value>" is the
// one row of dbo.VersionInformation; BACKUP and RESTORE carry the whole file byte for byte. The
// catalog (name, data file, log file) is kept in catalog.tsv in the catalog folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlPhysics
{
    public class Database
    {
        private const string BackupMark = "SQLPHYSICS BACKUP";
        private const string DataLogicalName = "currentphysics";
        private const string LogLogicalName = "currentphysics_log";
        private const string SerialPrefix = "BoxSerialNumber=";
        private const string Literal = @"N?'((?:[^']|'')*)'";
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        private readonly string _catalogFile;
        private readonly Dictionary<string, string[]> _catalog = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        private readonly object _lock = new object();

        public Database(string catalogFolder, string workingFolder, string boxSerialNumber)
        {
            Directory.CreateDirectory(catalogFolder);
            _catalogFile = Path.Combine(catalogFolder, "catalog.tsv");
            if (File.Exists(_catalogFile))
            {
                foreach (string line in File.ReadAllLines(_catalogFile))
                {
                    string[] fields = line.Split('\t');
                    _catalog[fields[0]] = new[] { fields[1], fields[2] };
                }
                return;
            }
            string dataFile = Path.Combine(workingFolder, "currentphysics.mdf");
            string logFile = Path.Combine(workingFolder, "currentphysics_log.ldf");
            File.WriteAllText(dataFile, SerialPrefix + boxSerialNumber + "\n");
            File.WriteAllText(logFile, "");
            _catalog["CurrentPhysics"] = new[] { dataFile, logFile };
            SaveCatalog();
        }

        /// <summary>
        /// Runs one batch and gives the reply's tokens; a failure is an ERROR token.
        /// </summary>
        public byte[] Execute(string sql)
        {
            // Every batch from every connection runs under this one lock, one at a time; SQL
            // Server runs sessions concurrently.
            lock (_lock)
            {
                try
                {
                    return Run(sql.Trim());
                }
                catch (SqlError e)
                {
                    return Tokens.Error(e.Number, e.Message);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    return Tokens.Error(3201, "Operating system error: " + e.Message);
                }
            }
        }

        private byte[] Run(string sql)
        {
            Match m;
            if ((m = Regex.Match(sql, @"^IF\s+EXISTS\s*\(\s*SELECT\s+\*\s+FROM\s+master\.dbo\.sysdatabases\s+WHERE\s+name\s*=\s*" + Literal + @"\s*\)\s*(.+)$", Options)).Success)
            {
                return _catalog.ContainsKey(Unquote(m.Groups[1].Value)) ? Run(m.Groups[2].Value.Trim()) : Tokens.Done(0, 0);
            }
            if ((m = Regex.Match(sql, @"^ALTER\s+DATABASE\s+\[?(\w+)\]?\s+SET\s+(SINGLE_USER|MULTI_USER)\s+WITH\s+ROLLBACK\s+IMMEDIATE$", Options)).Success)
            {
                // There is no other session to end, so only the database's existence is checked.
                Files(m.Groups[1].Value);
                return Tokens.Done(0, 0);
            }
            if ((m = Regex.Match(sql, @"^DROP\s+DATABASE\s+\[?(\w+)\]?$", Options)).Success)
            {
                string[] files = Files(m.Groups[1].Value);
                _catalog.Remove(m.Groups[1].Value);
                SaveCatalog();
                File.Delete(files[0]);
                File.Delete(files[1]);
                return Tokens.Done(0, 0);
            }
            if ((m = Regex.Match(sql, @"^BACKUP\s+DATABASE\s+\[?(\w+)\]?\s+TO\s+DISK\s*=\s*" + Literal + "$", Options)).Success)
            {
                // A backup written here holds only the data file behind a text header. SQL Server
                // can't restore it, and ReadBackup fails a SQL Server backup with 3241.
                byte[] content = File.ReadAllBytes(Files(m.Groups[1].Value)[0]);
                byte[] header = Encoding.ASCII.GetBytes(string.Join("\n", BackupMark, DataLogicalName, LogLogicalName, content.Length) + "\n");
                File.WriteAllBytes(Unquote(m.Groups[2].Value), header.Concat(content).ToArray());
                return Tokens.Done(0, 0);
            }
            if ((m = Regex.Match(sql, @"^RESTORE\s+VERIFYONLY\s+FROM\s+DISK\s*=\s*" + Literal + "$", Options)).Success)
            {
                ReadBackup(Unquote(m.Groups[1].Value));
                return Tokens.Done(0, 0);
            }
            if ((m = Regex.Match(sql, @"^RESTORE\s+DATABASE\s+\[?(\w+)\]?\s+FROM\s+DISK\s*=\s*" + Literal + @"\s+WITH\s+(.*)$", Options)).Success)
            {
                return Restore(m.Groups[1].Value, Unquote(m.Groups[2].Value), m.Groups[3].Value);
            }
            if ((m = Regex.Match(sql, @"^UPDATE\s+\[?(\w+)\]?\.dbo\.\[?VersionInformation\]?\s+SET\s+BoxSerialNumber\s*=\s*" + Literal + @"(?:\s+WHERE\s+CAST\s*\(\s*BoxSerialNumber\s+AS\s+VARCHAR\s*\)\s*!=\s*" + Literal + ")?$", Options)).Success)
            {
                string dataFile = Files(m.Groups[1].Value)[0];
                string[] lines = File.ReadAllText(dataFile).Split('\n');
                int row = SerialRow(lines, m.Groups[1].Value);
                // The serial is compared whole and ordinally, so case counts. SQL Server compares
                // the value cast to VARCHAR, which is 30 characters long, under the column's
                // collation.
                if (m.Groups[3].Success && lines[row].Substring(SerialPrefix.Length) == Unquote(m.Groups[3].Value))
                {
                    return Tokens.Done(0x0010, 0);
                }
                lines[row] = SerialPrefix + Unquote(m.Groups[2].Value);
                File.WriteAllText(dataFile, string.Join("\n", lines));
                return Tokens.Done(0x0010, 1);
            }
            if ((m = Regex.Match(sql, @"^SELECT\s+\[?BoxSerialNumber\]?\s+FROM\s+\[?(\w+)\]?\.dbo\.\[?VersionInformation\]?$", Options)).Success)
            {
                string[] lines = File.ReadAllText(Files(m.Groups[1].Value)[0]).Split('\n');
                return Tokens.SingleValue("BoxSerialNumber", lines[SerialRow(lines, m.Groups[1].Value)].Substring(SerialPrefix.Length));
            }
            // Any other text fails with 102 here, where SQL Server would run it; a batch holding
            // several statements also fails.
            throw new SqlError(102, "Incorrect syntax or a statement this server does not run: " + sql);
        }

        /// <summary>
        /// Creates or replaces a database from a backup, its files where the MOVE options say.
        /// </summary>
        private byte[] Restore(string name, string backupFile, string options)
        {
            byte[] content = ReadBackup(backupFile);
            string dataFile = null;
            string logFile = null;
            // Only MOVE options are read, both are required, and any other option such as REPLACE
            // is ignored. SQL Server restores to the files recorded in the backup when MOVE is not
            // given.
            foreach (Match move in Regex.Matches(options, @"MOVE\s+" + Literal + @"\s+TO\s+" + Literal, Options))
            {
                string logical = Unquote(move.Groups[1].Value);
                string physical = Unquote(move.Groups[2].Value);
                if (logical.Equals(DataLogicalName, StringComparison.OrdinalIgnoreCase))
                {
                    dataFile = physical;
                }
                else if (logical.Equals(LogLogicalName, StringComparison.OrdinalIgnoreCase))
                {
                    logFile = physical;
                }
                else
                {
                    throw new SqlError(3234, "Logical file '" + logical + "' is not part of database '" + name + "'.");
                }
            }
            if (dataFile == null || logFile == null)
            {
                throw new SqlError(3234, "RESTORE needs MOVE for '" + DataLogicalName + "' and '" + LogLogicalName + "'.");
            }
            File.WriteAllBytes(dataFile, content);
            File.WriteAllText(logFile, "");
            _catalog[name] = new[] { dataFile, logFile };
            SaveCatalog();
            return Tokens.Done(0, 0);
        }

        /// <summary>
        /// The content of a complete backup in this server's format; an error for anything else.
        /// </summary>
        private static byte[] ReadBackup(string backupFile)
        {
            if (!File.Exists(backupFile))
            {
                throw new SqlError(3201, "Cannot open backup device '" + backupFile + "'. The file does not exist.");
            }
            byte[] bytes = File.ReadAllBytes(backupFile);
            string[] header = Encoding.ASCII.GetString(bytes, 0, Math.Min(bytes.Length, 256)).Split('\n');
            long length;
            if (header.Length > 4 && header[0] == BackupMark && header[1] == DataLogicalName &&
                header[2] == LogLogicalName && long.TryParse(header[3], out length))
            {
                int start = header.Take(4).Sum(h => h.Length + 1);
                if (bytes.Length - start == length)
                {
                    return bytes.Skip(start).ToArray();
                }
            }
            throw new SqlError(3241, "The media family on device '" + backupFile + "' is incorrectly formed.");
        }

        private string[] Files(string name)
        {
            string[] files;
            if (!_catalog.TryGetValue(name, out files))
            {
                throw new SqlError(911, "Database '" + name + "' does not exist.");
            }
            return files;
        }

        private static int SerialRow(string[] lines, string name)
        {
            int row = Array.FindIndex(lines, l => l.StartsWith(SerialPrefix, StringComparison.Ordinal));
            if (row < 0)
            {
                throw new SqlError(208, "Invalid object name '" + name + ".dbo.VersionInformation'.");
            }
            return row;
        }

        private static string Unquote(string literal)
        {
            return literal.Replace("''", "'");
        }

        private void SaveCatalog()
        {
            File.WriteAllLines(_catalogFile, _catalog.Select(d => d.Key + "\t" + d.Value[0] + "\t" + d.Value[1]));
        }
    }

    public class SqlError : Exception
    {
        public SqlError(int number, string message) : base(message)
        {
            Number = number;
        }

        public int Number { get; private set; }
    }
}
