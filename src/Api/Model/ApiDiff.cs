/*
 * Maps a ClientDiff into a flat API diff. The constructor first fills status, path, directory
 * flag, xlink placement and permission strings, then takes one of two paths. Xlink changes record
 * the parent repository and the new and base xlinks, then stop. Other diffs record revision id,
 * size, hash, time, author and repository, plus source path, revision and hash for moves. Merge
 * entries are attached afterwards through AddMerge.
 */
using System;
using System.Collections.Generic;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.CM.Client.Differences;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Utils;

namespace Codice.Client.Api.Model
{
    public class ApiDiff
    {
        /// <summary>
        /// This is the mount path of the top-level repository; any other mount path means the item
        /// lives under an xlink.
        /// </summary>
        private const string ROOT_MOUNT_PATH = "/";

        public string Status { get; set; }

        public string Path { get; set; }

        public string SrcPath { get; set; }

        public long? RevisionId { get; set; }

        public long? SrcRevisionId { get; set; }

        public bool IsDirectory { get; set; }

        public bool IsUnderXlink { get; set; }

        public long? Size { get; set; }

        public string Hash { get; set; }

        public string SrcHash { get; set; }

        public ApiXlink Xlink { get; set; }

        public ApiXlink BaseXlink { get; set; }

        public List<ApiMerge> Merges { get; set; }

        public bool IsItemFSProtectionChanged { get; set; }

        public string ItemFileSystemProtection { get; set; }

        public string BaseItemFileSystemProtection { get; set; }
        
        public DateTime? ModifiedTime { get; set; }

        public ApiOwner CreatedBy { get; set; }

        public ApiRepository Repository { get; set; }

        public ApiDiff()
        {
        }

        public ApiDiff(ClientDiff diff)
        {
            Status = diff.Diff.Status.ToString();
            Path = diff.Diff.Path;
            IsDirectory = diff.Diff.IsDirectory;
            IsUnderXlink = diff.Mount.MountPath != ROOT_MOUNT_PATH;
            // Permissions are rendered as a Unix permission string. The base permission is filled
            // only when the diff reports a change, so otherwise it stays null.
            ItemFileSystemProtection = FSProtectionConverter.GetUnixPermissionsString(
                diff.Diff.ItemFSProtection);
            IsItemFSProtectionChanged = diff.Diff.IsItemFSProtectionChanged;
            if (IsItemFSProtectionChanged)
                BaseItemFileSystemProtection = FSProtectionConverter.GetUnixPermissionsString(
                    diff.Diff.BaseItemFSProtection);

            // Xlink diffs return early, so their RevisionId, Size, Hash, ModifiedTime and
            // CreatedBy stay null.
            if (diff.Diff is DiffXlinkChanged)
            {
                ProcessXlinkDiff(diff.Mount.RepSpec, (DiffXlinkChanged)diff.Diff);
                return;
            }

            RevisionId = diff.Diff.RevInfo.Id;
            Size = diff.Diff.RevInfo.Size;
            Hash = diff.Diff.RevInfo.Hash;
            ModifiedTime = diff.Diff.RevInfo.UtcTimeStamp;
            CreatedBy = new ApiOwner(diff.Diff.RevInfo.Owner);
            Repository = BuildRepository(diff.Diff.RevInfo.RepId, diff.Mount.RepSpec);

            // Only moved items carry source data. The cast below relies on Moved status meaning
            // the diff is a DiffMoved.
            if (diff.Diff.Status != Difference.DiffNodeStatus.Moved)
                return;

            DiffMoved diffMoved = (DiffMoved)diff.Diff;
            SrcPath = diffMoved.SrcPath;
            SrcRevisionId = diffMoved.SrcRevInfo.Id;
            SrcHash = diffMoved.SrcRevInfo.Hash;
        }

        /// <summary>
        /// Merges stays null until the first merge is added, so a diff without merges has no list
        /// at all.
        /// </summary>
        public void AddMerge(ApiMerge merge)
        {
            if (Merges == null)
                Merges = new List<ApiMerge>();
            Merges.Add(merge);
        }

        /// <summary>
        /// The repository comes from the parent mount's spec and carries no RepId. BaseXlink stays
        /// null when the diff has no base xlink.
        /// </summary>
        void ProcessXlinkDiff(RepositorySpec parentRepSpec, DiffXlinkChanged diffXlinkChanged)
        {
            Repository = new ApiRepository
            {
                Name = parentRepSpec.Name,
                Server = parentRepSpec.Server
            };

            Xlink = new ApiXlink
            {
                ChangesetGuid = diffXlinkChanged.Xlink.ChangesetGuid,
                Repository = diffXlinkChanged.Xlink.RepSpec.Name,
                Server = diffXlinkChanged.Xlink.RepSpec.Server
            };

            if (diffXlinkChanged.BaseXlink == null)
                return;

            BaseXlink = new ApiXlink
            {
                ChangesetGuid = diffXlinkChanged.BaseXlink.ChangesetGuid,
                Repository = diffXlinkChanged.BaseXlink.RepSpec.Name,
                Server = diffXlinkChanged.BaseXlink.RepSpec.Server
            };
        }

        /// <summary>
        /// Combines the revision's RepId with the mount's repository name and server.
        /// </summary>
        ApiRepository BuildRepository(RepId repId, RepositorySpec repSpec)
        {
            return new ApiRepository
            {
                RepId = repId,
                Name = repSpec.Name,
                Server = repSpec.Server
            };
        }
    }
}
