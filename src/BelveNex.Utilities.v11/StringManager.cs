using System;
using System.Diagnostics;

namespace BelveNex.Utilities.v11
{
    /// <summary>
    /// Writes the server's reports
    /// </summary>
    public static class StringManager
    {
        private static readonly object m_ConsoleLock = new object();
        private static readonly bool m_HasEventLog = Environment.OSVersion.Platform == PlatformID.Win32NT && Type.GetType("Mono.Runtime") == null;

        /// <summary>
        /// writes Text to the console (errors to the error stream) and, where the system has an event log
        /// (Windows on .NET), to the event log under Source; never throws
        /// </summary>
        public static void GuardedWriteToEventLog(string Source, string Text, EventLogEntryType EntryType)
        {
            try
            {
                string aLine = String.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}: {3}", DateTime.Now, EntryType, Source, Text);
                lock (m_ConsoleLock)
                {
                    if (EntryType == EventLogEntryType.Error)
                        Console.Error.WriteLine(aLine);
                    else
                        Console.WriteLine(aLine);
                }
                if (m_HasEventLog)
                    EventLog.WriteEntry(Source, Text, EntryType);
            }
            catch
            {
                //a report must never stop the server
            }
        }
    }
}
