using System.IO;
using System.Text;

namespace BelveNex.Utilities.v11
{
    /// <summary>
    /// File access for paths written with "\\" as separator: the separator is mapped to the platform's
    /// </summary>
    public static class FileUtilities
    {
        /// <summary>
        /// thePath with every "\\" replaced by the platform's directory separator
        /// </summary>
        public static string NormalizePath(string thePath)
        {
            // Only backslashes are mapped. A forward slash is kept as it is, and on Windows the
            // path comes back unchanged. For example, "Data\\bpas.db" becomes "Data/bpas.db" on
            // Linux. The path must not be null, as Replace is called on it.
            return thePath.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// reads the whole text of a file
        /// </summary>
        public static string ReadAllText(string Filename)
        {
            return File.ReadAllText(NormalizePath(Filename));
        }

        /// <summary>
        /// writes the whole text of a file in an encoding, creating its folder when missing
        /// </summary>
        public static void WriteAllText(string Filename, string Text, Encoding theEncoding)
        {
            string aFilename = NormalizePath(Filename);
            string aFolder = Path.GetDirectoryName(aFilename);
            // GetDirectoryName gives an empty string for a bare file name such as "log.txt" and
            // null for a root, and there is no folder to create then. CreateDirectory also makes
            // any missing parent folders and does nothing for a folder that exists.
            if (!string.IsNullOrEmpty(aFolder))
                Directory.CreateDirectory(aFolder);
            // An existing file is overwritten.
            File.WriteAllText(aFilename, Text, theEncoding);
        }

        /// <summary>
        /// deletes a file; a file that is not there is no error
        /// </summary>
        public static void Delete(string Filename)
        {
            // File.Delete passes over a missing file, but it throws DirectoryNotFoundException
            // when a folder on the path is missing.
            File.Delete(NormalizePath(Filename));
        }
    }
}
