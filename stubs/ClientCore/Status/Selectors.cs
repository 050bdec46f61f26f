// Stand-in for the vendor's client library: workspace selectors (model, text syntax, parser) and selector builders.
namespace Codice.CM.Common.Selectors
{
    /// <summary>
    /// What a workspace loads, per repository. Text form (one rule per path):
    /// <code>
    /// repository "default@localhost:8087"
    ///   path "/"
    ///     smartbranch "/main" [changeset "12"]   | label "BL1" | changeset "12" | shelve "3"
    /// </code>
    /// </summary>
    public class WorkspaceSelector
    {
        public List<RepositorySelector> Selectors = new List<RepositorySelector>();

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (RepositorySelector repSelector in Selectors)
                repSelector.AppendTo(sb);

            return sb.ToString().TrimEnd('\r', '\n');
        }
    }

    /// <summary>The rules of one repository in a selector.</summary>
    public class RepositorySelector
    {
        public RepositorySelector() { }

        public RepositorySelector(string name)
        {
            this.name = name;
        }

        public string name;
        public List<ItemSelector> items = new List<ItemSelector>();

        internal void AppendTo(StringBuilder sb)
        {
            sb.AppendLine(string.Format("repository {0}", SelectorText.Quote(name)));
            foreach (ItemSelector item in items)
                item.AppendTo(sb);
        }
    }

    /// <summary>The rule for one path: a branch (optionally pinned to a changeset), a label, a changeset or a shelve.</summary>
    public class ItemSelector
    {
        public ItemSelector() { }

        public ItemSelector(string path)
        {
            this.path = path;
        }

        public string path = "/";
        public BranchSelector branch;
        public string label;
        public string changeset;
        public string shelve;

        internal void AppendTo(StringBuilder sb)
        {
            sb.AppendLine(string.Format("  path {0}", SelectorText.Quote(path)));

            if (branch != null)
            {
                sb.Append(string.Format("    smartbranch {0}", SelectorText.Quote(branch.name)));
                if (!string.IsNullOrEmpty(branch.changeset))
                    sb.Append(string.Format(" changeset {0}", SelectorText.Quote(branch.changeset)));
                sb.AppendLine();
                return;
            }

            if (!string.IsNullOrEmpty(label))
            {
                sb.AppendLine(string.Format("    label {0}", SelectorText.Quote(label)));
                return;
            }

            if (!string.IsNullOrEmpty(shelve))
            {
                sb.AppendLine(string.Format("    shelve {0}", SelectorText.Quote(shelve)));
                return;
            }

            if (!string.IsNullOrEmpty(changeset))
                sb.AppendLine(string.Format("    changeset {0}", SelectorText.Quote(changeset)));
        }
    }

    /// <summary>A branch rule; changeset pins it to that changeset of the branch.</summary>
    public class BranchSelector
    {
        public BranchSelector() { }

        public BranchSelector(string name, string changeset)
        {
            this.name = name;
            this.changeset = changeset;
        }

        public string name;
        public string changeset;
    }

    /// <summary>Parses selector text.</summary>
    public static class SelectorManager
    {
        public static WorkspaceSelector ParseSelector(string text)
        {
            List<string> tokens = SelectorText.Tokenize(text ?? string.Empty);
            WorkspaceSelector result = new WorkspaceSelector();
            RepositorySelector currentRep = null;
            ItemSelector currentItem = null;

            int i = 0;
            while (i < tokens.Count)
            {
                string keyword = tokens[i++].ToLowerInvariant();

                switch (keyword)
                {
                    case "repository":
                    case "rep":
                        currentRep = new RepositorySelector(Next(tokens, ref i, keyword));
                        result.Selectors.Add(currentRep);
                        currentItem = null;
                        break;

                    case "path":
                        RequireRepository(currentRep, keyword);
                        currentItem = new ItemSelector(Next(tokens, ref i, keyword));
                        currentRep.items.Add(currentItem);
                        break;

                    case "smartbranch":
                    case "branch":
                    case "br":
                        currentItem = GetItem(currentRep, currentItem, keyword);
                        currentItem.branch = new BranchSelector(Next(tokens, ref i, keyword), null);
                        break;

                    case "label":
                    case "lb":
                        currentItem = GetItem(currentRep, currentItem, keyword);
                        currentItem.label = Next(tokens, ref i, keyword);
                        break;

                    case "shelve":
                    case "sh":
                        currentItem = GetItem(currentRep, currentItem, keyword);
                        currentItem.shelve = Next(tokens, ref i, keyword);
                        break;

                    case "changeset":
                    case "cs":
                        currentItem = GetItem(currentRep, currentItem, keyword);
                        string cs = Next(tokens, ref i, keyword);
                        long number;
                        if (!long.TryParse(cs, out number))
                            throw new CmException("INVALID_SELECTOR", "changeset " + cs);
                        if (currentItem.branch != null)
                            currentItem.branch.changeset = cs;
                        else
                            currentItem.changeset = cs;
                        break;

                    default:
                        throw new CmException("INVALID_SELECTOR", keyword);
                }
            }

            if (result.Selectors.Count == 0)
                throw new CmException("INVALID_SELECTOR", text ?? string.Empty);

            foreach (RepositorySelector rep in result.Selectors)
            {
                if (rep.items.Count == 0)
                    throw new CmException("INVALID_SELECTOR", rep.name);

                foreach (ItemSelector item in rep.items)
                {
                    if (item.branch == null && item.label == null &&
                        item.changeset == null && item.shelve == null)
                        throw new CmException("INVALID_SELECTOR", item.path);
                }
            }

            return result;
        }

        static string Next(List<string> tokens, ref int i, string keyword)
        {
            if (i >= tokens.Count)
                throw new CmException("INVALID_SELECTOR", keyword);

            return tokens[i++];
        }

        static void RequireRepository(RepositorySelector rep, string keyword)
        {
            if (rep == null)
                throw new CmException("INVALID_SELECTOR", keyword);
        }

        static ItemSelector GetItem(RepositorySelector rep, ItemSelector item, string keyword)
        {
            RequireRepository(rep, keyword);
            if (item != null)
                return item;

            // A rule without a path applies to the root.
            item = new ItemSelector("/");
            rep.items.Add(item);
            return item;
        }
    }

    /// <summary>Lexing and quoting of selector text.</summary>
    public static class SelectorText
    {
        public static string Quote(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        public static List<string> Tokenize(string text)
        {
            List<string> result = new List<string>();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }

                if (c == '"')
                {
                    StringBuilder sb = new StringBuilder();
                    i++;
                    while (i < text.Length && text[i] != '"')
                    {
                        if (text[i] == '\\' && i + 1 < text.Length)
                            i++;
                        sb.Append(text[i]);
                        i++;
                    }
                    if (i >= text.Length)
                        throw new CmException("INVALID_SELECTOR", text);
                    i++;
                    result.Add(sb.ToString());
                    continue;
                }

                int start = i;
                while (i < text.Length && !char.IsWhiteSpace(text[i]) && text[i] != '"')
                    i++;
                result.Add(text.Substring(start, i - start));
            }

            return result;
        }
    }
}

namespace Codice.Client.BaseCommands
{
    using Codice.CM.Common.Selectors;

    /// <summary>Builds selector text for the usual targets.</summary>
    public static class SelectorBuilder
    {
        public static string GetSelectorFromSmartBranch(RepositoryInfo repInfo, string branchName)
        {
            return Build(repInfo, new ItemSelector("/") { branch = new BranchSelector(branchName, null) });
        }

        public static string GetSelectorFromLabel(RepositoryInfo repInfo, string labelName)
        {
            return Build(repInfo, new ItemSelector("/") { label = labelName });
        }

        public static string GetSelectorFromBranchAndChangeset(
            RepositoryInfo repInfo, string branchName, string changesetId)
        {
            return Build(repInfo, new ItemSelector("/") { branch = new BranchSelector(branchName, changesetId) });
        }

        public static string GetSelectorFromShelve(RepositoryInfo repInfo, string shelveId)
        {
            return Build(repInfo, new ItemSelector("/") { shelve = shelveId });
        }

        public static string GetSelectorFromFile(string path)
        {
            if (!System.IO.File.Exists(path))
                throw new CmException("FILE_NOT_FOUND", path);

            return System.IO.File.ReadAllText(path);
        }

        public static string GetRepositoryName(RepositoryInfo repInfo)
        {
            if (repInfo == null)
                return string.Empty;

            if (string.IsNullOrEmpty(repInfo.Server))
                return repInfo.Name;

            return string.Format("{0}@{1}", repInfo.Name, repInfo.Server);
        }

        static string Build(RepositoryInfo repInfo, ItemSelector item)
        {
            WorkspaceSelector selector = new WorkspaceSelector();
            RepositorySelector rep = new RepositorySelector(GetRepositoryName(repInfo));
            rep.items.Add(item);
            selector.Selectors.Add(rep);
            return selector.ToString();
        }
    }

    /// <summary>Sets a new selector on a workspace and updates it.</summary>
    public class SetSelectorCmdImpl
    {
        public SetSelectorCmdImpl(ICmdNotifier notifier, IProgressNotifier progressNotifier)
        {
            mNotifier = notifier;
            mProgressNotifier = progressNotifier;
        }

        public IUpdateResult SetSelectorAndUpdate(
            WorkspaceInfo wkInfo,
            string formatString,
            XmlOutputConfig xmlConfig,
            string selector,
            UpdateFlags updateFlags,
            SetSelectorFlags setSelectorFlags,
            IRunMergeDuringUpdate mergeController,
            UpdateNotifier updateNotifier)
        {
            return WorkspaceLoader.Update(wkInfo, SelectorManager.ParseSelector(selector), null, false,
                formatString, xmlConfig, updateFlags, mNotifier, updateNotifier);
        }

        readonly ICmdNotifier mNotifier;
        readonly IProgressNotifier mProgressNotifier;
    }

    /// <summary>The target of a switch: a branch, a changeset, a label or a shelve.</summary>
    public class SwitchToSelectorEntry
    {
        protected SwitchToSelectorEntry()
        {
        }
    }

    public class SwitchToBranchSelectorEntry : SwitchToSelectorEntry
    {
        public SwitchToBranchSelectorEntry(RepositoryInfo repInfo, string branchName)
        {
            RepInfo = repInfo;
            BranchName = branchName;
        }

        public RepositoryInfo RepInfo { get; private set; }
        public string BranchName { get; private set; }
    }

    public class SwitchToChangesetSelectorEntry : SwitchToSelectorEntry
    {
        public SwitchToChangesetSelectorEntry(RepositoryInfo repInfo, string branchName, string changesetId)
        {
            RepInfo = repInfo;
            BranchName = branchName;
            ChangesetId = changesetId;
        }

        public RepositoryInfo RepInfo { get; private set; }
        public string BranchName { get; private set; }
        public string ChangesetId { get; private set; }
    }

    public class SwitchToLabelSelectorEntry : SwitchToSelectorEntry
    {
        public SwitchToLabelSelectorEntry(RepositoryInfo repInfo, string labelName)
        {
            RepInfo = repInfo;
            LabelName = labelName;
        }

        public RepositoryInfo RepInfo { get; private set; }
        public string LabelName { get; private set; }
    }

    /// <summary>Switches a workspace: sets the new selector and updates.</summary>
    public class SwitchToBranchCmdImpl
    {
        public SwitchToBranchCmdImpl(
            WorkspaceInfo wkInfo,
            string formatString,
            XmlOutputConfig xmlConfig,
            UpdateFlags updateFlags,
            SetSelectorFlags setSelectorFlags,
            IRunMergeDuringUpdate mergeController,
            ICmdNotifier notifier,
            UpdateNotifier updateNotifier,
            IProgressNotifier progressNotifier)
        {
            mWkInfo = wkInfo;
            mFormatString = formatString;
            mXmlConfig = xmlConfig;
            mUpdateFlags = updateFlags;
            mSetSelectorFlags = setSelectorFlags;
            mMergeController = mergeController;
            mNotifier = notifier;
            mUpdateNotifier = updateNotifier;
            mProgressNotifier = progressNotifier;
        }

        /// <summary>The selector text the workspace gets when it switches to the entry.</summary>
        public static string BuildNewSelector(WorkspaceInfo wkInfo, SwitchToSelectorEntry entry)
        {
            SwitchToBranchSelectorEntry branch = entry as SwitchToBranchSelectorEntry;
            if (branch != null)
                return SelectorBuilder.GetSelectorFromSmartBranch(branch.RepInfo, branch.BranchName);

            SwitchToChangesetSelectorEntry changeset = entry as SwitchToChangesetSelectorEntry;
            if (changeset != null)
                return SelectorBuilder.GetSelectorFromBranchAndChangeset(
                    changeset.RepInfo, changeset.BranchName, changeset.ChangesetId);

            SwitchToLabelSelectorEntry label = entry as SwitchToLabelSelectorEntry;
            if (label != null)
                return SelectorBuilder.GetSelectorFromLabel(label.RepInfo, label.LabelName);

            SwitchToShelveSelectorEntry shelve = entry as SwitchToShelveSelectorEntry;
            if (shelve != null)
                return SelectorBuilder.GetSelectorFromShelve(shelve.RepInfo, shelve.ShelveId);

            throw new CmClientException("SWITCH_OPERATION_NOT_SUPPORTED");
        }

        /// <summary>Pending changes left in the workspace stay: locally changed files are not overwritten.</summary>
        public IUpdateResult SetSelectorAndUpdate(string selector)
        {
            return WorkspaceLoader.Update(mWkInfo, SelectorManager.ParseSelector(selector), null, false,
                mFormatString, mXmlConfig, mUpdateFlags, mNotifier, mUpdateNotifier);
        }

        readonly WorkspaceInfo mWkInfo;
        readonly string mFormatString;
        readonly XmlOutputConfig mXmlConfig;
        readonly UpdateFlags mUpdateFlags;
        readonly SetSelectorFlags mSetSelectorFlags;
        readonly IRunMergeDuringUpdate mMergeController;
        readonly ICmdNotifier mNotifier;
        readonly UpdateNotifier mUpdateNotifier;
        readonly IProgressNotifier mProgressNotifier;
    }

    /// <summary>
    /// Computes the workspace configuration (working mode, object and repository) shown by
    /// status and checkselectorsyntax.
    /// </summary>
    public class WorkspaceConfigurationCalculator
    {
        public void Calculate(WorkspaceInfo wkInfo, bool bMachineReadable)
        {
            WorkspaceSelector selector = CmConnection.Get().GetSelectorHandler().GetSelector(wkInfo, false);
            if (selector == null)
                throw new CmException("MSG_NO_SELECTOR", wkInfo == null ? string.Empty : wkInfo.ClientPath);

            CalculateFromSelector(selector, bMachineReadable);
        }

        /// <summary>Takes the rule of the root path of the first repository.</summary>
        public void CalculateFromSelector(WorkspaceSelector selector, bool bMachineReadable)
        {
            mWorkingModeCode = string.Empty;
            mWorkingObject = string.Empty;
            mRepository = string.Empty;

            if (selector == null || selector.Selectors.Count == 0)
                return;

            RepositorySelector rep = selector.Selectors[0];
            mRepository = rep.name;

            ItemSelector item = rep.items.FirstOrDefault(i => i.path == "/") ?? rep.items.FirstOrDefault();
            if (item == null)
                return;

            if (item.branch != null)
            {
                if (!string.IsNullOrEmpty(item.branch.changeset))
                {
                    mWorkingModeCode = "CS";
                    mWorkingObject = item.branch.changeset;
                    return;
                }

                mWorkingModeCode = "BR";
                mWorkingObject = item.branch.name;
                return;
            }

            if (!string.IsNullOrEmpty(item.label))
            {
                mWorkingModeCode = "LB";
                mWorkingObject = item.label;
                return;
            }

            if (!string.IsNullOrEmpty(item.shelve))
            {
                mWorkingModeCode = "SH";
                mWorkingObject = item.shelve;
                return;
            }

            mWorkingModeCode = "CS";
            mWorkingObject = item.changeset;
        }

        /// <summary>"BR", "CS", "LB" or "SH".</summary>
        public string GetWorkingModeCode() { return mWorkingModeCode; }

        public string GetWorkingObject() { return mWorkingObject; }

        public string GetRepository() { return mRepository; }

        string mWorkingModeCode = string.Empty;
        string mWorkingObject = string.Empty;
        string mRepository = string.Empty;
    }
}
