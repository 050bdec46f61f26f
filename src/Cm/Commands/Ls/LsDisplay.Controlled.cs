/*
 * Fills the display fields of a controlled ls entry from its revision, its repository spec and its
 * branch, turning each value into text. Owner, repository, server, branch and symlink target are
 * set only when their source is present, and are otherwise left untouched.
 */
using System;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands.Ls
{
    internal partial class LsDisplay
    {
        /// <summary>
        /// A controlled item shows its revision: size, date, type, owner, ids, hash, and as
        /// location the branch the revision was made on ("CO" marks a checked-out one).
        /// </summary>
        void FillControlled(
            LsDisplayObject displayObject,
            LsDisplayGenericObject lsResult)
        {
            RevisionInfo revInfo = displayObject.RevInfo;
            RepositorySpec repSpec = displayObject.RepSpec;

            lsResult.Date = revInfo.LocalTimeStamp;
            lsResult.Type = StringItemType.GetItemType(revInfo.Type);
            // Size is kept twice: the byte count as text and a human-readable form from
            // BaseServices.
            lsResult.Size = revInfo.Size.ToString();
            lsResult.FormattedSize = BaseServices.GetFileSizeStr(revInfo.Size);
            lsResult.Changeset = revInfo.ChangesetToString();
            lsResult.Checkout = revInfo.CheckedOut ? "CO" : string.Empty;
            lsResult.RevId = revInfo.Id.ToString();
            lsResult.ParentRevId = revInfo.ParentId.ToString();
            lsResult.ItemId = revInfo.ItemId.ToString();
            lsResult.BrId = revInfo.BranchId.ToString();
            lsResult.RepId = revInfo.RepId.ToString();
            // A missing hash becomes an empty string instead of null.
            lsResult.Hash = revInfo.Hash ?? string.Empty;
            lsResult.Guid = displayObject.Guid.ToString();
            lsResult.ItemGuid = displayObject.ItemGuid.ToString();

            // The owner name is resolved on the revision's server, so it needs both an owner and a
            // repository spec. Without either, Owner is not set.
            if (revInfo.Owner != null && repSpec != null)
                lsResult.Owner = UserInfo.Get().GetNameFromSeidOnServer(repSpec.Server, revInfo.Owner);

            if (repSpec != null)
            {
                lsResult.Repository = repSpec.Name;
                lsResult.Server = repSpec.Server;
            }

            if (displayObject.BrInfo != null)
                lsResult.Branch = displayObject.BrInfo.Name;

            // Location prefers the branch, as in "br:/main". Without branch info it falls back to
            // the changeset text set above, so Changeset must be filled before this line.
            lsResult.Location = displayObject.BrInfo != null ?
                "br:" + displayObject.BrInfo.Name : lsResult.Changeset;

            // The target is stored with a leading " -> ", as in " -> ../lib/a.so". Entries that
            // are not symlinks keep their existing value.
            if (revInfo.SymlinkTarget != null)
                lsResult.SymlinkTarget = " -> " + revInfo.SymlinkTarget;
        }
    }
}
