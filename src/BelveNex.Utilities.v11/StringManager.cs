using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;

namespace BelveNex.Utilities.v11
{
    /// <summary>
    /// Writes the server's reports; the captions of the root folders; text helpers
    /// </summary>
    public static class StringManager
    {
        #region Variables

        private static readonly object m_ConsoleLock = new object();
        private static readonly bool m_HasEventLog = Environment.OSVersion.Platform == PlatformID.Win32NT && Type.GetType("Mono.Runtime") == null;

        private const int FOCUS_MARGIN = 40;
        private const string ELLIPSIS = "...";
        private const string AES256_MARKER = "{AES256}";
        private const string AES256_PASSPHRASE = "BelveNex.BPAServer.Management";

        #endregion

        #region Root Nodes

        /// <summary>the caption of the repository's root node</summary>
        public const string REPOSITORY_ROOTNODE_CAPTION = "Repository";
        /// <summary>the caption of the workflows root folder</summary>
        public const string WORKFLOW_ROOTNODE_CAPTION = "Workflows";
        /// <summary>the caption of the tasks root folder</summary>
        public const string TASK_ROOTNODE_CAPTION = "Tasks";
        /// <summary>the caption of the triggers root folder</summary>
        public const string TRIGGER_ROOTNODE_CAPTION = "Triggers";
        /// <summary>the caption of the processes root folder</summary>
        public const string PROCESS_ROOTNODE_CAPTION = "Processes";
        /// <summary>the caption of the users root folder</summary>
        public const string USERS_ROOTNODE_CAPTION = "Users";
        /// <summary>the caption of the user groups root folder</summary>
        public const string USERSGROUPS_ROOTNODE_CAPTION = "User Groups";
        /// <summary>the caption of the agents root folder</summary>
        public const string AGENTS_ROOTNODE_CAPTION = "Agents";
        /// <summary>the caption of the process agents root folder</summary>
        public const string PROCESSAGENT_ROOTNODE_CAPTION = "Process Agents";
        /// <summary>the caption of the agent groups root folder</summary>
        public const string AGENTGROUPS_ROOTNODE_CAPTION = "Agent Groups";
        /// <summary>the ID of the users root folder</summary>
        public const string USERS_ROOTNODE_ID = ItemFactory.UsersRootFolderID;

        #endregion

        #region Reports and Text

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

        /// <summary>
        /// the part of Text around the match of Search at Offset: up to 40 characters on each side,
        /// with "..." where Text is cut
        /// </summary>
        public static string FocusString(string Text, int Offset, string Search)
        {
            int aStart = Math.Max(0, Offset - FOCUS_MARGIN);
            int anEnd = Math.Min(Text.Length, Offset + Search.Length + FOCUS_MARGIN);
            return (aStart > 0 ? ELLIPSIS : String.Empty) + Text.Substring(aStart, anEnd - aStart) + (anEnd < Text.Length ? ELLIPSIS : String.Empty);
        }

        /// <summary>
        /// the clear text of a value a client sent encrypted with the most advanced scheme, AES-256: "{AES256}" followed by
        /// the Base64 of the 16-byte IV and the CBC/PKCS7 cipher text, under the key SHA-256("BelveNex.BPAServer.Management").
        /// A value without the marker was sent in clear and is given back as it is.
        /// </summary>
        public static string DecryptWithMostAdvanced(string Text)
        {
            if (Text == null || !Text.StartsWith(AES256_MARKER, StringComparison.Ordinal))
                return Text;
            byte[] aData = Convert.FromBase64String(Text.Substring(AES256_MARKER.Length));
            using (SHA256 aSha = SHA256.Create())
            using (Aes anAes = Aes.Create())
            {
                anAes.Key = aSha.ComputeHash(Encoding.UTF8.GetBytes(AES256_PASSPHRASE));
                byte[] anIV = new byte[anAes.BlockSize / 8];
                Array.Copy(aData, anIV, anIV.Length);
                anAes.IV = anIV;
                using (ICryptoTransform aDecryptor = anAes.CreateDecryptor())
                    return Encoding.UTF8.GetString(aDecryptor.TransformFinalBlock(aData, anIV.Length, aData.Length - anIV.Length));
            }
        }

        /// <summary>
        /// Text encrypted with the most advanced scheme for a client, in the form <see cref="DecryptWithMostAdvanced"/> reads
        /// (with a new IV each time); null stays null
        /// </summary>
        public static string EncryptWithMostAdvanced(string Text)
        {
            if (Text == null)
                return null;
            using (SHA256 aSha = SHA256.Create())
            using (Aes anAes = Aes.Create())
            {
                anAes.Key = aSha.ComputeHash(Encoding.UTF8.GetBytes(AES256_PASSPHRASE));
                anAes.GenerateIV();
                byte[] aClear = Encoding.UTF8.GetBytes(Text);
                using (ICryptoTransform anEncryptor = anAes.CreateEncryptor())
                {
                    byte[] aCipher = anEncryptor.TransformFinalBlock(aClear, 0, aClear.Length);
                    byte[] aData = new byte[anAes.IV.Length + aCipher.Length];
                    anAes.IV.CopyTo(aData, 0);
                    aCipher.CopyTo(aData, anAes.IV.Length);
                    return AES256_MARKER + Convert.ToBase64String(aData);
                }
            }
        }

        #endregion
    }
}
