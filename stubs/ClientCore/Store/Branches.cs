// Stand-in for the vendor's client library: branches, labels, attributes and task links of a repository, and the edits of its changesets.
namespace Codice.Client.Common.Store
{
    /// <summary>An attribute of a repository and its values, by the id of the object they are set on.</summary>
    public class AttributeState : RepObjectInfo
    {
        public string Name;
        public Dictionary<long, string> Values = new Dictionary<long, string>();
    }

    public partial class ChangesetState
    {
        /// <summary>The issue-tracker tasks the changeset is linked to.</summary>
        public List<string> Tasks = new List<string>();
    }

    public partial class RepositoryState
    {
        public List<MarkerInfo> Labels = new List<MarkerInfo>();
        public List<AttributeState> Attributes = new List<AttributeState>();

        public BranchInfo GetBranch(string name)
        {
            BranchInfo result = FindBranch(name);

            if (result == null)
                throw new CmException("BRANCH_DOESNOTEXIST", name);

            return result;
        }

        public ChangesetState GetChangeset(long changesetId)
        {
            ChangesetState result = FindChangeset(changesetId);

            if (result == null)
                throw new CmException("CHANGESET_DOESNTEXIST", changesetId);

            return result;
        }

        public MarkerInfo FindLabel(string name)
        {
            return Labels.FirstOrDefault(l => l.Name == name);
        }

        public AttributeState GetAttribute(string name)
        {
            AttributeState result = Attributes.FirstOrDefault(a => a.Name == name);

            if (result == null)
                throw new CmException("ATTRIBUTE_DOESNTEXIST", name);

            return result;
        }

        /// <summary>A child named name of parentId (or top-level with -1) starting at changesetId; its head is that changeset.</summary>
        public BranchInfo CreateBranch(string name, long parentId, long changesetId, string comment, RepId repId)
        {
            BranchInfo parent = Branches.FirstOrDefault(b => b.Id == parentId);
            string fullName = (parent == null ? string.Empty : parent.Name) + "/" + name;

            CheckBranchName(fullName);
            GetChangeset(changesetId);

            BranchInfo result = new BranchInfo
            {
                Id = NewObjectId(),
                Name = fullName,
                ParentBranch = parentId,
                Changeset = changesetId,
                BaseChangeset = changesetId,
                Comment = comment,
                RepId = repId,
                GUID = Guid.NewGuid(),
                Owner = UserInfo.Get().GetCurrentSEID(),
                UtcTimeStamp = DateTime.UtcNow,
            };
            Branches.Add(result);
            return result;
        }

        /// <summary>newName is the last part only: the branch keeps its parent, and so do its children.</summary>
        public BranchInfo RenameBranch(BranchInfo branch, string newName)
        {
            string newFullName = branch.Name.Substring(0, branch.Name.LastIndexOf('/') + 1) + newName;
            CheckBranchName(newFullName);

            foreach (BranchInfo child in Branches.Where(b => b.Name.StartsWith(branch.Name + "/")))
                child.Name = newFullName + child.Name.Substring(branch.Name.Length);

            branch.Name = newFullName;
            return branch;
        }

        /// <summary>Only a branch without changesets of its own and without child branches can go.</summary>
        public void DeleteBranch(BranchInfo branch)
        {
            if (branch.ParentBranch == -1 && branch.Name == "/main")
                throw new CmException("CANT_DELETE_MAIN_BRANCH", branch.Name);

            if (Changesets.Any(c => c.BranchId == branch.Id) || Branches.Any(b => b.ParentBranch == branch.Id))
                throw new CmException("BRANCH_NOT_EMPTY", branch.Name);

            Branches.Remove(branch);
            RemoveAttributeValues(branch.Id);
        }

        public MarkerInfo CreateLabel(string name, long changesetId, string comment, RepId repId)
        {
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(INVALID_CHARS) >= 0)
                throw new CmException("INVALID_OBJECT_NAME", name);

            if (FindLabel(name) != null)
                throw new CmException("LABEL_ALREADY_EXISTS", name);

            ChangesetState cset = GetChangeset(changesetId);
            MarkerInfo result = new MarkerInfo
            {
                Id = NewObjectId(),
                Name = name,
                Changeset = changesetId,
                BranchId = cset.BranchId,
                Comment = comment,
                RepId = repId,
                GUID = Guid.NewGuid(),
                Owner = UserInfo.Get().GetCurrentSEID(),
                UtcTimeStamp = DateTime.UtcNow,
            };
            Labels.Add(result);
            return result;
        }

        public MarkerInfo GetLabel(long labelId)
        {
            MarkerInfo result = Labels.FirstOrDefault(l => l.Id == labelId);

            if (result == null)
                throw new CmException("LABEL_DOESNTEXIST", labelId);

            return result;
        }

        public MarkerInfo RenameLabel(long labelId, string newName)
        {
            MarkerInfo label = GetLabel(labelId);

            if (string.IsNullOrEmpty(newName) || newName.IndexOfAny(INVALID_CHARS) >= 0)
                throw new CmException("INVALID_OBJECT_NAME", newName);

            if (FindLabel(newName) != null)
                throw new CmException("LABEL_ALREADY_EXISTS", newName);

            label.Name = newName;
            return label;
        }

        public void RemoveLabel(long labelId)
        {
            Labels.Remove(GetLabel(labelId));
            RemoveAttributeValues(labelId);
        }

        public AttributeState CreateAttribute(string name, string comment, RepId repId)
        {
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(INVALID_CHARS) >= 0)
                throw new CmException("INVALID_OBJECT_NAME", name);

            if (Attributes.Any(a => a.Name == name))
                throw new CmException("ATTRIBUTE_ALREADY_EXISTS", name);

            AttributeState result = new AttributeState
            {
                Id = NewObjectId(),
                Name = name,
                Comment = comment,
                RepId = repId,
                GUID = Guid.NewGuid(),
                Owner = UserInfo.Get().GetCurrentSEID(),
                UtcTimeStamp = DateTime.UtcNow,
            };
            Attributes.Add(result);
            return result;
        }

        public void RenameAttribute(string name, string newName)
        {
            AttributeState attribute = GetAttribute(name);

            if (string.IsNullOrEmpty(newName) || newName.IndexOfAny(INVALID_CHARS) >= 0)
                throw new CmException("INVALID_OBJECT_NAME", newName);

            if (Attributes.Any(a => a.Name == newName))
                throw new CmException("ATTRIBUTE_ALREADY_EXISTS", newName);

            attribute.Name = newName;
        }

        /// <summary>The changeset goes to another branch, which must start before it; a moved head leaves its branch's head at its parent.</summary>
        public void MoveChangeset(ChangesetState cset, BranchInfo dst)
        {
            BranchInfo src = Branches.First(b => b.Id == cset.BranchId);

            if (src.Id == dst.Id)
                return;

            if (Changesets.Any(c => c.ParentId == cset.ChangesetId) || dst.Changeset != cset.ParentId)
                throw new CmException("CANT_MOVE_CHANGESET", cset.ChangesetId, dst.Name);

            cset.BranchId = dst.Id;
            dst.Changeset = cset.ChangesetId;
            src.Changeset = cset.ParentId;

            foreach (MarkerInfo label in Labels.Where(l => l.Changeset == cset.ChangesetId))
                label.BranchId = dst.Id;

            foreach (TreeNodePath node in Walk(cset.Tree, "/").Where(n => n.Node.RevInfo.Changeset == cset.ChangesetId))
                node.Node.RevInfo.BranchId = dst.Id;
        }

        /// <summary>Only a changeset that no other changeset, branch or label starts from can go.</summary>
        public void DeleteChangeset(ChangesetState cset)
        {
            if (cset.ChangesetId == 0 ||
                Changesets.Any(c => c.ParentId == cset.ChangesetId) ||
                Branches.Any(b => b.BaseChangeset == cset.ChangesetId && b.Id != cset.BranchId) ||
                Labels.Any(l => l.Changeset == cset.ChangesetId))
                throw new CmException("CANT_DELETE_CHANGESET", cset.ChangesetId);

            Changesets.Remove(cset);
            Branches.First(b => b.Id == cset.BranchId).Changeset = cset.ParentId;
            RemoveAttributeValues(cset.Id);
        }

        void RemoveAttributeValues(long objectId)
        {
            foreach (AttributeState attribute in Attributes)
                attribute.Values.Remove(objectId);
        }

        void CheckBranchName(string fullName)
        {
            string lastPart = fullName.Substring(fullName.LastIndexOf('/') + 1);

            if (!fullName.StartsWith("/") || lastPart == string.Empty || lastPart.IndexOfAny(INVALID_CHARS) >= 0)
                throw new CmException("INVALID_OBJECT_NAME", fullName);

            if (FindBranch(fullName) != null)
                throw new CmException("BRANCH_ALREADY_EXISTS", fullName);
        }

        static readonly char[] INVALID_CHARS = { '@', '/', '\\', ':', '#' };
    }
}
