// Stand-in for the vendor's client library: repository objects (repositories, workspaces, branches, changesets, labels, revisions) and their ids.
using Newtonsoft.Json;

namespace Codice.CM.Common
{
    /// <summary>Id of a repository on its server.</summary>
    public struct RepId : IEquatable<RepId>
    {
        public long id;
        public long moduleId;

        public RepId(long id) { this.id = id; moduleId = 0; }
        public RepId(long id, long moduleId) { this.id = id; this.moduleId = moduleId; }

        public static implicit operator long(RepId repId) { return repId.id; }
        public static implicit operator RepId(long id) { return new RepId(id); }

        public bool Equals(RepId other) { return id == other.id && moduleId == other.moduleId; }
        public override bool Equals(object obj) { return obj is RepId && Equals((RepId)obj); }
        public override int GetHashCode() { return id.GetHashCode() ^ (moduleId.GetHashCode() << 7); }
        public static bool operator ==(RepId a, RepId b) { return a.Equals(b); }
        public static bool operator !=(RepId a, RepId b) { return !a.Equals(b); }
        public override string ToString() { return id.ToString(); }
    }

    /// <summary>Security id of a user or a group.</summary>
    public class SEID
    {
        public string Data { get; set; }
        public bool IsGroup { get; set; }
        public string Password { get; set; }

        public SEID() { }
        public SEID(string data, bool isGroup) { Data = data; IsGroup = isGroup; }
        public SEID(string data, bool isGroup, string password) { Data = data; IsGroup = isGroup; Password = password; }

        public override bool Equals(object obj)
        {
            SEID other = obj as SEID;
            if (other == null) return false;
            return other.IsGroup == IsGroup && string.Equals(other.Data, Data, StringComparison.Ordinal);
        }

        public override int GetHashCode() { return (Data ?? string.Empty).GetHashCode() ^ (IsGroup ? 1 : 0); }
        public override string ToString() { return Data ?? string.Empty; }
    }

    /// <summary>Base of every object the server stores.</summary>
    public class ObjectInfo
    {
        public long Id { get; set; }
        [JsonIgnore] public long ObjId { get { return Id; } set { Id = value; } }
        public Guid GUID { get; set; }
        public SEID Owner { get; set; }
        public string Comment { get; set; }
        public DateTime UtcTimeStamp { get; set; }

        [JsonIgnore]
        public DateTime LocalTimeStamp
        {
            get { return UtcTimeStamp.Kind == DateTimeKind.Local ? UtcTimeStamp : DateTime.SpecifyKind(UtcTimeStamp, DateTimeKind.Utc).ToLocalTime(); }
            set { UtcTimeStamp = value.ToUniversalTime(); }
        }
    }

    /// <summary>An object that lives inside one repository.</summary>
    public class RepObjectInfo : ObjectInfo
    {
        public RepId RepId { get; set; }
    }

    public class BranchInfo : RepObjectInfo
    {
        public string Name { get; set; }
        [JsonIgnore] public string BranchName { get { return Name; } set { Name = value; } }
        [JsonIgnore] public long BranchId { get { return Id; } set { Id = value; } }
        /// <summary>Id of the parent branch; -1 for a top-level branch.</summary>
        public long ParentBranch { get; set; } = -1;
        /// <summary>Head changeset number.</summary>
        public long Changeset { get; set; } = -1;
        /// <summary>Changeset the branch started from.</summary>
        public long BaseChangeset { get; set; } = -1;
        public bool IsHidden { get; set; }

        public override string ToString() { return Name; }
    }

    public class ChangesetInfo : RepObjectInfo
    {
        public const long INVALID_ID = -1;

        /// <summary>Changeset number in its repository; negative for shelves.</summary>
        public long ChangesetId { get; set; } = INVALID_ID;
        public long ParentId { get; set; } = INVALID_ID;
        public long BranchId { get; set; } = -1;
        public long RootRevisionId { get; set; } = -1;

        public override string ToString() { return ChangesetId.ToString(); }
    }

    public class MarkerInfo : RepObjectInfo
    {
        public const long INVALID_ID = -1;

        public string Name { get; set; }
        public long Changeset { get; set; } = INVALID_ID;
        public long BranchId { get; set; } = -1;

        public override string ToString() { return Name; }
    }

    public class MarkerExtendedInfo : MarkerInfo
    {
        public string BranchName { get; set; }
    }

    public enum EnumRevisionType
    {
        EnumRevisionType_Directory = 0,
        enDirectory = EnumRevisionType_Directory,
        enDir = EnumRevisionType_Directory,
        Directory = EnumRevisionType_Directory,
        Dir = EnumRevisionType_Directory,

        EnumRevisionType_Text = 1,
        enText = EnumRevisionType_Text,
        Text = EnumRevisionType_Text,
        Txt = EnumRevisionType_Text,

        EnumRevisionType_Binary = 2,
        enBinary = EnumRevisionType_Binary,
        Binary = EnumRevisionType_Binary,
        Bin = EnumRevisionType_Binary,

        EnumRevisionType_Symlink = 3,
        enSymlink = EnumRevisionType_Symlink,
        Symlink = EnumRevisionType_Symlink,
    }

    public class RevisionInfo : RepObjectInfo
    {
        public long ItemId { get; set; } = -1;
        /// <summary>Parent revision id; -1 for the first revision of an item.</summary>
        public long ParentId { get; set; } = -1;
        public long BranchId { get; set; } = -1;
        /// <summary>Changeset number; -1 for a local (checked-out) revision.</summary>
        public long Changeset { get; set; } = -1;
        public EnumRevisionType Type { get; set; }
        public long Size { get; set; }
        public string Hash { get; set; }
        public bool CheckedOut { get; set; }
        public string SymlinkTarget { get; set; }

        public string ChangesetToString()
        {
            return Changeset == -1 ? "CO" : Changeset.ToString();
        }
    }

    public enum MergeChangeType
    {
        Merge,
        Cherrypicking,
        CherryPicking = Cherrypicking,
        IntervalCherrypick,
        SubtractiveMerge,
        SubtractiveCherrypick = SubtractiveMerge,
        IntervalSubtractive,
    }

    public enum RepositoryType
    {
        Default,
        FastImport,
    }

    public class RepositoryInfo
    {
        public RepId Id { get; set; }
        public string Name { get; set; }
        public string Server { get; set; }
        public Guid GUID { get; set; }
        public SEID Owner { get; set; }
        public RepositoryType Type { get; set; }
        public DateTime UtcTimeStamp { get; set; }

        public RepositoryInfo() { }

        public RepositoryInfo(RepId id, string name, string server)
        {
            Id = id;
            Name = name;
            Server = server;
        }

        public RepositorySpec GetRepSpec()
        {
            return RepositorySpec.BuildFromNameAndResolvedServer(Name, Server);
        }

        public void SetExplicitResolvedServer(string server)
        {
            Server = server;
        }

        public override bool Equals(object obj)
        {
            RepositoryInfo other = obj as RepositoryInfo;
            if (ReferenceEquals(other, null))
                return false;
            if (!string.Equals(Server ?? string.Empty, other.Server ?? string.Empty, StringComparison.OrdinalIgnoreCase))
                return false;
            if (Id.id != 0 && other.Id.id != 0)
                return Id == other.Id;
            return string.Equals(Name, other.Name, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return (Server ?? string.Empty).ToLowerInvariant().GetHashCode();
        }

        public static bool operator ==(RepositoryInfo a, RepositoryInfo b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
            return a.Equals(b);
        }

        public static bool operator !=(RepositoryInfo a, RepositoryInfo b) { return !(a == b); }

        public override string ToString() { return GetRepSpec().ToString(); }
    }

    public class WorkspaceInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string ClientPath { get; set; }
        public string ClientMachine { get; set; }
        public bool IsDynamic { get; set; }

        public WorkspaceInfo() { }

        public WorkspaceInfo(string name, string clientPath)
        {
            Name = name;
            ClientPath = clientPath;
        }

        public override bool Equals(object obj)
        {
            WorkspaceInfo other = obj as WorkspaceInfo;
            if (other == null) return false;
            if (Id != Guid.Empty && other.Id != Guid.Empty)
                return Id == other.Id;
            return string.Equals(Name, other.Name) && string.Equals(ClientPath, other.ClientPath);
        }

        public override int GetHashCode() { return Id.GetHashCode(); }
        public override string ToString() { return Name; }
    }
}
