/*
 * Wraps a FileInfo into a serializable API shape. The constructor copies paths, size, hash, owner,
 * changesets, status, type, changelist and repository spec. It then builds nested objects only for
 * the cases the FileInfo flags: Locked for a locked file, Xlink for an xlink, and UnderXlink for
 * an item under one. A null FileInfo yields an object with every member at its default.
 */
using System;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Fileinfo;
using Codice.Client.BaseCommands.Update;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Xlinks;

namespace Codice.Client.Api.Model
{
    public class ApiFileInfo
    {
        public string ClientPath { get; set; }
        public string RelativePath { get; set; }
        public string ServerPath { get; set; }

        public RepositorySpec RepSpec { get; set; }

        public long Size { get; set; }
        public string Hash { get; set; }
        public string Owner { get; set; }
        public long RevisionHeadChangeset { get; set; }
        public long RevisionChangeset { get; set; }
        public string Status { get; set; }
        public string Type { get; set; }
        public string Changelist { get; set; }
        public LockedInfo Locked { get; set; }
        public UnderXlinkInfo UnderXlink { get; set; }
        public XlinkInfo Xlink { get; set; }

        public ApiFileInfo(FileInfo fileInfo)
        {
            // With a null fileInfo nothing is copied: strings and nested objects stay null and
            // numbers stay 0.
            if (fileInfo != null)
            {
                ClientPath = fileInfo.ClientPath;
                RelativePath = fileInfo.RelativePath;
                ServerPath = fileInfo.ServerPath;
                Size = fileInfo.Size;
                Hash = fileInfo.Hash;
                Owner = fileInfo.Owner;
                RevisionHeadChangeset = fileInfo.RevisionHeadChangeset;
                RevisionChangeset = fileInfo.RevisionChangeset;
                Status = fileInfo.Status;
                Type = fileInfo.Type;
                Changelist = fileInfo.Changelist;
                RepSpec = fileInfo.RepSpec;

                // Locked, Xlink and UnderXlink each stay null unless the matching flag is set, so
                // a consumer can test for their presence instead of reading a flag.
                if (fileInfo.IsLocked)
                {
                    Locked = new LockedInfo
                    {
                        LockedBy = fileInfo.LockedBy,
                        LockedWhere = fileInfo.LockedWhere
                    };
                }

                if (fileInfo.IsXlink)
                {
                    Xlink = new XlinkInfo
                    {
                        XlinkName = fileInfo.XlinkName,
                        XlinkRelative = fileInfo.XlinkRelative,
                        XlinkTarget = fileInfo.XlinkTarget
                    };
                }

                if (fileInfo.IsUnderXlink)
                {
                    UnderXlink = new UnderXlinkInfo
                    {
                        UnderXlinkPath = fileInfo.UnderXlinkPath,
                        UnderXlinkRelative = fileInfo.UnderXlinkRelative,
                        UnderXlinkTarget = fileInfo.UnderXlinkTarget,
                        UnderXlinkWritable = fileInfo.UnderXlinkWritable
                    };
                }
            }
        }

        /// <summary>
        /// Who holds the lock and where, filled only for locked files.
        /// </summary>
        public class LockedInfo
        {
            public string LockedBy { get; set; }
            public string LockedWhere { get; set; }
        }

        public class UnderXlinkInfo
        {
            public bool UnderXlinkWritable;
            public bool UnderXlinkRelative;
            public string UnderXlinkTarget { get; set; }
            public string UnderXlinkPath { get; set; }
        }

        public class XlinkInfo
        {
            public bool XlinkWritable;
            public bool XlinkRelative;
            public string XlinkTarget { get; set; }
            public string XlinkName { get; set; }
        }
    }
}
