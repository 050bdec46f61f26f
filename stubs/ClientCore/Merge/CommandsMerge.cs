// Stand-in for the vendor's client library: small merge helpers (conflict checks, option checks, xlink mounts, event tracking).
namespace Codice.Client.Commands.Merge
{
    public static class MergeConflictsAre
    {
        /// <summary>True when the merge has nothing to apply, solve or warn about.</summary>
        public static bool Empty(MergeResult mergeResult)
        {
            if (mergeResult == null || mergeResult.ResultConflicts == null)
                return true;

            return mergeResult.ResultConflicts.IsEmpty();
        }
    }

    public static class MergeOptionsChecker
    {
        public static bool IsCherrypick(MergeOptions options)
        {
            return (options & MergeOptions.CherryPicking) == MergeOptions.CherryPicking;
        }
    }

    /// <summary>Mount points of the repositories reached through writable xlinks.</summary>
    public static class XlinkMountPointBuilder
    {
        public static MountPoint BuildXlinkMountPoint(
            ClientWritableXlinkConflict xlinkConflict, MountPoint parentMount)
        {
            RepositorySpec repSpec = GetXlinkRepSpec(xlinkConflict);
            long mountId = (parentMount == null ? 0 : parentMount.MountId) * 31
                + StringComparer.Ordinal.GetHashCode(xlinkConflict.Path ?? string.Empty);

            return new MountPoint(repSpec, mountId == 0 ? 1 : mountId);
        }

        /// <summary>The xlink mount, placed at the xlink path under the parent mount.</summary>
        public static MountPointWithPath BuildXlinkMountPointWithServerPath(
            ClientWritableXlinkConflict xlinkConflict, MountPointWithPath parentMount)
        {
            MountPoint mount = BuildXlinkMountPoint(
                xlinkConflict, parentMount == null ? null : parentMount.Mount);

            string mountPath = parentMount == null
                ? xlinkConflict.Path
                : parentMount.GetFullCmPath(xlinkConflict.Path);

            return new MountPointWithPath(mount, mountPath);
        }

        static RepositorySpec GetXlinkRepSpec(ClientWritableXlinkConflict xlinkConflict)
        {
            if (xlinkConflict.XlinkMergeSource != null && xlinkConflict.XlinkMergeSource.repInfo != null)
                return xlinkConflict.XlinkMergeSource.repInfo.GetRepSpec();

            DiffXlinkChanged diff = xlinkConflict.SrcDiff ?? xlinkConflict.DstDiff;
            if (diff != null && diff.Xlink != null)
                return diff.Xlink.RepSpec;

            return null;
        }
    }

    /// <summary>Usage statistics of merges: there is no tracking service, so nothing is sent.</summary>
    public static class TrackMergeEvent
    {
        public static void DirectoryConflict(RepositorySpec repSpec, Codice.CM.Common.Merge.DirectoryConflict conflict)
        {
        }
    }
}
