/*
 * Turns workspace status into XML through XmlSerializer-ready data classes. PrintOutput builds
 * either a flat list of changes or a list of changelists, each holding its own changes. It then
 * adds the workspace statuses and configuration shared by both shapes and passes the object to
 * XmlOutputSerializer with the configured output settings. Changes are flattened from per-kind
 * groups, group by group, with empty groups skipped.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Changelist;
using Codice.Client.BaseCommands.WkStatus;
using Codice.Client.BaseCommands.WkStatus.Printers;
using Codice.Client.Commands;

namespace Codice.Client.Cm.Commands.WkStatus.Printers
{
    internal class XmlWorkspaceStatusPrinter : IWorkspaceStatusPrinter
    {
        public XmlWorkspaceStatusPrinter(
            string wkPath,
            XmlOutputConfig xmlConfig,
            WorkspaceStatusPrinterParams printerParams)
        {
            mWkPath = wkPath;
            mXmlConfig = xmlConfig;
            mPrinterParams = printerParams;
        }

        public void PrintOutput(WorkspaceStatusOutput output)
        {
            // The object is built in full first, so the choice of shape and the shared fields are
            // settled before serialization.
            XmlBaseStatusOutput objectToPrint = BuildObjectToSerialize(output);
            XmlOutputSerializer.Serialize(mXmlConfig, objectToPrint);
        }

        XmlBaseStatusOutput BuildObjectToSerialize(WorkspaceStatusOutput output)
        {
            XmlBaseStatusOutput result = null;
            // When any changelist exists, it decides the shape: changes are output per changelist,
            // and the flat Changes list is not built.
            if (output.ChangeLists == null ||
                output.ChangeLists.Count == 0)
                result = BuildStatusOutput(output);
            else
                result = BuildChangeListStatusOutput(output);

            FillBaseStatusOutput(result, output);
            return result;
        }

        XmlBaseStatusOutput BuildStatusOutput(WorkspaceStatusOutput output)
        {
            XmlStatusOutput result = new XmlStatusOutput();
            // Without changes, Changes stays null and XmlSerializer emits no Changes element.
            if (!output.HasStatusResultChanges())
                return result;

            // Changes must be allocated before AddChanges, which appends to it.
            result.Changes = new List<StatusChangeInfo>();
            IList<StatusChangeInfo> changes = GetPrintableChanges(
                output.StatusResult.Changes,
                output.ChangesMergeSearcher,
                mWkPath,
                mPrinterParams);

            result.AddChanges(changes);

            return result;
        }

        XmlBaseStatusOutput BuildChangeListStatusOutput(WorkspaceStatusOutput output)
        {
            XmlChangeListStatusOutput result = new XmlChangeListStatusOutput();
            if (output.ChangeLists == null ||
                output.ChangeLists.Count == 0)
                return result;

            result.ChangeLists = new List<XmlChangeList>();

            foreach (ChangeList changeList in output.ChangeLists)
            {
                // Null changelists, and those without ChangeListInfo, are dropped, since the name
                // and description come from that info.
                if (changeList == null)
                    continue;

                if (changeList.ChangeListInfo == null)
                    continue;

                XmlChangeList xmlChangeList = GetXmlChangelist(changeList, output.ChangesMergeSearcher);

                result.ChangeLists.Add(xmlChangeList);
            }

            return result;
        }

        XmlChangeList GetXmlChangelist(ChangeList changeList, ChangesMergesSearcher mergeSearcher)
        {
            // Changes is allocated in the initializer because AddChanges appends to it.
            XmlChangeList result = new XmlChangeList()
            {
                Name = changeList.ChangeListInfo.Name,
                Description = changeList.ChangeListInfo.Description,
                Changes = new List<StatusChangeInfo>()
            };

            result.AddChanges(
                GetPrintableChanges(
                    changeList.Changes,
                    mergeSearcher,
                    mWkPath,
                    mPrinterParams)
                );

            return result;
        }

        void FillBaseStatusOutput(XmlBaseStatusOutput statusOutput, WorkspaceStatusOutput output)
        {
            // Statuses are copied into a new list owned by the output object; a null source list
            // leaves WorkspaceStatuses null, so no element is written.
            if (output.WorkspaceStatusList != null)
            {
                statusOutput.WorkspaceStatuses = new List<WorkspaceStatus>();

                foreach (WorkspaceStatus wkStatus in output.WorkspaceStatusList)
                    statusOutput.WorkspaceStatuses.Add(wkStatus);
            }

            if (output.WorkspaceConfiguration != null)
            {
                statusOutput.WkConfigType = output.WorkspaceConfiguration.WorkingType;
                // The name joins the working object and the repository with '@'; for example,
                // object X in repository R becomes "X@R".
                statusOutput.WkConfigName = string.Format("{0}@{1}",
                    output.WorkspaceConfiguration.WorkingObject,
                    output.WorkspaceConfiguration.Repository);
            }
        }

        static List<StatusChangeInfo> GetPrintableChanges(
            IList<ChangeInfo> changes,
            ChangesMergesSearcher mergeSearcher,
            string wkPath,
            WorkspaceStatusPrinterParams printerParams)
        {
            List<StatusChangeInfo> result = new List<StatusChangeInfo>();

            // Empty groups are skipped, and the entries of the remaining groups are concatenated
            // in the order the groups are returned.
            foreach (IPrintablePendingChangesGroup group in CreatePendingChangesGroupsFromListOfChanges.Create(changes))
            {
                if (group.IsEmpty())
                    continue;

                result.AddRange(
                        StatusChangeInfoFromChangeInfos.GetList(
                            wkPath, group.GetChanges(), printerParams, mergeSearcher, group.GetAllowedChangeTypesInThisGroup()
                        ));
            }

            return result;
        }

        string mWkPath;
        XmlOutputConfig mXmlConfig;
        WorkspaceStatusPrinterParams mPrinterParams;
    }

    /// <summary>
    /// Base of both XML root shapes; XmlInclude makes the WorkspaceStatus type known to the
    /// serializer for the status items.
    /// </summary>
    [XmlInclude(typeof(WorkspaceStatus))]
    public abstract class XmlBaseStatusOutput
    {
        [XmlArray("WorkspaceStatus")]
        [XmlArrayItem("Status", typeof(WorkspaceStatus))]
        public List<WorkspaceStatus> WorkspaceStatuses;

        public string WkConfigType;
        public string WkConfigName;
    }

    /// <summary>
    /// Both concrete outputs share the XML type name StatusOutput, whether changes are flat or
    /// grouped by changelist.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(StatusChangeInfo))]
    [XmlType(TypeName = "StatusOutput")]
    public class XmlStatusOutput : XmlBaseStatusOutput
    {
        [XmlArray("Changes")]
        [XmlArrayItem("Change", typeof(StatusChangeInfo))]
        public List<StatusChangeInfo> Changes;

        /// <summary>
        /// Appends to Changes, which the caller must allocate first.
        /// </summary>
        internal void AddChanges(IList<StatusChangeInfo> chGroupList)
        {
            foreach (StatusChangeInfo chGroup in chGroupList)
            {
                Changes.Add(chGroup);
            }
        }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor.
        /// </summary>
        public XmlStatusOutput()
        {
        }
    }

    [Serializable]
    [XmlType(TypeName = "StatusOutput")]
    public class XmlChangeListStatusOutput : XmlBaseStatusOutput
    {
        [XmlArray("Changelists")]
        [XmlArrayItem("Changelist", typeof(XmlChangeList))]
        public List<XmlChangeList> ChangeLists;

        public XmlChangeListStatusOutput()
        {
        }
    }

    [Serializable]
    [XmlType(TypeName = "Changelist")]
    public class XmlChangeList
    {
        public string Name;
        public string Description;
        [XmlArray("Changes")]
        [XmlArrayItem("Change", typeof(StatusChangeInfo))]
        public List<StatusChangeInfo> Changes;

        /// <summary>
        /// Same append contract as XmlStatusOutput.AddChanges: Changes has to be non-null before
        /// this is called.
        /// </summary>
        internal void AddChanges(IList<StatusChangeInfo> chGroupList)
        {
            foreach (StatusChangeInfo chGroup in chGroupList)
            {
                Changes.Add(chGroup);
            }
        }

        public XmlChangeList()
        {
        }
    }
}
