using System;
using System.Diagnostics;

namespace Agilent.SA.SystemInternal
{
    /// <summary>
    /// Writes log entries, one line each with its entry type, to standard error.
    /// </summary>
    public class MessageLogger
    {
        private static readonly MessageLogger _instance = new MessageLogger();

        public static MessageLogger Instance
        {
            get { return _instance; }
        }

        public void Publish(string message, EventLogEntryType entryType)
        {
            // Entries are kept on one line so each can be read back as a unit.
            Console.Error.WriteLine("{0}: {1}", entryType, message.Replace(Environment.NewLine, " ").Replace('\n', ' '));
        }

        public void PublishData(string message, EventLogEntryType entryType)
        {
            Publish(message, entryType);
        }
    }
}
