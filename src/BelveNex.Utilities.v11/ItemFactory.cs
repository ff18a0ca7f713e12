namespace BelveNex.Utilities.v11
{
    /// <summary>
    /// The IDs of the built-in root folders of the repository (the data store is created with them)
    /// </summary>
    public static class ItemFactory
    {
        public const string WorkflowsRootFolderID = "{589D12C2-1282-4466-B7E3-FE547509AF31}";
        public const string TasksRootFolderID = "{E893A7FD-2758-4315-9181-93F8728332E5}";
        /// <summary>the root folder of the triggers (conditions)</summary>
        public const string TriggersRootFolderID = "{5B00CA35-3EFB-41ea-95C0-D8B50B9BFA9F}";
        public const string ProcessesRootFolderID = "{8E19BEB0-9625-4810-AF6E-5EAD7069E83C}";
        public const string UsersRootFolderID = "{CF0A8EFD-08A7-47b1-9A2A-335B743D284A}";
        public const string UserGroupsRootFolderID = "{E6B6C664-3B87-43a1-AD19-4B60191B8F3C}";
        public const string AgentsRootFolderID = "{A5B6AF52-5DAC-45a0-8B26-602E3E3BBC59}";
        public const string AgentProcessRootFolderID = "{84334DCF-3643-4988-83CA-79019097AA7D}";
        public const string AgentGroupRootFolderID = "{65B26C46-C286-45d8-88AE-2E16774F0DAB}";
    }
}
