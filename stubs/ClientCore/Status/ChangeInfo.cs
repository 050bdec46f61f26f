// Stand-in for the vendor's client library: pending changes (ChangeInfo), their local data, type helpers and status results.
namespace Codice.Client.BaseCommands
{
    using Codice.Client.Commands.Xlinks;

    /// <summary>Data the disk gives about a changed item.</summary>
    public class LocalItemInfo
    {
        public DateTime LastModifiedUtc { get; set; }

        public long Size { get; set; }

        public bool IsMissing { get; set; }
    }

    /// <summary>One pending change of a workspace.</summary>
    public class ChangeInfo
    {
        /// <summary>Full path of the item on disk.</summary>
        public string Path { get; set; }

        /// <summary>Full path of the item before it was moved (moves only).</summary>
        public string OldPath { get; set; }

        public ChangeTypes ChangeTypes { get; set; }

        public bool IsDirectory { get; set; }

        /// <summary>Fraction (0..1) of content that matches, for moves detected locally.</summary>
        public double SimilarityPerUnit { get; set; }

        public RevisionInfo RevInfo { get; set; }

        public LocalItemInfo LocalInfo { get; set; } = new LocalItemInfo();

        public MountPointWithPath Mount { get; set; }

        public bool IsXlink { get; set; }

        public ClientXlink ClientXLink { get; set; }

        public string GetFullPath()
        {
            return Path;
        }

        public bool Is(ChangeTypes type)
        {
            return ChangeTypesOperator.ContainsAny(ChangeTypes, type);
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", WorkspaceStatusConstants.GetShortTypesStr(ChangeTypes), Path);
        }
    }

    /// <summary>Helpers over ChangeTypes flag sets.</summary>
    public static class ChangeTypesOperator
    {
        public static bool IsEmpty(ChangeTypes types)
        {
            return types == ChangeTypes.None;
        }

        public static bool ContainsAny(ChangeTypes types, ChangeTypes match)
        {
            return (types & match) != ChangeTypes.None;
        }

        public static ChangeTypes Add(ChangeTypes types, ChangeTypes toAdd)
        {
            return types | toAdd;
        }

        public static ChangeTypes Remove(ChangeTypes types, ChangeTypes toRemove)
        {
            return types & ~toRemove;
        }
    }

    /// <summary>
    /// One line of the workspace status header (e.g. the loaded changeset and its repository).
    /// Serialized as-is by the XML status printer.
    /// </summary>
    [Serializable]
    public class WorkspaceStatus
    {
        public WorkspaceStatus()
        {
        }

        public WorkspaceStatus(string type, string spec, string repSpec)
        {
            Type = type;
            Spec = spec;
            RepSpec = repSpec;
        }

        /// <summary>Kind of the loaded object: "cs", "br", "lb" or "sh".</summary>
        public string Type;

        /// <summary>The object, e.g. "cs:12" or "br:/main".</summary>
        public string Spec;

        /// <summary>The repository, e.g. "default@localhost:8087".</summary>
        public string RepSpec;

        public override string ToString()
        {
            if (string.IsNullOrEmpty(RepSpec))
                return Spec ?? string.Empty;

            return string.Format("{0}@{1}", Spec, RepSpec);
        }
    }

    /// <summary>Pending changes found by a workspace status search.</summary>
    public class WorkspaceStatusResult : WorkspaceStatus
    {
        public WorkspaceStatusResult()
        {
            Changes = new List<ChangeInfo>();
        }

        public WorkspaceStatusResult(IList<ChangeInfo> changes)
        {
            Changes = changes ?? new List<ChangeInfo>();
        }

        [System.Xml.Serialization.XmlIgnore]
        public IList<ChangeInfo> Changes { get; set; }

        /// <summary>Milliseconds the search took (for the performance hints).</summary>
        [System.Xml.Serialization.XmlIgnore]
        public long ElapsedMilliseconds { get; set; }
    }
}
