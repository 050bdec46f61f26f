/*
 * Describes a revision or tree node as an API entry with a type name, identity, size, hash and,
 * for directories, a one-level list of children. One constructor works from a RevisionInfo. The
 * tree constructors dispatch through BuildFromNode to the xlink, directory, symlink or file
 * builders, and only the top directory expands its children. BuildContentsUri is called afterwards
 * with the request to give each downloadable entry a blob link, passing the top entry's repository
 * name down to children that lack their own.
 */
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.Client.Commands;
using Codice.Client.Commands.Xlinks;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.IO;

namespace Codice.Client.Api.Model
{
    public class ApiRevisionContent
    {
        public long? RevisionId { get; set; }
        public string Type { get; set; }
        public long Size { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public long? Changeset { get; set; }
        public string Branch { get; set; }
        public bool? IsUnderXlink { get; set; }
        public ApiXlink XlinkTarget { get; set; }
        public string Hash { get; set; }
        public string Content { get; set; }
        public List<ApiRevisionContent> Items { get; set; }
        public ApiRepository Repository { get; set; }

        public ApiRevisionContent() { }

        public ApiRevisionContent(RevisionInfo revInfo, string path, string branch, RepositoryInfo repInfo)
        {
            // Text and binary both map to file; the finer split lives in ApiRevision.
            switch (revInfo.Type)
            {
                case EnumRevisionType.EnumRevisionType_Text:
                case EnumRevisionType.EnumRevisionType_Binary:
                    Type = REVTYPE_FILE;
                    break;
                case EnumRevisionType.EnumRevisionType_Symlink:
                    Type = REVTYPE_SYMLINK;
                    break;
                case EnumRevisionType.EnumRevisionType_Directory:
                    Type = REVTYPE_DIR;
                    break;
                default:
                    Type = REVTYPE_UNKNOWN;
                    break;
            }

            RevisionId = revInfo.Id;
            Path = path;
            Name = GetName(path);
            Branch = branch;
            Changeset = revInfo.Changeset;
            Repository = new ApiRepository(repInfo);

            // Only files and symlinks carry a hash and size; directories and unknown types keep
            // Size 0 and a null Hash.
            if (!IsFile() && !IsSymlink())
                return;

            Hash = revInfo.Hash;
            Size = revInfo.Size;
        }

        public ApiRevisionContent(string path, TreeContent node, RepositoryInfo repInfo)
        {
            Path = path;
            Name = GetName(path);
            Repository = new ApiRepository(repInfo);
            IsUnderXlink = node.GetMountPoints().Count > 1;

            // Only this top node expands its children; they are built with the two-argument
            // constructor and are not expanded further.
            BuildFromNode(path, node.Tree, true);
        }

        /// <summary>
        /// Used for child entries: no repository is set, so BuildContentsUri must not be called
        /// directly on such an entry.
        /// </summary>
        public ApiRevisionContent(string path, Codice.CM.Common.Tree.TreeNode node)
        {
            Path = path;
            Name = GetName(path);

            BuildFromNode(path, node, false);
        }

        public void BuildContentsUri(HttpRequest request)
        {
            // Repository must be set, which only the RevisionInfo and TreeContent constructors do.
            BuildContentsUri(request, Repository.Name);
        }

        // Child entries have no Repository of their own: they take the name of the listed one.
        void BuildContentsUri(HttpRequest request, string repName)
        {
            if (Items != null)
            {
                foreach (ApiRevisionContent apiRev in Items)
                {
                    apiRev.BuildContentsUri(request, repName);
                }
            }

            // Directories, xlinks, unknown entries and entries without a revision id get no link.
            if (!IsDownloadable() || !RevisionId.HasValue)
                return;

            // For example, repository code and revision 42 give
            // {scheme}://{host}/api/v1/repos/code/revisions/42/blob.
            Content = string.Format("{0}://{1}/api/v1/repos/{2}/revisions/{3}/blob",
                request.Scheme, request.Host, repName, RevisionId);
        }
        public bool IsFile()
        {
            return Type == REVTYPE_FILE;
        }
        public bool IsSymlink()
        {
            return Type == REVTYPE_SYMLINK;
        }
        public bool IsDownloadable()
        {
            return IsSymlink() || IsFile();
        }
        void BuildFromNode(string path, TreeNode node, bool bExpandChildren)
        {
            // A node with no revision info has no id; the null check below marks it unknown.
            RevisionId = node.RevInfo?.Id;

            // The order matters: xlinks are checked before directories, and directories before the
            // missing-revision check, so a directory node without revision info still reports
            // directory.
            if (XlinkTreeNode.IsXlinkNode(node))
            {
                BuildFromXlink(path, XlinkTreeNode.GetXlink(node) as ClientXlink);
                return;
            }
            
            if (node.IsDirectory())
            {
                BuildFromDirectory(path, node, bExpandChildren);
                return;
            }

            if (node.RevInfo == null)
            {
                Type = REVTYPE_UNKNOWN;
                return;
            }

            if (node.RevInfo.Type == EnumRevisionType.EnumRevisionType_Symlink)
            {
                BuildFromSymlink(path, node);
                return;
            }

            BuildFromFile(path, node);
        }

        string GetName(string path)
        {
            // For example, /src/a.cs gives a.cs; / and paths ending in a slash give an empty name,
            // which is reported as /.
            string name = System.IO.Path.GetFileName(path);
            if (string.IsNullOrEmpty(name))
                return "/";

            return name;
        }

        void BuildFromXlink(string path, ClientXlink xlink)
        {
            Type = REVTYPE_XLINK;

            // Only the target's changeset and repository are recorded; size and hash stay unset.
            XlinkTarget = new ApiXlink
            {
                ChangesetGuid = xlink.ChangesetGuid,
                ChangesetId = xlink.ChangesetId,
                Repository = xlink.RepSpec.Name,
                Server = xlink.RepSpec.Server
            };
        }

        void BuildFromDirectory(string path, TreeNode node, bool bExpandChildren)
        {
            Type = REVTYPE_DIR;
            if (!bExpandChildren)
                return;

            // An expanded directory always gets a list, which is empty when it has no children.
            Items = new List<ApiRevisionContent>();
            if (!node.HasChildren)
                return;
            
            foreach (TreeNode child in node.Children)
            {
                Items.Add(new ApiRevisionContent(
                    GetChildPath(child.Name), child));
            }
        }

        string GetChildPath(string childName)
        {
            if (Path == "/")
                return Path + childName;

            return $"{Path}/{childName}";
        }

        void BuildFromFile(string path, TreeNode node)
        {
            Type = REVTYPE_FILE;
            Size = node.RevInfo.Size;
            Hash = node.RevInfo.Hash;
        }

        /// <summary>
        /// Symlinks take their size and hash the same way as files; only the type name differs.
        /// </summary>
        void BuildFromSymlink(string path, TreeNode node)
        {
            Type = REVTYPE_SYMLINK;
            Size = node.RevInfo.Size;
            Hash = node.RevInfo.Hash;
        }

        /// <summary>
        /// These strings are the Type values clients see, and IsFile and IsSymlink compare against
        /// them.
        /// </summary>
        internal const string REVTYPE_FILE = "file";
        internal const string REVTYPE_DIR = "directory";
        internal const string REVTYPE_XLINK = "xlink";
        internal const string REVTYPE_SYMLINK = "symlink";
        internal const string REVTYPE_UNKNOWN = "unknown";
    }
}
