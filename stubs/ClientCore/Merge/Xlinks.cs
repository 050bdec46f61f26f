// Stand-in for the vendor's client library: xlink helpers (target repository, readable description, expansion rules).
namespace Codice.Client.Common.Xlinks
{
    public class XlinkResolver
    {
        static readonly XlinkResolver mInstance = new XlinkResolver();

        public static XlinkResolver Get()
        {
            return mInstance;
        }

        /// <summary>
        /// The repository an xlink points to. A relative xlink (no server, or flagged relative)
        /// names a repository on the server of the repository that holds it.
        /// </summary>
        public RepositorySpec GetValidRepositorySpec(ClientXlink xlink, RepositorySpec parentRepSpec)
        {
            if (xlink == null)
                return null;

            RepositorySpec target = xlink.RepSpec;
            if (target == null)
                return parentRepSpec;

            if (parentRepSpec == null)
                return target;

            if (string.IsNullOrEmpty(target.Server) || xlink.RelativeServer)
                return RepositorySpec.BuildFromNameAndResolvedServer(target.Name, parentRepSpec.Server);

            return target;
        }
    }

    public class HumanReadableXlinkDataGenerator
    {
        public HumanReadableXlinkDataGenerator(IBranchResolver branchResolver)
        {
            mBranchResolver = branchResolver;
        }

        /// <summary>e.g. "cs:12@lib@localhost:8087 (writable)".</summary>
        public string GetXlinkData(RepositorySpec parentRepSpec, ClientXlink xlink)
        {
            if (xlink == null)
                return string.Empty;

            RepositorySpec target = XlinkResolver.Get().GetValidRepositorySpec(xlink, parentRepSpec);

            StringBuilder result = new StringBuilder();
            result.Append("cs:").Append(xlink.ChangesetId);

            if (target != null)
                result.Append('@').Append(target.Name).Append('@').Append(target.Server);

            List<string> flags = new List<string>();
            if (xlink.RelativeServer || xlink.RelativeRepository)
                flags.Add("relative");
            if (xlink.Writable)
                flags.Add("writable");

            if (flags.Count > 0)
                result.Append(" (").Append(string.Join(", ", flags)).Append(')');

            return result.ToString();
        }

        readonly IBranchResolver mBranchResolver;
    }

    /// <summary>
    /// A writable-xlink expansion rule: when the parent repository works on SourceBranch, the
    /// xlinked repository works on DestinationBranch.
    /// </summary>
    public class XlinkExpansionRule
    {
        public RepositorySpec SourceRepSpec { get; set; }

        public string SourceBranch { get; set; }

        public RepositorySpec DestinationRepSpec { get; set; }

        public string DestinationBranch { get; set; }

        public override string ToString()
        {
            return SourceBranch + "-" + DestinationBranch;
        }
    }

    public class XlinkRulesParser
    {
        /// <summary>
        /// Each rule is "srcBranch-dstBranch", each side a branch name that starts with "/"
        /// (a "br:" prefix is accepted), e.g. "/main/task1-br:/main/task1". Null rules give null.
        /// </summary>
        public List<XlinkExpansionRule> GetExpansionRules(
            IList<string> rules,
            RepositorySpec parentRepSpec,
            RepositorySpec xlinkRepSpec,
            bool bThrowOnInvalidRule,
            IUnityOrgResolver unityOrgResolver)
        {
            if (rules == null)
                return null;

            List<XlinkExpansionRule> result = new List<XlinkExpansionRule>();

            foreach (string rule in rules)
            {
                XlinkExpansionRule parsed = ParseRule(rule, parentRepSpec, xlinkRepSpec);

                if (parsed == null)
                {
                    if (bThrowOnInvalidRule)
                        throw new CmClientException("INVALID_XLINK_EXPANSION_RULE", rule);
                    continue;
                }

                result.Add(parsed);
            }

            return result;
        }

        static XlinkExpansionRule ParseRule(
            string rule, RepositorySpec parentRepSpec, RepositorySpec xlinkRepSpec)
        {
            if (string.IsNullOrWhiteSpace(rule))
                return null;

            string text = rule.Trim();

            int separator = FindSeparator(text);
            if (separator <= 0 || separator >= text.Length - 1)
                return null;

            string src = StripBranchPrefix(text.Substring(0, separator));
            string dst = StripBranchPrefix(text.Substring(separator + 1));

            if (!src.StartsWith("/") || !dst.StartsWith("/"))
                return null;

            return new XlinkExpansionRule
            {
                SourceRepSpec = parentRepSpec,
                SourceBranch = src,
                DestinationRepSpec = xlinkRepSpec,
                DestinationBranch = dst
            };
        }

        static int FindSeparator(string text)
        {
            int index = text.IndexOf("-br:", StringComparison.Ordinal);
            if (index > 0)
                return index;

            return text.IndexOf("-/", StringComparison.Ordinal);
        }

        static string StripBranchPrefix(string branch)
        {
            string result = branch.Trim();
            if (result.StartsWith("br:", StringComparison.Ordinal))
                result = result.Substring(3);
            return result;
        }
    }
}
