// Stand-in for the vendor's client library: object specs ("br:/main@rep@server", "cs:5", "lb:L", "sh:3", revision specs) and repository specs.
using Newtonsoft.Json;

namespace Codice.CM.Common
{
    /// <summary>Base of every parsed object spec.</summary>
    public class ObjectSpec
    {
    }

    /// <summary>A spec of an object that lives in a repository; repSpec is null when the text named none.</summary>
    public class RepObjectSpec : ObjectSpec
    {
        public RepositorySpec repSpec;

        protected string RepSuffix()
        {
            return repSpec == null ? string.Empty : "@" + repSpec.ToString();
        }
    }

    /// <summary>A repository on a server: "name@server".</summary>
    public class RepositorySpec : ObjectSpec
    {
        public static readonly RepositorySpec Empty = new RepositorySpec();

        public string Name { get; set; }
        public string Server { get; set; }

        public RepositorySpec() { }

        public RepositorySpec(string name, string server)
        {
            Name = name;
            Server = server;
        }

        public static RepositorySpec BuildFromNameAndResolvedServer(string name, string server)
        {
            return new RepositorySpec(name, server);
        }

        public bool EqualsToRepInfo(RepositoryInfo repInfo)
        {
            if (repInfo == null)
                return false;
            return string.Equals(Name, repInfo.Name, StringComparison.Ordinal)
                && SameServer(Server, repInfo.Server);
        }

        public string ToDisplayString()
        {
            if (string.IsNullOrEmpty(Server))
                return Name ?? string.Empty;
            return (Name ?? string.Empty) + "@" + ResolveServer.ToDisplayString(Server);
        }

        public override string ToString()
        {
            if (string.IsNullOrEmpty(Server))
                return Name ?? string.Empty;
            return (Name ?? string.Empty) + "@" + Server;
        }

        public bool Equals(RepositorySpec other)
        {
            if (ReferenceEquals(other, null))
                return false;
            return string.Equals(Name, other.Name, StringComparison.Ordinal) && SameServer(Server, other.Server);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as RepositorySpec);
        }

        public override int GetHashCode()
        {
            return (Name ?? string.Empty).GetHashCode() ^ (Server ?? string.Empty).ToLowerInvariant().GetHashCode();
        }

        internal static bool SameServer(string a, string b)
        {
            return string.Equals(a ?? string.Empty, b ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }
    }

    public class ChangesetSpec : RepObjectSpec
    {
        public long csNumber = -1;

        public override string ToString() { return "cs:" + csNumber + RepSuffix(); }
    }

    public class MarkerSpec : RepObjectSpec
    {
        public string markerName;

        public override string ToString() { return "lb:" + markerName + RepSuffix(); }
    }

    /// <summary>A branch given by its full name ("/main/task").</summary>
    public class BranchNameSpec : Codice.Client.Common.BranchSpec
    {
        public string brName;

        public BranchNameSpec() { }
        public BranchNameSpec(string brName, RepositorySpec repSpec) { this.brName = brName; this.repSpec = repSpec; }

        public override string GetPrintableName() { return brName; }
        public override string ToString() { return "br:" + brName + RepSuffix(); }
    }

    /// <summary>A repository given as an object ("rep:name@server"), e.g. for ACLs.</summary>
    public class RepositoryObjectSpec : RepObjectSpec
    {
        public override string ToString() { return "rep:" + (repSpec == null ? string.Empty : repSpec.ToString()); }
    }

    /// <summary>A whole server given as an object ("repserver:server"), e.g. for ACLs.</summary>
    public class ServerObjectSpec : ObjectSpec
    {
        public string server;

        public override string ToString() { return "repserver:" + server; }
    }

    /// <summary>Base of the revision specs.</summary>
    public class BaseRevSpec : ObjectSpec
    {
        public RepositorySpec repSpec;

        protected string RepSuffix()
        {
            return repSpec == null ? string.Empty : "@" + repSpec.ToString();
        }
    }

    /// <summary>A revision given by item id plus changeset, branch or label.</summary>
    public class RevSpec : BaseRevSpec
    {
        public long itemId = -1;
        public long changesetNumber = -1;
        public string brName;
        public string lbName;

        public override string ToString()
        {
            string sel = !string.IsNullOrEmpty(brName) ? "br:" + brName
                : !string.IsNullOrEmpty(lbName) ? "lb:" + lbName
                : "cs:" + changesetNumber;
            return "itemid:" + itemId + "#" + sel + RepSuffix();
        }
    }

    /// <summary>A revision given by a path.</summary>
    public class PathBasedRevSpec : BaseRevSpec
    {
        public string path;
        public string brName;
        public string lbName;
        /// <summary>Changeset number as typed; null when not given.</summary>
        public string csNumber;
        /// <summary>Shelve number as typed; null when not given.</summary>
        public string shNumber;

        protected string SelectorSuffix()
        {
            if (!string.IsNullOrEmpty(brName)) return "#br:" + brName;
            if (!string.IsNullOrEmpty(lbName)) return "#lb:" + lbName;
            if (!string.IsNullOrEmpty(csNumber)) return "#cs:" + csNumber;
            if (!string.IsNullOrEmpty(shNumber)) return "#sh:" + shNumber;
            return string.Empty;
        }
    }

    /// <summary>A revision given by a workspace (disk) path: "file.txt#cs:5".</summary>
    public class PathUserRevSpec : PathBasedRevSpec
    {
        public override string ToString() { return path + SelectorSuffix() + RepSuffix(); }
    }

    /// <summary>A revision given by a repository path: "serverpath:/a#br:/main@rep@server".</summary>
    public class ServerPathRevSpec : PathBasedRevSpec
    {
        public override string ToString() { return "serverpath:" + path + SelectorSuffix() + RepSuffix(); }
    }

    /// <summary>A revision given by its id: "revid:12@rep@server".</summary>
    public class RevIdUserRevSpec : BaseRevSpec
    {
        public long revId = -1;

        public override string ToString() { return "revid:" + revId + RepSuffix(); }
    }
}

namespace Codice.Client.Common
{
    using Codice.CM.Common;

    /// <summary>A branch spec; the parser produces a BranchNameSpec.</summary>
    public class BranchSpec : RepObjectSpec
    {
        public virtual string GetPrintableName() { return ToString(); }
    }

    public interface IObjectSpecResolver
    {
        ObjectInfo GetObjectInfoFromSpec(ObjectSpec spec);
    }

    /// <summary>Resolves specs against the store of the server they name (or of the default repository).</summary>
    public partial class SpecResolver : IObjectSpecResolver
    {
        readonly RepositoryInfo mDefaultRep;

        public SpecResolver() { }

        public SpecResolver(RepositoryInfo defaultRep)
        {
            mDefaultRep = defaultRep;
        }

        /// <summary>Revision contents are given as stored (no end-of-line or encoding conversion).</summary>
        public bool RawMode { get; set; }

        /// <summary>The shelve (a changeset with a negative number) the spec names; null when none.</summary>
        public ChangesetInfo ResolveShelveSpec(ShelveSpec shelveSpec)
        {
            RepositoryInfo repInfo = GetRepInfo(shelveSpec.repSpec, true);
            return Codice.Client.Common.Store.StoreMerge.Load(repInfo).FindChangesetOrShelve(-shelveSpec.shNumber);
        }

        /// <summary>Null when the server has no such repository; no spec names the default repository.</summary>
        public RepositoryInfo GetRepInfo(RepositorySpec repSpec)
        {
            return repSpec == null ? mDefaultRep : RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);
        }

        public RepositoryInfo GetRepInfo(RepositorySpec repSpec, bool bThrowIfNotFound)
        {
            RepositoryInfo result = GetRepInfo(repSpec);

            if (result == null && bThrowIfNotFound)
                throw new CmException("REP_NOT_FOUND", repSpec == null ? string.Empty : repSpec.ToString());

            return result;
        }
    }

    /// <summary>Finds the repository a repository spec names.</summary>
    public class RepositorySpecResolverProvider
    {
        static readonly RepositorySpecResolverProvider mInstance = new RepositorySpecResolverProvider();

        public static RepositorySpecResolverProvider Get() { return mInstance; }

        /// <summary>Null when the spec names no repository of its server (the configured one when it names none).</summary>
        public RepositoryInfo GetRepInfo(RepositorySpec repSpec)
        {
            if (repSpec == null || string.IsNullOrEmpty(repSpec.Name))
                return null;

            return Codice.Client.Common.Store.ServerStore.For(repSpec.Server).FindRepository(repSpec.Name);
        }
    }
}

namespace Codice.Client.Common.Specs.Generators
{
    using Codice.CM.Common;

    public static class RepositorySpecGenerator
    {
        /// <summary>
        /// Parses "rep:name[@server]" (or "name[@server]" unless bPrefixMandatory); a missing server
        /// is taken from defaultServer. Null when the text is not a repository spec.
        /// </summary>
        public static RepositorySpec Parse(
            bool bPrefixMandatory, string spec, string defaultServer, IUnityOrgResolver unityOrgResolver)
        {
            return SpecParser.ParseRepositorySpec(bPrefixMandatory, spec, defaultServer, unityOrgResolver);
        }
    }
}
