/*
 * Response model for one revision, copied field by field from a RevisionInfo, and home of the
 * readable revision type names that history entries reuse.
 */
using Codice.CM.Common;
using System;

namespace Codice.Client.Api.Model
{
    public class ApiRevision
    {
        public long Id { get; set; }
        public long ParentId { get; set; }
        public long ItemId { get; set; }
        public string Type { get; set; }
        public long Size { get; set; }
        public string Hash { get; set; }
        public long BranchId { get; set; }
        public long ChangesetId { get; set; }
        public bool IsCheckedOut { get; set; }
        public DateTime CreationDate { get; set; }
        public RepId RepositoryId { get; set; }
        public ApiOwner Owner { get; set; }

        public ApiRevision() { }

        /// <summary>
        /// revInfo must not be null; Type becomes a readable name and CreationDate takes the UTC
        /// timestamp.
        /// </summary>
        public ApiRevision(RevisionInfo revInfo)
        {
            Id = revInfo.Id;
            Type = GetReadableRevisionType(revInfo.Type);
            ParentId = revInfo.ParentId;
            ItemId = revInfo.ItemId;
            Size = revInfo.Size;
            Hash = revInfo.Hash;
            BranchId = revInfo.BranchId;
            ChangesetId = revInfo.Changeset;
            IsCheckedOut = revInfo.CheckedOut;
            CreationDate = revInfo.UtcTimeStamp;
            RepositoryId = revInfo.RepId;
            // Without an owner, Owner stays null instead of becoming an empty wrapper.
            if (revInfo.Owner != null)
                Owner = new ApiOwner(revInfo.Owner);
        }

        /// <summary>
        /// Keeps text and binary apart, unlike the content model, which reports both as file; any
        /// other value gives unknown.
        /// </summary>
        public static string GetReadableRevisionType(EnumRevisionType type)
        {
            if (type == EnumRevisionType.EnumRevisionType_Binary)
                return "binary";
            if (type == EnumRevisionType.EnumRevisionType_Directory)
                return "directory";
            if (type == EnumRevisionType.EnumRevisionType_Text)
                return "text";
            if (type == EnumRevisionType.EnumRevisionType_Symlink)
                return "symlink";

            return "unknown";
        }
    }
}
