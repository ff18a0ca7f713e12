using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

using BelveNex.Constructs.v11;

namespace BelveNex.Revisions
{
    /// <summary>
    /// Revisions (snapshots) of constructs; the server holds one
    /// </summary>
    public class RevisionManager
    {
        #region Differences

        /// <summary>
        /// The differences between two revisions of a construct: its serialised properties, then those of its dependants in
        /// each package (exclusions, item permissions, task, workflow item and workflow properties whose ParentID is the
        /// construct), dependants matched by ID. Each difference is described as a change (old and new value), an addition or
        /// a removal, in the order of the older revision. A missing construct has no properties. Empty when nothing differs.
        /// </summary>
        public List<Difference> GetDifferences(AutomationConstruct ConstructOne, PackageConstruct1100 PackageOne, AutomationConstruct ConstructTwo, PackageConstruct1100 PackageTwo)
        {
            List<Difference> aDifferences = new List<Difference>();
            Compare(String.Empty, Flatten(ConstructOne), Flatten(ConstructTwo), aDifferences);
            CompareDependants("Exclusion", ConstructOne, PackageOne.Exclusions, ConstructTwo, PackageTwo.Exclusions, aDifferences);
            CompareDependants("Item permissions", ConstructOne, PackageOne.ItemPermissions, ConstructTwo, PackageTwo.ItemPermissions, aDifferences);
            CompareDependants("Task properties", ConstructOne, PackageOne.TaskProperties, ConstructTwo, PackageTwo.TaskProperties, aDifferences);
            CompareDependants("Workflow item properties", ConstructOne, PackageOne.WorkflowItemProperties, ConstructTwo, PackageTwo.WorkflowItemProperties, aDifferences);
            CompareDependants("Workflow properties", ConstructOne, PackageOne.WorkFlowProperties, ConstructTwo, PackageTwo.WorkFlowProperties, aDifferences);
            return aDifferences;
        }

        private static void CompareDependants(string Section, AutomationConstruct ConstructOne, ArrayList ListOne, AutomationConstruct ConstructTwo, ArrayList ListTwo, List<Difference> Differences)
        {
            Dictionary<string, ObjectConstruct> anOld = Dependants(ConstructOne, ListOne);
            Dictionary<string, ObjectConstruct> aNew = Dependants(ConstructTwo, ListTwo);
            foreach (KeyValuePair<string, ObjectConstruct> aDependant in anOld)
            {
                ObjectConstruct aNewDependant;
                string aPrefix = String.Format("{0} {1}", Section, aDependant.Key);
                if (aNew.TryGetValue(aDependant.Key, out aNewDependant))
                    Compare(aPrefix + ": ", Flatten(aDependant.Value), Flatten(aNewDependant), Differences);
                else
                    Differences.Add(new Difference { Description = aPrefix + " was removed." });
            }
            foreach (string anID in aNew.Keys.Where(k => !anOld.ContainsKey(k)))
                Differences.Add(new Difference { Description = String.Format("{0} {1} was added.", Section, anID) });
        }

        private static Dictionary<string, ObjectConstruct> Dependants(AutomationConstruct theConstruct, ArrayList theList)
        {
            Dictionary<string, ObjectConstruct> aDependants = new Dictionary<string, ObjectConstruct>();
            if (theConstruct == null || theList == null)
                return aDependants;
            foreach (ObjectConstruct aDependant in theList.OfType<ObjectConstruct>().Where(d => d.ParentID == theConstruct.ID))
                aDependants[aDependant.ID ?? aDependants.Count.ToString()] = aDependant;
            return aDependants;
        }

        private static void Compare(string Prefix, List<KeyValuePair<string, string>> Old, List<KeyValuePair<string, string>> New, List<Difference> Differences)
        {
            Dictionary<string, string> aNew = New.ToDictionary(p => p.Key, p => p.Value);
            HashSet<string> anOldPaths = new HashSet<string>(Old.Select(p => p.Key));
            foreach (KeyValuePair<string, string> aProperty in Old)
            {
                string aNewValue;
                if (!aNew.TryGetValue(aProperty.Key, out aNewValue))
                    Differences.Add(new Difference { Description = String.Format("{0}{1} '{2}' was removed.", Prefix, aProperty.Key, aProperty.Value) });
                else if (aNewValue != aProperty.Value)
                    Differences.Add(new Difference { Description = String.Format("{0}{1} changed from '{2}' to '{3}'.", Prefix, aProperty.Key, aProperty.Value, aNewValue) });
            }
            foreach (KeyValuePair<string, string> aProperty in New.Where(p => !anOldPaths.Contains(p.Key)))
                Differences.Add(new Difference { Description = String.Format("{0}{1} '{2}' was added.", Prefix, aProperty.Key, aProperty.Value) });
        }

        /// <summary>
        /// the values of theObject's XML form (XmlSerializer of its class) by path: element names joined by '.', "[n]" for
        /// the n-th item of a list or of elements of one name, "@name" for attributes
        /// </summary>
        private static List<KeyValuePair<string, string>> Flatten(object theObject)
        {
            List<KeyValuePair<string, string>> aValues = new List<KeyValuePair<string, string>>();
            if (theObject == null)
                return aValues;
            StringWriter aWriter = new StringWriter();
            new XmlSerializer(theObject.GetType()).Serialize(aWriter, theObject);
            Flatten(XDocument.Parse(aWriter.ToString()).Root, null, aValues);
            return aValues;
        }

        private static void Flatten(XElement theElement, string Path, List<KeyValuePair<string, string>> Values)
        {
            foreach (XAttribute anAttribute in theElement.Attributes().Where(a => !a.IsNamespaceDeclaration))
                Values.Add(new KeyValuePair<string, string>(Join(Path, "@" + anAttribute.Name.LocalName), anAttribute.Value));
            if (!theElement.HasElements)
            {
                if (Path != null)
                    Values.Add(new KeyValuePair<string, string>(Path, theElement.Value));
                return;
            }
            //the items of a list (children all of one name) are numbered even when there is one, so that paths stay as a list grows
            bool aList = theElement.Elements().Select(e => e.Name.LocalName).Distinct().Count() == 1;
            foreach (IGrouping<string, XElement> aGroup in theElement.Elements().GroupBy(e => e.Name.LocalName))
            {
                int anIndex = 0;
                foreach (XElement aChild in aGroup)
                    Flatten(aChild, Join(Path, aList || aGroup.Count() > 1 ? String.Format("{0}[{1}]", aGroup.Key, ++anIndex) : aGroup.Key), Values);
            }
        }

        private static string Join(string Path, string Name)
        {
            return Path == null ? Name : Path + "." + Name;
        }

        #endregion
    }
}
