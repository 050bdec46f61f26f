// Stand-in for the vendor's client library: mount points (the root repository or an xlinked one) of a workspace tree.
namespace Codice.CM.Common.Mount
{
    /// <summary>
    /// A repository mounted in a tree. Two mount points are equal when they name the same
    /// repository and the same mount id (0 is the root mount).
    /// </summary>
    public class MountPoint
    {
        public MountPoint()
        {
        }

        public MountPoint(RepositorySpec repSpec) : this(repSpec, 0)
        {
        }

        public MountPoint(RepositorySpec repSpec, long mountId)
        {
            RepSpec = repSpec;
            MountId = mountId;
        }

        public RepositorySpec RepSpec { get; set; }

        public long MountId { get; set; }

        public override bool Equals(object obj)
        {
            MountPoint other = obj as MountPoint;
            if (other == null)
                return false;

            if (MountId != other.MountId)
                return false;

            return string.Equals(SpecText(RepSpec), SpecText(other.RepSpec),
                StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(SpecText(RepSpec))
                ^ MountId.GetHashCode();
        }

        public override string ToString()
        {
            return SpecText(RepSpec);
        }

        static string SpecText(RepositorySpec repSpec)
        {
            return repSpec == null ? string.Empty : repSpec.ToString();
        }
    }

    /// <summary>
    /// A mount point together with the repository path where it is mounted ("/" for the root).
    /// </summary>
    public class MountPointWithPath
    {
        public const string ROOT_PATH = "/";

        public MountPointWithPath()
        {
            MountPath = ROOT_PATH;
        }

        public MountPointWithPath(MountPoint mount, string mountPath)
        {
            Mount = mount;
            MountPath = string.IsNullOrEmpty(mountPath) ? ROOT_PATH : mountPath;
        }

        public MountPoint Mount { get; set; }

        public string MountPath { get; set; }

        public RepositorySpec RepSpec
        {
            get { return Mount == null ? null : Mount.RepSpec; }
        }

        /// <summary>
        /// Turns a path relative to this mount into a path from the workspace root, e.g. with
        /// MountPath "/lib" the path "/a.c" gives "/lib/a.c".
        /// </summary>
        public string GetFullCmPath(string relativePath)
        {
            if (relativePath == null)
                return null;

            string path = relativePath.Replace('\\', '/');
            if (!path.StartsWith("/"))
                path = "/" + path;

            if (string.IsNullOrEmpty(MountPath) || MountPath == ROOT_PATH)
                return path;

            string mountPath = MountPath.TrimEnd('/');

            if (path == ROOT_PATH)
                return mountPath;

            return mountPath + path;
        }

        public static MountPointWithPath BuildRootMountPoint(RepositorySpec repSpec)
        {
            return new MountPointWithPath(new MountPoint(repSpec), ROOT_PATH);
        }

        /// <summary>
        /// The root mount of a repository that is not loaded in a workspace (used by merge-to,
        /// which works on branches directly).
        /// </summary>
        public static MountPointWithPath BuildNotLoadedRootMountPoint(RepositoryInfo repInfo)
        {
            return BuildRootMountPoint(repInfo == null ? null : repInfo.GetRepSpec());
        }

        public override bool Equals(object obj)
        {
            MountPointWithPath other = obj as MountPointWithPath;
            if (other == null)
                return false;

            return object.Equals(Mount, other.Mount) && MountPath == other.MountPath;
        }

        public override int GetHashCode()
        {
            return (Mount == null ? 0 : Mount.GetHashCode())
                ^ (MountPath == null ? 0 : MountPath.GetHashCode());
        }

        public override string ToString()
        {
            return string.Format("{0} (mount:'{1}')", Mount, MountPath);
        }
    }
}
