using System;
using System.Collections.Generic;
using BelveNex.Constructs.v11;

namespace BelveNex.Messages.WCF
{
    #region Copy Messages

    /// <summary>
    /// Asks to copy items into a folder.
    /// </summary>
    public class CopyConstructsRequestMessage : RequestMessageBase
    {
        /// <summary>The IDs of the items to copy.</summary>
        public List<String> ConstructIDs { get; set; } = new List<String>();

        /// <summary>The ID of the folder to copy them into.</summary>
        public String DestFolderID { get; set; }
    }

    /// <summary>
    /// The copies made.
    /// </summary>
    public class CopyConstructsResponseMessage : ResponseMessageBase
    {
        /// <summary>The infos of the copies.</summary>
        public List<AutomationObjectInfoConstruct> ConstructInfosOfCopies { get; set; } = new List<AutomationObjectInfoConstruct>();

        /// <summary>Which copied tasks lost credentials the user may not use (empty when none did).</summary>
        public String RemovedCredentialsInfo { get; set; }
    }

    #endregion Copy Messages

    #region Revision Messages

    /// <summary>
    /// Asks for the revisions of an item.
    /// </summary>
    public class GetSnapshotInfosRequestMessage : RequestMessageBase
    {
        public String ConstructID { get; set; }
    }

    /// <summary>
    /// The revisions of an item, newest first.
    /// </summary>
    public class GetSnapshotInfosResponseMessage : ResponseMessageBase
    {
        public List<SnapshotInfoConstruct> SnapshotInfos { get; set; } = new List<SnapshotInfoConstruct>();
    }

    /// <summary>
    /// Asks for a revision with its package.
    /// </summary>
    public class GetSnapshotRequestMessage : RequestMessageBase
    {
        public String SnapshotID { get; set; }
    }

    public class GetSnapshotResponseMessage : ResponseMessageBase
    {
        /// <summary>The revision (null when it no longer exists).</summary>
        public SnapshotConstruct Snapshot { get; set; }
    }

    /// <summary>
    /// Asks to delete revisions of an item (or its entry in the recycle bin, which deletes the item for good).
    /// </summary>
    public class DeleteSnapshotRequestMessage : RequestMessageBase
    {
        /// <summary>The IDs of the revisions.</summary>
        public List<String> SnapshotIDs { get; set; } = new List<String>();

        /// <summary>The ID of the item.</summary>
        public String ConstructID { get; set; }
    }

    public class DeleteSnapshotResponseMessage : ResponseMessageBase
    {
    }

    /// <summary>
    /// Asks to delete entries of the recycle bin.
    /// </summary>
    public class DeleteSnapshotsRequestMessage : RequestMessageBase
    {
        public List<String> SnapshotIDs { get; set; } = new List<String>();
    }

    /// <summary>
    /// The entries that could not be deleted.
    /// </summary>
    public class DeleteSnapshotsResponseMessage : ResponseMessageBase
    {
        /// <summary>Why each entry not deleted was not, by its ID.</summary>
        public Dictionary<String, String> NotDeletedItems { get; set; } = new Dictionary<String, String>();
    }

    /// <summary>
    /// Asks for the recycle bin's entries of a kind of item (all when Undefined).
    /// </summary>
    public class GetRecycleBinContentsRequestMessage : RequestMessageBase
    {
        public ConstructType ConstructType { get; set; }
    }

    public class GetRecycleBinContentsResponseMessage : ResponseMessageBase
    {
        /// <summary>The entries, newest first.</summary>
        public List<SnapshotInfoConstruct> Contents { get; set; } = new List<SnapshotInfoConstruct>();
    }

    /// <summary>
    /// Asks to trim the revisions of every item.
    /// </summary>
    public class TrimRevisionRequestMessage : RequestMessageBase
    {
        /// <summary>The behaviour the trim is for.</summary>
        public VersioningBehavior VersioningBehaviorToTrim { get; set; }

        /// <summary>How many revisions of each item are kept.</summary>
        public Int32 VersionTrimValue { get; set; }
    }

    public class TrimRevisionResponseMessage : ResponseMessageBase
    {
    }

    /// <summary>
    /// Asks to change the comments of a revision.
    /// </summary>
    public class UpdateRevisionRequestMessage : RequestMessageBase
    {
        /// <summary>The ID of the item the revision is of.</summary>
        public String ConstructID { get; set; }

        public String SnapshotID { get; set; }

        /// <summary>The new comments.</summary>
        public String Comments { get; set; }
    }

    public class UpdateRevisionResponseMessage : ResponseMessageBase
    {
    }

    #endregion Revision Messages
}
