using System;
using System.Diagnostics;

namespace BelveNex.Utilities.v11
{
    /// <summary>
    /// Reports handled errors
    /// </summary>
    public static class ExceptionManager
    {
        /// <summary>
        /// reports theException (with its inner exceptions and stack) as an error of Source
        /// </summary>
        public static void HandleServerException(string Source, Exception theException)
        {
            StringManager.GuardedWriteToEventLog(Source, theException.ToString(), EventLogEntryType.Error);
        }
    }
}
