using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace BelveNex.Constructs.v11
{
    #region Snapshots

    /// <summary>
    /// A revision (snapshot) of a construct without its package: what was archived, from where and when.
    /// </summary>
    public class SnapshotInfoConstruct : ObjectConstruct
    {
        /// <summary>The construct archived.</summary>
        public string ConstructID { get; set; }

        /// <summary>The kind of the construct archived.</summary>
        public ConstructType ConstructType { get; set; }

        /// <summary>The kind of the construct archived (the same value as <see cref="ConstructType"/>).</summary>
        [XmlIgnore, IgnoreDataMember]
        public ConstructType Type
        {
            get { return ConstructType; }
            set { ConstructType = value; }
        }

        /// <summary>The folder the construct was in.</summary>
        public string ConstructParentID { get; set; }

        /// <summary>The name the construct had.</summary>
        public string ConstructName { get; set; }

        /// <summary>The comments on the revision.</summary>
        public string Comments { get; set; }

        /// <summary>When the revision was taken (UTC).</summary>
        public DateTime ArchivedOn { get; set; }

        /// <summary>Whether the revision was taken when the construct was deleted (it is in the recycle bin).</summary>
        public bool RecycleBin { get; set; }
    }

    /// <summary>
    /// A revision (snapshot) of a construct with its package.
    /// </summary>
    public class SnapshotConstruct : SnapshotInfoConstruct
    {
        /// <summary>The package (<see cref="PackageConstruct1100.SerializeToXml"/>) holding the construct and its dependants.</summary>
        public string Snapshot { get; set; }
    }

    #endregion Snapshots

    #region Packages

    /// <summary>
    /// A package of constructs for export, import and revisions: each list holds constructs of one kind.
    /// </summary>
    public class PackageConstruct1100
    {
        private static readonly XmlSerializer m_Serializer = new XmlSerializer(typeof(PackageConstruct1100));

        /// <summary>The workflows.</summary>
        [XmlArrayItem(typeof(ObjectConstruct))]
        public ArrayList WorkFlows { get; set; } = new ArrayList();

        [XmlArrayItem(typeof(ObjectConstruct))]
        public ArrayList Tasks { get; set; } = new ArrayList();

        [XmlArrayItem(typeof(ObjectConstruct))]
        public ArrayList Triggers { get; set; } = new ArrayList();

        [XmlArrayItem(typeof(ObjectConstruct))]
        public ArrayList Processes { get; set; } = new ArrayList();

        /// <summary>The exclusion periods of the constructs.</summary>
        [XmlArrayItem(typeof(ObjectConstruct))]
        public ArrayList Exclusions { get; set; } = new ArrayList();

        /// <summary>The item permissions of the constructs.</summary>
        [XmlArrayItem(typeof(ObjectConstruct))]
        public ArrayList ItemPermissions { get; set; } = new ArrayList();

        /// <summary>The task properties of the constructs.</summary>
        [XmlArrayItem(typeof(ObjectConstruct))]
        public ArrayList TaskProperties { get; set; } = new ArrayList();

        /// <summary>The workflow properties of the workflows.</summary>
        [XmlArrayItem(typeof(ObjectConstruct))]
        public ArrayList WorkFlowProperties { get; set; } = new ArrayList();

        [XmlArrayItem(typeof(ObjectConstruct))]
        public ArrayList WorkflowItemProperties { get; set; } = new ArrayList();

        /// <summary>
        /// Gives the package as XML.
        /// </summary>
        public string SerializeToXml()
        {
            using (StringWriter aWriter = new StringWriter())
            {
                m_Serializer.Serialize(aWriter, this);
                return aWriter.ToString();
            }
        }

        /// <summary>
        /// Reads a package from the XML that <see cref="SerializeToXml"/> gives.
        /// </summary>
        public PackageConstruct1100 DeserializeFromXml(string theXml)
        {
            using (StringReader aReader = new StringReader(theXml))
            {
                return (PackageConstruct1100)m_Serializer.Deserialize(aReader);
            }
        }
    }

    /// <summary>
    /// A construct of a package that conflicts with the stored constructs.
    /// </summary>
    public class ImportConflict
    {
        public string ConstructID { get; set; }

        /// <summary>Why it conflicts.</summary>
        public ImportConflictType ConflictType { get; set; }

        /// <summary>How the conflict is settled.</summary>
        public ConflictResolutionType ResolutionType { get; set; }

        /// <summary>The stored construct with the ID (null when none is stored).</summary>
        public AutomationObjectInfoConstruct ExistingObjectInfo { get; set; }
    }

    /// <summary>
    /// One difference between two revisions of a construct.
    /// </summary>
    public class Difference
    {
        /// <summary>The difference in words.</summary>
        public string Description { get; set; }
    }

    #endregion Packages
}
