using System.IO;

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
        /// deletes a file; a file that is not there is no error
        /// </summary>
        public static void Delete(string Filename)
        {
            File.Delete(NormalizePath(Filename));
        }
    }
}
