using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace BelveNex.Utilities.v11
{
    /// <summary>
    /// Where the program and its data live, and small date helpers shared by the server parts
    /// </summary>
    public static class InfoManager
    {
        #region Paths

        /// <summary>
        /// the folder of the running program, ending with the platform's directory separator
        /// </summary>
        public static string GetExePath()
        {
            string aPath = AppDomain.CurrentDomain.BaseDirectory;
            if (!aPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                aPath += Path.DirectorySeparatorChar;
            return aPath;
        }

        /// <summary>
        /// the folder holding the server's settings and logs: the folder named by the environment variable
        /// BPAS_DATA, else ".bpas" in the user's home folder; created when missing; no trailing separator
        /// </summary>
        public static string ServerDatabaseFolder
        {
            get
            {
                string aFolder = Environment.GetEnvironmentVariable(InfoManagerConstants.DATA_FOLDER_VARIABLE);
                if (String.IsNullOrWhiteSpace(aFolder))
                    aFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), InfoManagerConstants.DEFAULT_DATA_FOLDER);
                aFolder = Path.GetFullPath(FileUtilities.NormalizePath(aFolder)).TrimEnd(Path.DirectorySeparatorChar);
                Directory.CreateDirectory(aFolder);
                return aFolder;
            }
        }

        /// <summary>
        /// appends Line to the file Filename in Folder; the first time (FirstLine true) Header is written before it
        /// </summary>
        public static void AppendLineToFile(string Folder, string Filename, string Line, ref bool FirstLine, string Header)
        {
            string aFolder = FileUtilities.NormalizePath(Folder);
            Directory.CreateDirectory(aFolder);
            string aFilename = Path.Combine(aFolder, Filename);
            if (FirstLine)
            {
                File.AppendAllText(aFilename, Header);
                FirstLine = false;
            }
            File.AppendAllText(aFilename, Line.EndsWith("\n") ? Line : Line + Environment.NewLine);
        }

        #endregion

        #region Network

        /// <summary>
        /// the first IPv4 address of a network interface of this machine that is up and not the loopback;
        /// the loopback address when there is none
        /// </summary>
        public static string GetLocalIPAddress()
        {
            IPAddress anAddress = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address)
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
            return (anAddress ?? IPAddress.Loopback).ToString();
        }

        #endregion

        #region Dates

        /// <summary>
        /// the date that stands for "never" in the constructs (for example UserConstruct.LockedOutOn of a user never locked out)
        /// </summary>
        public static DateTime GetMinDateTime()
        {
            return DateTime.MinValue;
        }

        /// <summary>
        /// gives theDateTime as UTC: local times are converted, times of unspecified kind (as read from the data store, which keeps UTC) are marked UTC
        /// </summary>
        public static DateTime NormalizeDateTimeToUTC(DateTime theDateTime)
        {
            if (theDateTime.Kind == DateTimeKind.Local)
                return theDateTime.ToUniversalTime();
            return DateTime.SpecifyKind(theDateTime, DateTimeKind.Utc);
        }

        #endregion

        #region IDs

        /// <summary>
        /// a new ID: a new GUID in upper case in braces, as the constructs' IDs are written
        /// </summary>
        public static string NewGUID()
        {
            return "{" + Guid.NewGuid().ToString().ToUpper() + "}";
        }

        #endregion
    }
}
