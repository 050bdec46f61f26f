/*
 * Turns a workspace ChangeInfo into an API change record: local and server paths, short
 * change-type codes, xlink mount details, local file data and, when known, revision info. Server
 * paths are derived from the workspace root through BaseServices, so the constructor needs both
 * the change and its WorkspaceInfo.
 */
using System.IO;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.WkStatus.Printers;

namespace Codice.Client.Api.Model
{
    public class ApiChange
    {
        public string[] Changes { get; set; }
        public string Path { get; set; }
        public string OldPath { get; set; }
        public string ServerPath { get; set; }
        public string OldServerPath { get; set; }
        public bool IsXlink { get; set; }
        public ApiXlinkMount XlinkMount { get; set; }
        public ApiLocalInfo LocalInfo { get; set; }

        public ApiRevision RevisionInfo { get; set; }

        public ApiChange()
        {
        }

        public ApiChange(
            ChangeInfo changeInfo,
            WorkspaceInfo wkInfo)
        {
            Path = changeInfo.GetFullPath();
            // An empty old path becomes null. That in turn leaves OldServerPath null, instead of
            // resolving a server path for an empty string.
            OldPath = string.IsNullOrEmpty(changeInfo.OldPath) ? null : changeInfo.OldPath;
            // The server path is resolved relative to the workspace's client root.
            ServerPath = BaseServices.GetItemServerPath(wkInfo.ClientPath, Path);
            OldServerPath = OldPath != null ? BaseServices.GetItemServerPath(wkInfo.ClientPath, OldPath) : null;

            // The change-type flags are flattened into an array of short type strings.
            Changes = WorkspaceStatusConstants.GetShortTypesArray(changeInfo.ChangeTypes);

            IsXlink = changeInfo.IsXlink;
            XlinkMount = GetXlinkMount(changeInfo);

            // changeInfo.LocalInfo is read with no null check, so every ChangeInfo passed here
            // needs it set.
            LocalInfo = new ApiLocalInfo
            {
                ModifiedTime = changeInfo.LocalInfo.LastModifiedUtc,
                Size = changeInfo.LocalInfo.Size,
                IsMissing = changeInfo.LocalInfo.IsMissing,
            };

            // RevisionInfo stays null for changes without revision data.
            if (changeInfo.RevInfo != null)
                RevisionInfo = new ApiRevision(changeInfo.RevInfo);
        }

        /// <summary>
        /// Returns null for non-xlink changes. Otherwise it combines the xlink's name, writability
        /// and target repository with the mount path of the change. Guid is not filled here and
        /// keeps Guid.Empty.
        /// </summary>
        ApiXlinkMount GetXlinkMount(ChangeInfo changeInfo)
        {
            if (!changeInfo.IsXlink)
                return null;

            Client.Commands.Xlinks.ClientXlink xlink = changeInfo.ClientXLink;

            return new ApiXlinkMount
            {
                Name = xlink.Name,
                MountPoint = changeInfo.Mount.MountPath,
                IsWritable = xlink.Writable,
                Repository = new ApiRepository
                {
                    Name = xlink.RepSpec.Name,
                    Server = xlink.RepSpec.Server
                }
            };
        }
    }
}
