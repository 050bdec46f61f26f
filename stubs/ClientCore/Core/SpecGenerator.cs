// Stand-in for the vendor's client library: the text parser of object specs (SpecGenerator) and its helpers.
using Codice.Client.Common;

namespace Codice.CM.Common
{
    /// <summary>
    /// Turns spec text into spec objects. Each Gen method returns null when the text is not a spec
    /// of its kind; bPrefixMandatory asks for the kind prefix ("br:", "cs:", "lb:", "rep:", "rev:"...).
    /// The repository part "@rep[@server]" is optional: without it repSpec stays null.
    /// </summary>
    public class SpecGenerator
    {
        readonly RepositoryInfo mDefaultRep;

        public SpecGenerator() { }

        public SpecGenerator(RepositoryInfo defaultRep)
        {
            mDefaultRep = defaultRep;
        }

        string DefaultServer
        {
            get { return SpecParser.GetDefaultServer(mDefaultRep); }
        }

        public RepositorySpec GenRepositorySpec(bool bPrefixMandatory, string spec, IUnityOrgResolver unityOrgResolver)
        {
            return SpecParser.ParseRepositorySpec(bPrefixMandatory, spec, DefaultServer, unityOrgResolver);
        }

        /// <summary>Without a repository part the spec names the default repository, if one was given.</summary>
        public ChangesetSpec GenChangesetSpec(bool bPrefixMandatory, string spec, IUnityOrgResolver unityOrgResolver)
        {
            ChangesetSpec result = SpecParser.ParseChangesetSpec(bPrefixMandatory, spec, DefaultServer, unityOrgResolver);

            if (result != null && result.repSpec == null && mDefaultRep != null)
                result.repSpec = mDefaultRep.GetRepSpec();

            return result;
        }

        /// <summary>Without a repository part the spec names the default repository, if one was given.</summary>
        public MarkerSpec GenMarkerSpec(bool bPrefixMandatory, string spec, IUnityOrgResolver unityOrgResolver)
        {
            MarkerSpec result = SpecParser.ParseMarkerSpec(bPrefixMandatory, spec, DefaultServer, unityOrgResolver);

            if (result != null && result.repSpec == null && mDefaultRep != null)
                result.repSpec = mDefaultRep.GetRepSpec();

            return result;
        }

        /// <summary>Without a repository part the spec names the default repository, if one was given.</summary>
        public BranchSpec GenBranchSpec(bool bPrefixMandatory, string spec, IUnityOrgResolver unityOrgResolver)
        {
            BranchSpec result = SpecParser.ParseBranchSpec(bPrefixMandatory, spec, DefaultServer, unityOrgResolver);

            if (result != null && result.repSpec == null && mDefaultRep != null)
                result.repSpec = mDefaultRep.GetRepSpec();

            return result;
        }

        public ShelveSpec GenShelveSpec(bool bPrefixMandatory, string spec, IUnityOrgResolver unityOrgResolver)
        {
            return SpecParser.ParseShelveSpec(bPrefixMandatory, spec, DefaultServer, unityOrgResolver);
        }

        public BaseRevSpec GenRevSpec(bool bPrefixMandatory, string spec, IUnityOrgResolver unityOrgResolver)
        {
            return SpecParser.ParseRevSpec(bPrefixMandatory, spec, DefaultServer, unityOrgResolver);
        }

        /// <summary>A changeset, shelve, label or branch spec (prefix required), in that order; null otherwise.</summary>
        public RepObjectSpec GetRepObjectSpec(string spec, IUnityOrgResolver unityOrgResolver)
        {
            return SpecParser.ParseRepObjectSpec(spec, DefaultServer, unityOrgResolver);
        }

        /// <summary>The spec text that names the object on the server (needs the store for the repository part).</summary>
        public string GetSpecFromObjectInfo(
            string server, ObjectInfo objectInfo, WorkspaceInfo wkInfo, IUnityOrgResolver unityOrgResolver)
        {
            if (objectInfo is ServerObjectInfo)
                return "repserver:" + ((ServerObjectInfo)objectInfo).Server;

            RepObjectInfo repObject = (RepObjectInfo)objectInfo;
            RepositoryInfo repInfo = Codice.Client.Common.Store.ServerStore.For(server)
                .GetRepositories().First(r => r.Id == repObject.RepId);
            string repPart = "@" + repInfo.GetRepSpec();

            if (objectInfo is RepositoryObjectInfo)
                return "rep:" + repInfo.GetRepSpec();
            if (objectInfo is BranchInfo)
                return "br:" + ((BranchInfo)objectInfo).Name + repPart;
            if (objectInfo is MarkerInfo)
                return "lb:" + ((MarkerInfo)objectInfo).Name + repPart;
            if (objectInfo is SecuredPathInfo)
                return "path:" + ((SecuredPathInfo)objectInfo).Path + repPart;
            if (objectInfo is ChangesetInfo)
                return "cs:" + ((ChangesetInfo)objectInfo).ChangesetId + repPart;
            return "revid:" + objectInfo.Id + repPart;
        }

        /// <summary>Always throws: the spec text could not be used.</summary>
        public void ExceptIncorrectSpec(string spec)
        {
            throw new CmClientException("INCORRECTSPEC", spec);
        }
    }

    /// <summary>The pure text work behind SpecGenerator.</summary>
    public static class SpecParser
    {
        static readonly string[] REP_PREFIXES = { "rep:", "repository:" };
        static readonly string[] CS_PREFIXES = { "cs:", "changeset:" };
        static readonly string[] LB_PREFIXES = { "lb:", "label:", "marker:" };
        static readonly string[] BR_PREFIXES = { "br:", "branch:" };
        static readonly string[] SH_PREFIXES = { "sh:", "shelve:", "shelveset:" };
        static readonly string[] REV_PREFIXES = { "rev:", "revision:" };
        static readonly string[] SERVER_PREFIXES = { "repserver:", "server:" };

        public static string GetDefaultServerFor(RepositoryInfo defaultRep)
        {
            return GetDefaultServer(defaultRep);
        }

        internal static string GetDefaultServer(RepositoryInfo defaultRep)
        {
            if (defaultRep != null && !string.IsNullOrEmpty(defaultRep.Server))
                return defaultRep.Server;
            try
            {
                return ClientConfig.Get().GetWorkspaceServer();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Removes one of the prefixes (case-insensitive); false when none is there.</summary>
        public static bool TryStripPrefix(string text, string[] prefixes, out string rest)
        {
            foreach (string prefix in prefixes)
            {
                if (text.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    rest = text.Substring(prefix.Length);
                    return true;
                }
            }
            rest = text;
            return false;
        }

        /// <summary>True when the text begins with "word:" where word is a known kind (so it is a spec of another kind).</summary>
        static bool HasAnyKnownPrefix(string text)
        {
            string rest;
            return TryStripPrefix(text, REP_PREFIXES, out rest)
                || TryStripPrefix(text, CS_PREFIXES, out rest)
                || TryStripPrefix(text, LB_PREFIXES, out rest)
                || TryStripPrefix(text, BR_PREFIXES, out rest)
                || TryStripPrefix(text, SH_PREFIXES, out rest)
                || TryStripPrefix(text, REV_PREFIXES, out rest)
                || TryStripPrefix(text, SERVER_PREFIXES, out rest)
                || text.StartsWith("revid:", StringComparison.OrdinalIgnoreCase)
                || text.StartsWith("itemid:", StringComparison.OrdinalIgnoreCase)
                || text.StartsWith("serverpath:", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Splits "object@rep[@server]" at the first '@'; repPart is null when there is none.</summary>
        static void SplitRep(string text, out string objectPart, out string repPart)
        {
            int at = text.IndexOf('@');
            if (at < 0)
            {
                objectPart = text;
                repPart = null;
                return;
            }
            objectPart = text.Substring(0, at);
            repPart = text.Substring(at + 1);
        }

        /// <summary>"name[@server]" into a RepositorySpec; null when the name is empty.</summary>
        static RepositorySpec BuildRepSpec(string repPart, string defaultServer, IUnityOrgResolver unityOrgResolver)
        {
            if (repPart == null)
                return null;
            string name = repPart;
            string server = null;
            int at = repPart.IndexOf('@');
            if (at >= 0)
            {
                name = repPart.Substring(0, at);
                server = repPart.Substring(at + 1);
            }
            name = name.Trim();
            if (name.Length == 0)
                return null;
            if (string.IsNullOrEmpty(server))
                server = defaultServer;
            else
                server = ResolveServer.FromUserInput(server, unityOrgResolver);
            return RepositorySpec.BuildFromNameAndResolvedServer(name, server);
        }

        /// <summary>Parses the repository part of a spec; false when it is there but malformed.</summary>
        static bool TryBuildRepSpec(string repPart, string defaultServer, IUnityOrgResolver unityOrgResolver, out RepositorySpec repSpec)
        {
            repSpec = BuildRepSpec(repPart, defaultServer, unityOrgResolver);
            return repPart == null || repSpec != null;
        }

        public static RepositorySpec ParseRepositorySpec(
            bool bPrefixMandatory, string spec, string defaultServer, IUnityOrgResolver unityOrgResolver)
        {
            if (string.IsNullOrWhiteSpace(spec))
                return null;
            string text = spec.Trim();
            string rest;
            if (!TryStripPrefix(text, REP_PREFIXES, out rest))
            {
                if (bPrefixMandatory || HasAnyKnownPrefix(text))
                    return null;
            }
            string name = rest;
            int at = rest.IndexOf('@');
            if (at >= 0)
                name = rest.Substring(0, at);
            if (name.Trim().Length == 0 || name.IndexOfAny(new[] { ':', '#', '/', '\\' }) >= 0)
                return null;
            return BuildRepSpec(rest, defaultServer, unityOrgResolver);
        }

        public static ChangesetSpec ParseChangesetSpec(
            bool bPrefixMandatory, string spec, string defaultServer, IUnityOrgResolver unityOrgResolver)
        {
            string objectPart;
            RepositorySpec repSpec;
            if (!TrySplitKind(spec, CS_PREFIXES, bPrefixMandatory, defaultServer, unityOrgResolver, out objectPart, out repSpec))
                return null;
            long number;
            if (!long.TryParse(objectPart.Trim(), out number))
                return null;
            return new ChangesetSpec { csNumber = number, repSpec = repSpec };
        }

        public static ShelveSpec ParseShelveSpec(
            bool bPrefixMandatory, string spec, string defaultServer, IUnityOrgResolver unityOrgResolver)
        {
            string objectPart;
            RepositorySpec repSpec;
            if (!TrySplitKind(spec, SH_PREFIXES, bPrefixMandatory, defaultServer, unityOrgResolver, out objectPart, out repSpec))
                return null;
            long number;
            if (!long.TryParse(objectPart.Trim(), out number))
                return null;
            return new ShelveSpec { shNumber = Math.Abs(number), repSpec = repSpec };
        }

        public static MarkerSpec ParseMarkerSpec(
            bool bPrefixMandatory, string spec, string defaultServer, IUnityOrgResolver unityOrgResolver)
        {
            string objectPart;
            RepositorySpec repSpec;
            if (!TrySplitKind(spec, LB_PREFIXES, bPrefixMandatory, defaultServer, unityOrgResolver, out objectPart, out repSpec))
                return null;
            string name = objectPart.Trim();
            if (name.Length == 0)
                return null;
            return new MarkerSpec { markerName = name, repSpec = repSpec };
        }

        public static BranchNameSpec ParseBranchSpec(
            bool bPrefixMandatory, string spec, string defaultServer, IUnityOrgResolver unityOrgResolver)
        {
            string objectPart;
            RepositorySpec repSpec;
            if (!TrySplitKind(spec, BR_PREFIXES, bPrefixMandatory, defaultServer, unityOrgResolver, out objectPart, out repSpec))
                return null;
            string name = NormalizeBranchName(objectPart);
            if (name == null)
                return null;
            return new BranchNameSpec(name, repSpec);
        }

        /// <summary>"main/task" and "/main/task/" become "/main/task"; null for an empty name.</summary>
        public static string NormalizeBranchName(string name)
        {
            if (name == null)
                return null;
            string result = name.Trim().Replace('\\', '/');
            while (result.Length > 1 && result.EndsWith("/"))
                result = result.Substring(0, result.Length - 1);
            if (result.Length == 0 || result == "/")
                return null;
            if (!result.StartsWith("/"))
                result = "/" + result;
            return result;
        }

        /// <summary>
        /// Strips the kind prefix (required when bPrefixMandatory; text with another kind's prefix is
        /// refused) and splits off the repository part.
        /// </summary>
        static bool TrySplitKind(
            string spec, string[] prefixes, bool bPrefixMandatory, string defaultServer,
            IUnityOrgResolver unityOrgResolver, out string objectPart, out RepositorySpec repSpec)
        {
            objectPart = null;
            repSpec = null;
            if (string.IsNullOrWhiteSpace(spec))
                return false;
            string text = spec.Trim();
            string rest;
            if (!TryStripPrefix(text, prefixes, out rest))
            {
                if (bPrefixMandatory || HasAnyKnownPrefix(text))
                    return false;
            }
            string repPart;
            SplitRep(rest, out objectPart, out repPart);
            if (objectPart.Trim().Length == 0)
                return false;
            return TryBuildRepSpec(repPart, defaultServer, unityOrgResolver, out repSpec);
        }

        public static RepObjectSpec ParseRepObjectSpec(string spec, string defaultServer, IUnityOrgResolver unityOrgResolver)
        {
            RepObjectSpec result = ParseChangesetSpec(true, spec, defaultServer, unityOrgResolver);
            if (result != null) return result;
            result = ParseShelveSpec(true, spec, defaultServer, unityOrgResolver);
            if (result != null) return result;
            result = ParseMarkerSpec(true, spec, defaultServer, unityOrgResolver);
            if (result != null) return result;
            return ParseBranchSpec(true, spec, defaultServer, unityOrgResolver);
        }

        public static ObjectSpec ParseObjectSpec(string spec, string defaultServer, IUnityOrgResolver unityOrgResolver)
        {
            if (string.IsNullOrWhiteSpace(spec))
                return null;
            string text = spec.Trim();
            string rest;
            if (TryStripPrefix(text, SERVER_PREFIXES, out rest))
            {
                if (rest.Trim().Length == 0)
                    return null;
                return new ServerObjectSpec { server = ResolveServer.FromUserInput(rest, unityOrgResolver) };
            }
            if (TryStripPrefix(text, REP_PREFIXES, out rest))
            {
                RepositorySpec repSpec = ParseRepositorySpec(true, text, defaultServer, unityOrgResolver);
                return repSpec == null ? null : new RepositoryObjectSpec { repSpec = repSpec };
            }
            ObjectSpec result = ParseRepObjectSpec(text, defaultServer, unityOrgResolver);
            if (result != null)
                return result;
            return ParseRevSpec(true, text, defaultServer, unityOrgResolver);
        }

        /// <summary>
        /// Revision specs: "revid:N[@rep]", "itemid:N#cs:M[@rep]", "serverpath:/a[#br:/main][@rep]",
        /// "path[#cs:5][@rep]" (a workspace path), each optionally after "rev:".
        /// </summary>
        public static BaseRevSpec ParseRevSpec(
            bool bPrefixMandatory, string spec, string defaultServer, IUnityOrgResolver unityOrgResolver)
        {
            if (string.IsNullOrWhiteSpace(spec))
                return null;
            string text = spec.Trim();
            string rest;
            bool bHasRevPrefix = TryStripPrefix(text, REV_PREFIXES, out rest);
            text = rest;

            if (text.StartsWith("revid:", StringComparison.OrdinalIgnoreCase))
                return ParseRevIdSpec(text.Substring("revid:".Length), defaultServer, unityOrgResolver);

            if (text.StartsWith("itemid:", StringComparison.OrdinalIgnoreCase))
                return ParseItemIdSpec(text.Substring("itemid:".Length), defaultServer, unityOrgResolver);

            if (text.StartsWith("serverpath:", StringComparison.OrdinalIgnoreCase))
            {
                ServerPathRevSpec serverPathSpec = new ServerPathRevSpec();
                if (!FillPathSpec(serverPathSpec, text.Substring("serverpath:".Length), defaultServer, unityOrgResolver))
                    return null;
                if (!serverPathSpec.path.StartsWith("/"))
                    serverPathSpec.path = "/" + serverPathSpec.path;
                return serverPathSpec;
            }

            if (bPrefixMandatory && !bHasRevPrefix)
                return null;

            if (!bHasRevPrefix && HasAnyKnownPrefix(text))
                return null;

            PathUserRevSpec pathSpec = new PathUserRevSpec();
            if (!FillPathSpec(pathSpec, text, defaultServer, unityOrgResolver))
                return null;
            return pathSpec;
        }

        static BaseRevSpec ParseRevIdSpec(string text, string defaultServer, IUnityOrgResolver unityOrgResolver)
        {
            string objectPart, repPart;
            SplitRep(text, out objectPart, out repPart);
            long revId;
            if (!long.TryParse(objectPart.Trim(), out revId))
                return null;
            RepositorySpec repSpec;
            if (!TryBuildRepSpec(repPart, defaultServer, unityOrgResolver, out repSpec))
                return null;
            return new RevIdUserRevSpec { revId = revId, repSpec = repSpec };
        }

        static BaseRevSpec ParseItemIdSpec(string text, string defaultServer, IUnityOrgResolver unityOrgResolver)
        {
            int hash = text.IndexOf('#');
            string idPart = hash < 0 ? text : text.Substring(0, hash);
            string selectorPart = hash < 0 ? null : text.Substring(hash + 1);

            RevSpec result = new RevSpec();
            string repPart = null;
            string idText;
            SplitRep(idPart, out idText, out repPart);
            long itemId;
            if (!long.TryParse(idText.Trim(), out itemId))
                return null;
            result.itemId = itemId;

            if (selectorPart != null)
            {
                string brName, lbName, csNumber, shNumber;
                if (!ParseSelector(selectorPart, defaultServer, unityOrgResolver,
                        out brName, out lbName, out csNumber, out shNumber, out result.repSpec))
                    return null;
                result.brName = brName;
                result.lbName = lbName;
                if (csNumber != null)
                    result.changesetNumber = long.Parse(csNumber);
                if (shNumber != null)
                    result.changesetNumber = -Math.Abs(long.Parse(shNumber));
                return result;
            }

            RepositorySpec repSpec;
            if (!TryBuildRepSpec(repPart, defaultServer, unityOrgResolver, out repSpec))
                return null;
            result.repSpec = repSpec;
            return result;
        }

        /// <summary>"path[#selector[@rep]]" into the fields of a path spec.</summary>
        static bool FillPathSpec(PathBasedRevSpec spec, string text, string defaultServer, IUnityOrgResolver unityOrgResolver)
        {
            int hash = text.IndexOf('#');
            string path = hash < 0 ? text : text.Substring(0, hash);
            if (path.Trim().Length == 0)
                return false;
            spec.path = path.Trim();
            if (hash < 0)
                return true;

            string brName, lbName, csNumber, shNumber;
            RepositorySpec repSpec;
            if (!ParseSelector(text.Substring(hash + 1), defaultServer, unityOrgResolver,
                    out brName, out lbName, out csNumber, out shNumber, out repSpec))
                return false;
            spec.brName = brName;
            spec.lbName = lbName;
            spec.csNumber = csNumber;
            spec.shNumber = shNumber;
            spec.repSpec = repSpec;
            return true;
        }

        /// <summary>The part after '#': "br:/main", "lb:L", "cs:5", "sh:2" or a bare changeset number, with an optional "@rep[@server]".</summary>
        static bool ParseSelector(
            string text, string defaultServer, IUnityOrgResolver unityOrgResolver,
            out string brName, out string lbName, out string csNumber, out string shNumber, out RepositorySpec repSpec)
        {
            brName = null;
            lbName = null;
            csNumber = null;
            shNumber = null;
            repSpec = null;

            string value;
            if (TryStripPrefix(text.Trim(), BR_PREFIXES, out value))
            {
                BranchNameSpec br = ParseBranchSpec(false, value, defaultServer, unityOrgResolver);
                if (br == null) return false;
                brName = br.brName;
                repSpec = br.repSpec;
                return true;
            }
            if (TryStripPrefix(text.Trim(), LB_PREFIXES, out value))
            {
                MarkerSpec lb = ParseMarkerSpec(false, value, defaultServer, unityOrgResolver);
                if (lb == null) return false;
                lbName = lb.markerName;
                repSpec = lb.repSpec;
                return true;
            }
            if (TryStripPrefix(text.Trim(), SH_PREFIXES, out value))
            {
                ShelveSpec sh = ParseShelveSpec(false, value, defaultServer, unityOrgResolver);
                if (sh == null) return false;
                shNumber = sh.shNumber.ToString();
                repSpec = sh.repSpec;
                return true;
            }
            ChangesetSpec cs = ParseChangesetSpec(false, text, defaultServer, unityOrgResolver);
            if (cs == null) return false;
            csNumber = cs.csNumber.ToString();
            repSpec = cs.repSpec;
            return true;
        }
    }
}
