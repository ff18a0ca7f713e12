namespace BelveNex.Utilities.v11
{
    /// <summary>
    /// The IDs of the built-in nodes and the built-in system user the server names
    /// </summary>
    public static class ServerConstants
    {
        /// <summary>
        /// the repository root node, above the workflow, task, trigger and process root folders
        /// </summary>
        public const string c_DefaultFolderForPlan = "{B1114A8C-6429-49ca-85AA-B09711BBCAB6}";

        /// <summary>
        /// the root folder of the workflows
        /// </summary>
        public const string c_DefaultFolderForWorkflows = ItemFactory.WorkflowsRootFolderID;

        /// <summary>
        /// the root folder of the triggers
        /// </summary>
        public const string c_DefaultFolderForTrigger = ItemFactory.TriggersRootFolderID;

        /// <summary>
        /// the built-in system, shown as the creator of the built-in nodes
        /// </summary>
        public const string c_BuiltInHLUser = "{F910794D-0969-409d-9096-BB9A5BF3D5FE}";
    }
}
