// Stand-in for the vendor's client library: lookups of a path's workspace and repository, permission names, handler registration.
namespace Codice.Client.Commands
{
    public static class GetWorkspaceInfo
    {
        public static WorkspaceInfo FromPath(string path)
        {
            return CmConnection.Get().GetWorkspaceHandler().GetWorkspaceFromPath(path);
        }
    }

    public static class GetRepositoryInfo
    {
        public static RepositoryInfo FromPath(string path)
        {
            return CmConnection.Get().GetWorkspaceTreeHandler().GetRepositoryFromPath(path);
        }

        public static bool TryFromPath(string path, out RepositoryInfo repInfo)
        {
            repInfo = FromPath(path);
            return repInfo != null;
        }
    }

    /// <summary>The data a check-in keeps for one changed node.</summary>
    public class ClientCheckinItemData
    {
    }
}

namespace Codice.CM.Common
{
    public static class ClientPermissions
    {
        /// <summary>The names of the permissions set in the value, lower case, in flag order.</summary>
        public static List<string> GetPermissionNames(Permissions permissions)
        {
            List<string> result = new List<string>();
            foreach (Permissions permission in Enum.GetValues(typeof(Permissions)))
            {
                if (permission != Permissions.None && (permissions & permission) == permission
                    && IsSingleFlag(permission))
                    result.Add(permission.ToString().ToLowerInvariant());
            }
            return result;
        }

        static bool IsSingleFlag(Permissions permission)
        {
            long value = (long)permission;
            return (value & (value - 1)) == 0;
        }
    }
}

namespace Codice.Client.Common
{
    /// <summary>
    /// The stand-in creates its handlers on demand (CmConnection), so there is nothing to register.
    /// </summary>
    public static class ClientHandlers
    {
        public static void Register()
        {
        }
    }
}
