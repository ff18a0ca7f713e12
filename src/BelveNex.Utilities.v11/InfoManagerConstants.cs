namespace BelveNex.Utilities.v11
{
    /// <summary>
    /// Fixed settings of the server
    /// </summary>
    public static class InfoManagerConstants
    {
        /// <summary>
        /// turns on the parts that are switched as a whole, such as the REST service
        /// </summary>
        public static readonly bool MASTER_SWITCH = true;

        /// <summary>
        /// environment variable naming the server's data folder (InfoManager.ServerDatabaseFolder)
        /// </summary>
        public const string DATA_FOLDER_VARIABLE = "BPAS_DATA";

        /// <summary>
        /// data folder used when BPAS_DATA is not set, under the user's home folder
        /// </summary>
        public const string DEFAULT_DATA_FOLDER = ".bpas";
    }
}
