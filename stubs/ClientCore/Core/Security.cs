// Stand-in for the vendor's client library: ACLs, permissions, secured paths, access tokens, triggers and code reviews.
using Codice.Client.Common;

namespace Codice.CM.Common
{
    /// <summary>Permission bits of an ACL entry.</summary>
    [Flags]
    public enum Permissions : long
    {
        None = 0,
        Read = 1L << 0,
        Checkin = 1L << 1,
        Checkout = 1L << 2,
        Add = 1L << 3,
        Rm = 1L << 4,
        Move = 1L << 5,
        Merge = 1L << 6,
        Diff = 1L << 7,
        Change = 1L << 8,
        MkBranch = 1L << 9,
        RmBranch = 1L << 10,
        MkLabel = 1L << 11,
        RmLabel = 1L << 12,
        ApplyLabel = 1L << 13,
        MkChildBranch = 1L << 14,
        MkTopBranch = 1L << 15,
        MkAttribute = 1L << 16,
        RmAttribute = 1L << 17,
        ApplyAttr = 1L << 18,
        MkRepository = 1L << 19,
        RmRepository = 1L << 20,
        Rename = 1L << 21,
        RmChangeset = 1L << 22,
        ChangeComment = 1L << 23,
        ChangeAcl = 1L << 24,
        ViewAcl = 1L << 25,
        Owner = 1L << 26,
        AddTrigger = 1L << 27,
        RmTrigger = 1L << 28,
        ChangeTrigger = 1L << 29,
        ViewTriggers = 1L << 30,
        AdvancedQuery = 1L << 31,
        MkSecuredPath = 1L << 32,
        RmSecuredPath = 1L << 33,
        ReplicateRead = 1L << 34,
        ReplicateWrite = 1L << 35,
        UndoChange = 1L << 36,
        Lock = 1L << 37,
        ChangeSelector = 1L << 38,
        ConfigureRepServer = 1L << 39,
        UseRepServer = 1L << 40,
        All = (1L << 41) - 1,
    }

    /// <summary>The four permission sets of one ACL entry.</summary>
    public class AclPermissions
    {
        public Permissions Granted { get; set; }
        public Permissions Denied { get; set; }
        public Permissions OverrideGranted { get; set; }
        public Permissions OverrideDenied { get; set; }
    }

    /// <summary>The permissions of one user or group in an ACL.</summary>
    public class AclEntry
    {
        public SEID Seid { get; set; }
        public AclPermissions Perm { get; set; } = new AclPermissions();

        public AclEntry() { }

        public AclEntry(SEID seid, AclPermissions perm)
        {
            Seid = seid;
            Perm = perm;
        }
    }

    /// <summary>An object's ACL, its entries and the ACLs it inherits from.</summary>
    public class AclInfo
    {
        public long AclId { get; set; }
        public ObjectInfo CreatorObject { get; set; }
        public AclEntry[] Entries { get; set; } = new AclEntry[0];
        public AclInfo[] Inheritance { get; set; } = new AclInfo[0];
    }

    /// <summary>Printable name of the user or group of an ACL entry.</summary>
    public static class AclSeidName
    {
        public static string GetPrintableSeidName(string server, SEID seid)
        {
            if (seid == null)
                return string.Empty;
            string name = null;
            try
            {
                UserInfo.Get().TryGetNameFromSeidOnServer(server, seid, out name);
            }
            catch (Exception)
            {
                name = null;
            }
            if (string.IsNullOrEmpty(name))
                name = seid.Data ?? string.Empty;
            return seid.IsGroup ? name + " (group)" : name;
        }
    }

    public class AccessTokenInfo
    {
        public Guid Id { get; set; }
        public string Description { get; set; }
        public SEID Owner { get; set; }
        public DateTime UtcTimeStamp { get; set; }
        public DateTime ExpirationUtcTimeStamp { get; set; }
        public DateTime LastUseUtcTimeStamp { get; set; }
    }

    public enum EnumTriggerType
    {
        checkin,
        checkout,
        add,
        undocheckout,
        update,
        mkbranch,
        rmbranch,
        rnbranch,
        mklabel,
        rmlabel,
        rnlabel,
        mkrep,
        rmrep,
        rnrep,
        mkworkspace,
        rmworkspace,
        setselector,
        chattvalue,
        clientcheckin,
        clientcheckout,
        merge,
        security,
    }

    public enum EnumTriggerEventType
    {
        before,
        after,
    }

    public static class TriggerEventTypeHint
    {
        public const string BEFORE = "before";
        public const string AFTER = "after";
    }

    /// <summary>A trigger of a server: runs the script at Path when the typed event happens.</summary>
    public class TriggerInfo
    {
        public int Position { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public SEID Owner { get; set; }
        public string Filter { get; set; }
        public EnumTriggerType Type { get; set; }
        public EnumTriggerEventType EventType { get; set; }
    }

    /// <summary>Reads "before-checkin" / "after-mkbranch" style trigger types.</summary>
    public static class TriggerTypeParser
    {
        public static bool Parse(string text, out EnumTriggerType type, out EnumTriggerEventType eventType)
        {
            type = default(EnumTriggerType);
            eventType = default(EnumTriggerEventType);
            if (string.IsNullOrEmpty(text))
                return false;

            int dash = text.IndexOf('-');
            if (dash <= 0 || dash == text.Length - 1)
                return false;

            string eventText = text.Substring(0, dash).Trim();
            string typeText = text.Substring(dash + 1).Trim();

            if (int.TryParse(eventText, out _) || int.TryParse(typeText, out _))
                return false;

            return Enum.TryParse(eventText, true, out eventType)
                && Enum.IsDefined(typeof(EnumTriggerEventType), eventType)
                && Enum.TryParse(typeText, true, out type)
                && Enum.IsDefined(typeof(EnumTriggerType), type);
        }

        public static string ToString(EnumTriggerType type, EnumTriggerEventType eventType)
        {
            return eventType.ToString().ToLowerInvariant() + "-" + type.ToString().ToLowerInvariant();
        }
    }

    public enum CodeReviewStatus
    {
        UnderReview = 0,
        Reviewed = 1,
        ReworkRequired = 2,
    }

    public class ReviewInfo : RepObjectInfo
    {
        public string Title { get; set; }
        public CodeReviewStatus Status { get; set; }
        public SEID Assignee { get; set; }
        /// <summary>"branch" or "changeset".</summary>
        public string TargetType { get; set; }
        /// <summary>Spec of the reviewed object.</summary>
        public string Target { get; set; }
        public long TargetId { get; set; } = -1;
    }
}

namespace Codice.Client.BaseCommands.Acl
{
    using Codice.CM.Common;
    using Codice.Client.Commands;

    /// <summary>A secured path: a repository path ("path:/src[#tag]"), optionally restricted to some branches.</summary>
    public class SecuredPathSpec : RepObjectSpec
    {
        public string Path { get; set; }
        public string Tag { get; set; }
        public long[] branches;

        public override string ToString()
        {
            return "path:" + Path + (string.IsNullOrEmpty(Tag) ? string.Empty : "#" + Tag) + RepSuffixText();
        }

        string RepSuffixText() { return repSpec == null ? string.Empty : "@" + repSpec.ToString(); }
    }

    /// <summary>An object spec plus the server that holds the object.</summary>
    public class ExtendedObjSpec
    {
        public ObjectSpec ObjSpec { get; set; }
        public string Server { get; set; }

        public ExtendedObjSpec() { }

        public ExtendedObjSpec(ObjectSpec objSpec, string server)
        {
            ObjSpec = objSpec;
            Server = server;
        }
    }

    /// <summary>The ACL options of the acl command.</summary>
    public class AclParams
    {
        public string User { get; set; }
        public string Group { get; set; }
        public string Allowed { get; set; }
        public string Denied { get; set; }
        public string OverrideAllowed { get; set; }
        public string OverrideDenied { get; set; }
        public string Cut { get; set; }
        public string CutAndPaste { get; set; }
        public string Branches { get; set; }
        public bool Delete { get; set; }

        public AclParams() { }

        public AclParams(ICmdNotifier notifier, CommandLineArguments cla)
        {
            User = First(cla, "--user", "-user");
            Group = First(cla, "--group", "-group");
            Allowed = First(cla, "-allowed", "--allowed");
            Denied = First(cla, "-denied", "--denied");
            OverrideAllowed = First(cla, "-overrideallowed", "--overrideallowed");
            OverrideDenied = First(cla, "-overridedenied", "--overridedenied");
            Cut = First(cla, "-cut", "--cut");
            CutAndPaste = First(cla, "-cutncpy", "--cutncpy");
            Branches = First(cla, "--branches", "-branches");
            Delete = cla.ContainsOption("--delete") || cla.ContainsOption("-delete");
        }

        static string First(CommandLineArguments cla, params string[] names)
        {
            foreach (string name in names)
            {
                string value = cla[name];
                if (value != null)
                    return value;
            }
            return null;
        }

        /// <summary>Parses a comma-separated list of permission names ("+read,checkin" style signs ignored); unknown names throw.</summary>
        public static Permissions ParsePermissions(string list)
        {
            Permissions result = Permissions.None;
            if (string.IsNullOrEmpty(list))
                return result;
            foreach (string raw in list.Split(','))
            {
                string name = raw.Trim().TrimStart('+', '-');
                if (name.Length == 0)
                    continue;
                Permissions perm;
                if (!Enum.TryParse(name, true, out perm))
                    throw new CmClientException("ACL_INVALID_PERMISSION", name);
                result |= perm;
            }
            return result;
        }
    }

    /// <summary>Sets and inherits ACLs on the server.</summary>
    public class AclCmdImpl
    {
        readonly ICmdNotifier mNotifier;

        public AclCmdImpl(ICmdNotifier notifier)
        {
            mNotifier = notifier;
        }

        public void SetPermissionsToObject(ObjectInfo objectInfo, string server, AclParams aclParams)
        {
            new Codice.Client.Common.Store.SecurityHandler(server).SetAcl(objectInfo, aclParams);
        }

        public void InheritFrom(string server, ObjectInfo objectFrom, ObjectInfo inheritanceObj)
        {
            new Codice.Client.Common.Store.SecurityHandler(server).InheritFrom(objectFrom, inheritanceObj);
        }
    }

    /// <summary>Parses the object specs the ACL commands take and finds their objects.</summary>
    public static class AclSpecHelper
    {
        static readonly string[] SECURED_PATH_PREFIXES = { "path:", "securedpath:" };

        /// <summary>
        /// Parses an ACL object spec: "repserver:server", "rep:name@server", "path:/dir[#tag][@rep]",
        /// or any repository object/revision spec; the server is the one the spec names, else the
        /// current repository's.
        /// </summary>
        public static ExtendedObjSpec GetExtendedObjectSpec(
            RepositoryInfo currentRep, string spec, IUnityOrgResolver unityOrgResolver)
        {
            string defaultServer = SpecParser.GetDefaultServerFor(currentRep);
            string text = spec == null ? string.Empty : spec.Trim();
            string rest;

            ObjectSpec objSpec;
            if (SpecParser.TryStripPrefix(text, SECURED_PATH_PREFIXES, out rest))
            {
                objSpec = ParseSecuredPath(rest, defaultServer, unityOrgResolver);
            }
            else
            {
                objSpec = SpecParser.ParseObjectSpec(text, defaultServer, unityOrgResolver);
            }

            if (objSpec == null)
                throw new CmClientException("INCORRECTSPEC", spec);

            return new ExtendedObjSpec(objSpec, GetServer(objSpec, currentRep, defaultServer));
        }

        static SecuredPathSpec ParseSecuredPath(string text, string defaultServer, IUnityOrgResolver unityOrgResolver)
        {
            string body = text;
            RepositorySpec repSpec = null;
            int at = text.IndexOf('@');
            if (at >= 0)
            {
                body = text.Substring(0, at);
                repSpec = SpecParser.ParseRepositorySpec(false, text.Substring(at + 1), defaultServer, unityOrgResolver);
                if (repSpec == null)
                    return null;
            }
            string path = body;
            string tag = null;
            int hash = body.IndexOf('#');
            if (hash >= 0)
            {
                path = body.Substring(0, hash);
                tag = body.Substring(hash + 1);
            }
            path = path.Trim().Replace('\\', '/');
            if (path.Length == 0)
                return null;
            if (!path.StartsWith("/"))
                path = "/" + path;
            return new SecuredPathSpec { Path = path, Tag = tag, repSpec = repSpec };
        }

        static string GetServer(ObjectSpec objSpec, RepositoryInfo currentRep, string defaultServer)
        {
            ServerObjectSpec serverSpec = objSpec as ServerObjectSpec;
            if (serverSpec != null)
                return serverSpec.server;
            RepObjectSpec repObjSpec = objSpec as RepObjectSpec;
            if (repObjSpec != null && repObjSpec.repSpec != null)
                return repObjSpec.repSpec.Server;
            BaseRevSpec revSpec = objSpec as BaseRevSpec;
            if (revSpec != null && revSpec.repSpec != null)
                return revSpec.repSpec.Server;
            return currentRep != null ? currentRep.Server : defaultServer;
        }

        /// <summary>The server, repository, branch, label or secured path named (null for a secured path not created yet).</summary>
        public static ObjectInfo GetObjectInfo(RepositoryInfo currentRep, ObjectSpec objSpec)
        {
            ServerObjectSpec serverSpec = objSpec as ServerObjectSpec;
            if (serverSpec != null)
            {
                return new ServerObjectInfo
                {
                    Server = serverSpec.server,
                    Owner = Codice.Client.Common.Store.ServerStore.For(serverSpec.server).LoadSecurity().ServerOwner,
                };
            }

            RepObjectSpec repObjSpec = objSpec as RepObjectSpec;
            if (repObjSpec == null)
                throw new CmClientException("INCORRECTSPEC", objSpec.ToString());

            RepositoryInfo repInfo = GetRepository(currentRep, repObjSpec.repSpec);

            if (objSpec is RepositoryObjectSpec)
                return Codice.Client.Common.Store.SecurityHandler.ToObjectInfo(repInfo);

            BranchNameSpec branchSpec = objSpec as BranchNameSpec;
            if (branchSpec != null)
            {
                BranchInfo branch = Codice.Client.Common.Store.ServerStore.For(repInfo.Server)
                    .LoadRepository(repInfo).FindBranch(branchSpec.brName);
                if (branch == null)
                    throw new CmException("BRANCH_DOESNOTEXIST", branchSpec.brName);
                return branch;
            }

            MarkerSpec labelSpec = objSpec as MarkerSpec;
            if (labelSpec != null)
            {
                MarkerInfo label = Codice.Client.Common.Store.ServerStore.For(repInfo.Server)
                    .LoadRepository(repInfo).FindLabel(labelSpec.markerName);
                if (label == null)
                    throw new CmException("LABEL_DOESNTEXIST", labelSpec.markerName);
                return label;
            }

            SecuredPathSpec pathSpec = objSpec as SecuredPathSpec;
            if (pathSpec != null)
            {
                return Codice.Client.Common.Store.SecurityHandler.FindSecuredPath(
                    Codice.Client.Common.Store.ServerStore.For(repInfo.Server).LoadSecurity(),
                    repInfo.Id, pathSpec.Path, pathSpec.branches ?? new long[0]);
            }

            throw new CmClientException("INCORRECTSPEC", objSpec.ToString());
        }

        static RepositoryInfo GetRepository(RepositoryInfo currentRep, RepositorySpec repSpec)
        {
            if (repSpec == null)
            {
                if (currentRep == null)
                    throw new CmException("ISNOT_WK", Environment.CurrentDirectory);
                return currentRep;
            }

            RepositoryInfo result = new SpecResolver().GetRepInfo(repSpec);
            if (result == null)
                throw new CmException("REP_NOT_FOUND", repSpec.ToString());
            return result;
        }

        public static ObjectInfo GetObjectInfo(
            RepositoryInfo currentRep, string spec, IUnityOrgResolver unityOrgResolver)
        {
            ExtendedObjSpec extended = GetExtendedObjectSpec(currentRep, spec, unityOrgResolver);
            return GetObjectInfo(currentRep, extended.ObjSpec);
        }

        public static long[] TranslateBranchNamesToIds(
            RepositoryInfo currentRep, RepositorySpec repSpec, string[] branchNames, IUnityOrgResolver unityOrgResolver)
        {
            return Codice.Client.Common.Store.SecurityHandler.GetBranchIds(GetRepository(currentRep, repSpec), branchNames);
        }
    }
}
