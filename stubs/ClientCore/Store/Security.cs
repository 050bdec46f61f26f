// Stand-in for the vendor's client library: the security of a server (users and groups, owners, ACLs, secured paths, access tokens), kept in its server folder.
using System.IO;
using System.Security.Cryptography;
using Codice.Utils;

namespace Codice.CM.Common
{
    /// <summary>The server itself as an object with an owner and an ACL.</summary>
    public class ServerObjectInfo : ObjectInfo
    {
        public string Server { get; set; }
    }

    /// <summary>A repository as an object with an owner and an ACL.</summary>
    public class RepositoryObjectInfo : RepObjectInfo
    {
        public string Name { get; set; }
    }

    /// <summary>A path of a repository with an ACL of its own, on the given branches (none: on every branch).</summary>
    public class SecuredPathInfo : RepObjectInfo
    {
        public string Path { get; set; }
        public long[] Branches { get; set; } = new long[0];
    }

    /// <summary>What the licence server tells about the licence of a server.</summary>
    public class LicenseInfo
    {
        public string Edition { get; set; }
        public int LicensedUsers { get; set; }
        public DateTime ExpirationUtcDate { get; set; }
    }
}

namespace Codice.Client.Common.Store
{
    /// <summary>A user or group of users.json; a user without a password entry has the empty password.</summary>
    public class UserEntry
    {
        public string Name;
        public bool IsGroup;
        public string EncryptedPassword;
        public bool IsActive = true;
    }

    public class StoredAcl
    {
        public string Key;
        public long Id;
        public bool Cut;
        public List<ObjectInfo> InheritFrom = new List<ObjectInfo>();
        public List<AclEntry> Entries = new List<AclEntry>();
    }

    public class StoredAccessToken : AccessTokenInfo
    {
        public string EncryptedSecret;
    }

    /// <summary>security.json: server owner, ACLs, secured paths and access tokens.</summary>
    public class SecurityState
    {
        public long LastId;
        public SEID ServerOwner;
        public List<StoredAcl> Acls = new List<StoredAcl>();
        public List<SecuredPathInfo> SecuredPaths = new List<SecuredPathInfo>();
        public List<StoredAccessToken> AccessTokens = new List<StoredAccessToken>();
    }

    public partial class ServerStore
    {
        /// <summary>
        /// users.json, a plain list of users and groups; the first read seeds it with the system
        /// user and the configured user (with the configured password).
        /// </summary>
        public List<UserEntry> LoadUsers()
        {
            List<UserEntry> result = JsonStore.Read<List<UserEntry>>(Path.Combine(mFolder, "users.json"));
            if (result != null)
                return result;

            result = new List<UserEntry> { new UserEntry { Name = Environment.UserName } };
            string configured = UserInfo.Get().GetCurrentUserName();
            if (configured != Environment.UserName)
            {
                string password = UserInfo.GetPasswordFromSecurityConfig(
                    ClientConfig.Get().GetClientConfigData().SecurityConfig);
                result.Add(new UserEntry { Name = configured, EncryptedPassword = CryptoServices.GetEncryptedPassword(password) });
            }
            SaveUsers(result);
            return result;
        }

        public void SaveUsers(List<UserEntry> users)
        {
            JsonStore.Write(Path.Combine(mFolder, "users.json"), users);
        }

        public SecurityState LoadSecurity()
        {
            return JsonStore.Read<SecurityState>(Path.Combine(mFolder, "security.json"))
                ?? new SecurityState { ServerOwner = UserInfo.Get().GetCurrentSEID() };
        }

        public void SaveSecurity(SecurityState state)
        {
            JsonStore.Write(Path.Combine(mFolder, "security.json"), state);
        }

        public void SetRepositoryOwner(RepId repId, SEID owner)
        {
            ServerState state = LoadServer();
            state.Repositories.First(r => r.Id == repId).Owner = owner;
            SaveServer(state);
        }
    }

    /// <summary>
    /// The security of one server. Every object has an ACL (its id given the first time it is
    /// needed) that inherits from its parent: the server, then the repository, then the parent
    /// branch; -cut stops that, -inherit adds more sources.
    /// </summary>
    public class SecurityHandler : ISecurityHandler
    {
        public SecurityHandler(string server)
        {
            mServer = server;
            mStore = ServerStore.For(server);
        }

        public SEID GetSEIDFromName(string name, bool isGroup)
        {
            UserEntry entry = mStore.LoadUsers().FirstOrDefault(u => u.Name == name && u.IsGroup == isGroup);
            return entry == null ? null : new SEID(entry.Name, entry.IsGroup);
        }

        public List<UserEntry> GetUsersAndGroups()
        {
            return mStore.LoadUsers();
        }

        public void ActivateUser(SEID seid)
        {
            SetActive(seid, true);
        }

        /// <summary>A name the server does not know is recorded as a deactivated user.</summary>
        public void DeactivateUser(SEID seid)
        {
            SetActive(seid, false);
        }

        void SetActive(SEID seid, bool bActive)
        {
            List<UserEntry> users = mStore.LoadUsers();
            UserEntry entry = users.FirstOrDefault(u => !u.IsGroup && u.Name == seid.Data);
            if (entry == null)
            {
                if (bActive)
                    throw new CmException("SECURITY_USER_GROUP_UNKNOWN", seid.Data);
                entry = new UserEntry { Name = seid.Data };
                users.Add(entry);
            }
            entry.IsActive = bActive;
            mStore.SaveUsers(users);
        }

        /// <summary>
        /// Throws unless user is an active user of the server and password is its password or
        /// the secret of one of its access tokens.
        /// </summary>
        public void CheckCredentials(string user, string password)
        {
            UserEntry entry = mStore.LoadUsers().FirstOrDefault(u => !u.IsGroup && u.Name == user);
            if (entry == null)
                throw new CmException("SECURITY_USER_GROUP_UNKNOWN", user);
            if (!entry.IsActive)
                throw new CmException("USER_IS_DEACTIVATED", user);

            string stored = entry.EncryptedPassword == null
                ? string.Empty : CryptoServices.GetDecryptedPassword(entry.EncryptedPassword);
            if (stored != (password ?? string.Empty) && !mStore.LoadSecurity().AccessTokens.Any(t =>
                    t.Owner != null && t.Owner.Data == user &&
                    CryptoServices.GetDecryptedPassword(t.EncryptedSecret) == password))
                throw new CmException("WRONG_CREDENTIALS", user, mServer);
        }

        /// <summary>A user the list lacks gets an entry; its current password is then the configured one.</summary>
        public void ChangePassword(string user, string currentPassword, string newPassword)
        {
            List<UserEntry> users = mStore.LoadUsers();
            UserEntry entry = users.FirstOrDefault(u => !u.IsGroup && u.Name == user);
            string stored = entry != null
                ? CryptoServices.GetDecryptedPassword(entry.EncryptedPassword)
                : UserInfo.GetPasswordFromSecurityConfig(ClientConfig.Get().GetClientConfigData().SecurityConfig);

            if ((stored ?? string.Empty) != currentPassword)
                throw new CmException("WRONG_CURRENT_PASSWORD", user);

            if (entry == null)
            {
                entry = new UserEntry { Name = user };
                users.Add(entry);
            }
            entry.EncryptedPassword = CryptoServices.GetEncryptedPassword(newPassword);
            mStore.SaveUsers(users);
        }

        public LicenseInfo GetLicenseInfo()
        {
            // Every call throws LICENSE_REFUSED in this stub, whereas the real client library
            // returns the server's licence details: edition, licensed users and expiration date.
            throw new CmException("LICENSE_REFUSED", mServer);
        }

        public void CalculateAcl(ObjectInfo objectInfo, out AclInfo aclInfo, out AclEntry[] aclEntries, out bool bInherited)
        {
            SecurityState state = mStore.LoadSecurity();
            aclInfo = BuildAclInfo(state, objectInfo, new HashSet<string>());
            mStore.SaveSecurity(state);

            List<AclEntry> entries = new List<AclEntry>();
            CollectEntries(aclInfo, entries);
            aclEntries = entries.ToArray();
            bInherited = aclInfo.Inheritance.Length > 0;
        }

        public void SetAcl(ObjectInfo objectInfo, AclParams aclParams)
        {
            if (objectInfo == null)
                throw new CmException("OBJECT_NOT_FOUND");

            SecurityState state = mStore.LoadSecurity();
            StoredAcl acl = GetAcl(state, objectInfo);

            if (aclParams.CutAndPaste != null)
            {
                List<AclEntry> inherited = new List<AclEntry>();
                foreach (AclInfo parent in BuildAclInfo(state, objectInfo, new HashSet<string>()).Inheritance)
                    CollectEntries(parent, inherited);
                foreach (AclEntry entry in inherited)
                {
                    AclEntry own = GetEntry(acl, entry.Seid);
                    own.Perm.Granted |= entry.Perm.Granted;
                    own.Perm.Denied |= entry.Perm.Denied;
                    own.Perm.OverrideGranted |= entry.Perm.OverrideGranted;
                    own.Perm.OverrideDenied |= entry.Perm.OverrideDenied;
                }
            }
            if (aclParams.Cut != null || aclParams.CutAndPaste != null)
                acl.Cut = true;

            string name = aclParams.User ?? aclParams.Group;
            if (name == null && !acl.Cut)
                throw new CmException("ACL_NO_USER_OR_GROUP");

            if (name != null)
            {
                SEID seid = GetSEIDFromName(name, aclParams.User == null);
                if (seid == null)
                    throw new CmException("SECURITY_USER_GROUP_UNKNOWN", name);

                AclEntry entry = GetEntry(acl, seid);
                entry.Perm.Granted = Apply(entry.Perm.Granted, aclParams.Allowed);
                entry.Perm.Denied = Apply(entry.Perm.Denied, aclParams.Denied);
                entry.Perm.OverrideGranted = Apply(entry.Perm.OverrideGranted, aclParams.OverrideAllowed);
                entry.Perm.OverrideDenied = Apply(entry.Perm.OverrideDenied, aclParams.OverrideDenied);
                if (aclParams.Delete)
                    acl.Entries.Remove(entry);
            }
            mStore.SaveSecurity(state);
        }

        public void InheritFrom(ObjectInfo objectInfo, ObjectInfo source)
        {
            if (objectInfo == null || source == null)
                throw new CmException("OBJECT_NOT_FOUND");

            SecurityState state = mStore.LoadSecurity();
            StoredAcl acl = GetAcl(state, objectInfo);
            acl.InheritFrom.RemoveAll(o => GetKey(o) == GetKey(source));
            acl.InheritFrom.Add(source);
            mStore.SaveSecurity(state);
        }

        public void SetOwner(ObjectInfo objectInfo, SEID owner)
        {
            SecurityState state = mStore.LoadSecurity();
            if (objectInfo is ServerObjectInfo)
            {
                state.ServerOwner = owner;
            }
            else if (objectInfo is RepositoryObjectInfo)
            {
                mStore.SetRepositoryOwner(((RepositoryObjectInfo)objectInfo).RepId, owner);
            }
            else if (objectInfo is SecuredPathInfo)
            {
                state.SecuredPaths.First(s => s.Id == objectInfo.Id).Owner = owner;
            }
            else if (objectInfo is BranchInfo)
            {
                RepositoryInfo repInfo = GetRepository(((BranchInfo)objectInfo).RepId);
                RepositoryState repState = mStore.LoadRepository(repInfo);
                repState.Branches.First(b => b.Id == objectInfo.Id).Owner = owner;
                mStore.SaveRepository(repInfo, repState);
            }
            else if (objectInfo is MarkerInfo)
            {
                RepositoryInfo repInfo = GetRepository(((MarkerInfo)objectInfo).RepId);
                RepositoryState repState = mStore.LoadRepository(repInfo);
                repState.Labels.First(l => l.Id == objectInfo.Id).Owner = owner;
                mStore.SaveRepository(repInfo, repState);
            }
            else
            {
                throw new CmException("OBJECT_NOT_FOUND");
            }
            mStore.SaveSecurity(state);
        }

        public ObjectInfo GetSecuredPath(RepositoryInfo repInfo, string path, string[] branches)
        {
            return FindSecuredPath(mStore.LoadSecurity(), repInfo.Id, path, GetBranchIds(repInfo, branches));
        }

        public ObjectInfo CreateSecuredPath(RepositoryInfo repInfo, string path, string[] branches)
        {
            SecurityState state = mStore.LoadSecurity();
            SecuredPathInfo result = new SecuredPathInfo
            {
                Id = ++state.LastId,
                RepId = repInfo.Id,
                Path = path,
                Branches = GetBranchIds(repInfo, branches),
                GUID = Guid.NewGuid(),
                Owner = UserInfo.Get().GetCurrentSEID(),
                UtcTimeStamp = DateTime.UtcNow,
            };
            state.SecuredPaths.Add(result);
            mStore.SaveSecurity(state);
            return result;
        }

        public void DeleteSecuredPath(RepositoryInfo repInfo, string path, string[] branches)
        {
            SecurityState state = mStore.LoadSecurity();
            SecuredPathInfo securedPath = FindSecuredPath(state, repInfo.Id, path, GetBranchIds(repInfo, branches));
            if (securedPath == null)
                throw new CmException("SECURED_PATH_NOT_FOUND", path);

            state.SecuredPaths.Remove(securedPath);
            state.Acls.RemoveAll(a => a.Key == GetKey(securedPath));
            mStore.SaveSecurity(state);
        }

        public static SecuredPathInfo FindSecuredPath(SecurityState state, RepId repId, string path, long[] branchIds)
        {
            return state.SecuredPaths.FirstOrDefault(s => s.RepId == repId && s.Path == path
                && s.Branches.OrderBy(b => b).SequenceEqual(branchIds.OrderBy(b => b)));
        }

        /// <summary>Ids of the named branches ("/main", "main" or "br:/main").</summary>
        public static long[] GetBranchIds(RepositoryInfo repInfo, IEnumerable<string> branchNames)
        {
            RepositoryState repState = ServerStore.For(repInfo.Server).LoadRepository(repInfo);
            return branchNames.Select(name =>
            {
                string text = name.StartsWith("br:", StringComparison.OrdinalIgnoreCase) ? name.Substring(3) : name;
                BranchInfo branch = repState.FindBranch(SpecParser.NormalizeBranchName(text) ?? text);
                if (branch == null)
                    throw new CmException("BRANCH_DOESNOTEXIST", name);
                return branch.Id;
            }).ToArray();
        }

        public List<AccessTokenInfo> GetAccessTokens()
        {
            SEID user = UserInfo.Get().GetCurrentSEID();
            return mStore.LoadSecurity().AccessTokens.Where(t => user.Equals(t.Owner)).Cast<AccessTokenInfo>().ToList();
        }

        /// <summary>A token of the current user, without expiration, not used yet.</summary>
        public AccessTokenInfo CreateAccessToken(string description)
        {
            SecurityState state = mStore.LoadSecurity();
            StoredAccessToken result = new StoredAccessToken
            {
                Id = Guid.NewGuid(),
                Description = description,
                Owner = UserInfo.Get().GetCurrentSEID(),
                UtcTimeStamp = DateTime.UtcNow,
                ExpirationUtcTimeStamp = DateTime.MaxValue,
                LastUseUtcTimeStamp = DateTime.MinValue,
                EncryptedSecret = CryptoServices.GetEncryptedPassword(
                    Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant()),
            };
            state.AccessTokens.Add(result);
            mStore.SaveSecurity(state);
            return result;
        }

        public SEID RevealAccessToken(Guid tokenId)
        {
            StoredAccessToken token = FindToken(mStore.LoadSecurity(), tokenId);
            return new SEID(token.Owner.Data, false, CryptoServices.GetDecryptedPassword(token.EncryptedSecret));
        }

        public void RevokeAccessToken(Guid tokenId)
        {
            SecurityState state = mStore.LoadSecurity();
            state.AccessTokens.Remove(FindToken(state, tokenId));
            mStore.SaveSecurity(state);
        }

        static StoredAccessToken FindToken(SecurityState state, Guid tokenId)
        {
            SEID user = UserInfo.Get().GetCurrentSEID();
            StoredAccessToken result = state.AccessTokens.FirstOrDefault(t => t.Id == tokenId && user.Equals(t.Owner));
            if (result == null)
                throw new CmException("ACCESS_TOKEN_NOT_FOUND", tokenId.ToString());
            return result;
        }

        AclInfo BuildAclInfo(SecurityState state, ObjectInfo objectInfo, HashSet<string> visited)
        {
            StoredAcl acl = GetAcl(state, objectInfo);
            visited.Add(acl.Key);

            List<ObjectInfo> sources = new List<ObjectInfo>(acl.InheritFrom);
            ObjectInfo parent = acl.Cut ? null : GetParent(state, objectInfo);
            if (parent != null)
                sources.Insert(0, parent);

            AclInfo result = new AclInfo
            {
                AclId = acl.Id,
                CreatorObject = objectInfo,
                Entries = acl.Entries.ToArray(),
                Inheritance = sources.Where(s => !visited.Contains(GetKey(s)))
                    .Select(s => BuildAclInfo(state, s, new HashSet<string>(visited))).ToArray(),
            };
            return result;
        }

        static void CollectEntries(AclInfo aclInfo, List<AclEntry> result)
        {
            result.AddRange(aclInfo.Entries);
            foreach (AclInfo inherited in aclInfo.Inheritance)
                CollectEntries(inherited, result);
        }

        ObjectInfo GetParent(SecurityState state, ObjectInfo objectInfo)
        {
            if (objectInfo is ServerObjectInfo)
                return null;
            if (objectInfo is RepositoryObjectInfo)
                return new ServerObjectInfo { Server = mServer, Owner = state.ServerOwner };

            RepositoryInfo repInfo = GetRepository(((RepObjectInfo)objectInfo).RepId);
            BranchInfo branch = objectInfo as BranchInfo;
            if (branch != null && branch.ParentBranch >= 0)
            {
                BranchInfo parent = mStore.LoadRepository(repInfo).Branches.FirstOrDefault(b => b.Id == branch.ParentBranch);
                if (parent != null)
                    return parent;
            }
            return ToObjectInfo(repInfo);
        }

        public static RepositoryObjectInfo ToObjectInfo(RepositoryInfo repInfo)
        {
            return new RepositoryObjectInfo
            {
                Id = repInfo.Id.id,
                RepId = repInfo.Id,
                Name = repInfo.Name,
                GUID = repInfo.GUID,
                Owner = repInfo.Owner,
                UtcTimeStamp = repInfo.UtcTimeStamp,
            };
        }

        RepositoryInfo GetRepository(RepId repId)
        {
            RepositoryInfo result = mStore.GetRepositories().FirstOrDefault(r => r.Id == repId);
            if (result == null)
                throw new CmException("REP_NOT_FOUND", repId.ToString());
            return result;
        }

        static StoredAcl GetAcl(SecurityState state, ObjectInfo objectInfo)
        {
            string key = GetKey(objectInfo);
            StoredAcl result = state.Acls.FirstOrDefault(a => a.Key == key);
            if (result == null)
            {
                result = new StoredAcl { Key = key, Id = ++state.LastId };
                state.Acls.Add(result);
            }
            return result;
        }

        static AclEntry GetEntry(StoredAcl acl, SEID seid)
        {
            AclEntry result = acl.Entries.FirstOrDefault(e => seid.Equals(e.Seid));
            if (result == null)
            {
                result = new AclEntry(new SEID(seid.Data, seid.IsGroup), new AclPermissions());
                acl.Entries.Add(result);
            }
            return result;
        }

        /// <summary>"read,+checkin,-rm": names with '-' are taken out, the others put in.</summary>
        static Permissions Apply(Permissions current, string list)
        {
            if (string.IsNullOrEmpty(list))
                return current;
            foreach (string name in list.Split(','))
            {
                Permissions permissions = AclParams.ParsePermissions(name);
                current = name.Trim().StartsWith("-") ? current & ~permissions : current | permissions;
            }
            return current;
        }

        static string GetKey(ObjectInfo objectInfo)
        {
            if (objectInfo is ServerObjectInfo)
                return "repserver";
            string kind = objectInfo is RepositoryObjectInfo ? "rep"
                : objectInfo is BranchInfo ? "br"
                : objectInfo is MarkerInfo ? "lb"
                : objectInfo is SecuredPathInfo ? "path"
                : objectInfo.GetType().Name;
            return kind + ":" + ((RepObjectInfo)objectInfo).RepId.id + ":" + objectInfo.Id;
        }

        readonly string mServer;
        readonly ServerStore mStore;
    }
}

namespace Codice.Client.Common
{
    public partial class CmConnection
    {
        public ISecurityHandler GetSecurityHandler(string server)
        {
            return new Codice.Client.Common.Store.SecurityHandler(server);
        }
    }
}
