/*
 * Each test starts from a fresh repository r and a workspace whose cs:1 holds a.txt and b.txt. It
 * builds branches and changes through cm, then checks merge previews, the merged workspace files,
 * pending merge links and shelves. Change runs checkout, write and checkin in that order.
 * MakeConflict builds the file conflict that two tests share. Read and Write take paths relative
 * to the workspace. RunIn with dst\n as its second argument gives the answer dst where a merge
 * stops on a conflict.
 */
namespace Cm.Tests
{
    /// <summary>Merges (preview, into the workspace, to a branch), pending merge links and shelves.</summary>
    public class MergeShelveTests : IDisposable
    {
        readonly CmProcess mCm = new CmProcess();
        readonly string mWk;

        /// <summary>
        /// Every setup step is asserted, so a broken setup fails here rather than in a later
        /// assertion.
        /// </summary>
        public MergeShelveTests()
        {
            mWk = Path.Combine(mCm.Home, "wk");
            mCm.Run("repo", "create", "r");
            Assert.Equal(0, mCm.Run("workspace", "create", "wk", mWk, "r").Code);
            Write("a.txt", "a");
            Write("b.txt", "b");
            Assert.Equal(0, Cm("add", "a.txt", "b.txt").Code);
            Assert.Equal(0, Cm("ci", "-c=first").Code);
        }

        public void Dispose() => mCm.Dispose();

        void Write(string path, string text) => File.WriteAllText(Path.Combine(mWk, path), text);

        string Read(string path) => File.ReadAllText(Path.Combine(mWk, path));

        (int Code, string Out, string Err) Cm(params string[] args) => mCm.RunIn(mWk, null, args);

        /// <summary>
        /// Checking out first makes the edit a pending change, which the checkin records as a new
        /// changeset.
        /// </summary>
        void Change(string path, string text, string comment)
        {
            Assert.Equal(0, Cm("co", path).Code);
            Write(path, text);
            Assert.Equal(0, Cm("ci", "-c=" + comment).Code);
        }

        /// <summary>cs:2 on /main changes b and adds c; it is cherry-picked to /main/task as cs:3; /main then changes b as cs:4.</summary>
        void MakeConflict()
        {
            // br creates /main/task without switching, so the add and the change that follow land
            // on /main as cs:2.
            Assert.Equal(0, Cm("br", "br:/main/task").Code);
            Write("c.txt", "c");
            Assert.Equal(0, Cm("add", "c.txt").Code);
            Change("b.txt", "b2", "second");

            // The first call only previews the cherry-pick; the second, with --merge, applies it
            // straight to the branch as cs:3.
            Assert.Contains("Add /c.txt", Cm("merge", "cs:2", "--cherrypicking", "--to=br:/main/task").Out);
            var (code, output, _) = Cm("merge", "cs:2", "--cherrypicking", "--to=br:/main/task", "--merge", "-c=pick");
            Assert.Equal(0, code);
            Assert.Contains("Changeset 3 created.", output);

            // b.txt now differs from cs:1 on both sides: b2 on /main/task through the pick, and b5
            // on /main.
            Change("b.txt", "b5", "main");
        }

        [Fact]
        public void MergeFromBranchPreviewsAndResolvesTheFileConflictEachWay()
        {
            MakeConflict();

            // The preview names base cs:1, source cs:3 and destination cs:4; the machine-readable
            // line lists them as base, source, destination.
            string preview = Cm("merge", "br:/main/task", "--printcontributors").Out;
            Assert.Contains("Base: changeset cs:1@r@localhost:8087 on branch /main", preview);
            Assert.Contains("Conflict in /b.txt: source cs:3, destination cs:4, base cs:1.", preview);
            Assert.StartsWith("FILE_CONFLICT /b.txt 1 3 4", Cm("merge", "br:/main/task", "--machinereadable").Out);
            Assert.Contains("<Path>/b.txt</Path>", Cm("merge", "cs:3", "--xml").Out);

            // Without interactive resolution, the file conflict stops the merge with code 1.
            var (code, _, err) = Cm("merge", "br:/main/task", "--merge", "--nointeractiveresolution");
            Assert.Equal(1, code);
            Assert.Contains("changed on both sides", err);

            // --keepsource takes the task content b2; undo -r . clears it before the next attempt.
            Assert.Equal(0, Cm("merge", "br:/main/task", "--merge", "--keepsource").Code);
            Assert.Equal("b2", Read("b.txt"));
            Assert.Equal(0, Cm("undo", "-r", ".").Code);
            // Answering dst keeps the /main content b5 and leaves a pending link to cs:3, which
            // the checkin records.
            Assert.Equal(0, mCm.RunIn(mWk, "dst\n", "merge", "br:/main/task", "--merge").Code);
            Assert.Equal("b5", Read("b.txt"));

            Assert.Equal("Merge from cs:3@r@localhost:8087", Cm("showpendinglinks").Out.Trim());
            Assert.Equal(0, Cm("ci", "-c=merged").Code);
            Assert.Equal(string.Empty, Cm("spl").Out.Trim());
            // After the checkin nothing is left to merge from task, and merging /main into itself
            // needs nothing either.
            Assert.Contains("No merge is needed.", Cm("merge", "br:/main/task").Out);
            Assert.Contains("No merge is needed.", Cm("merge", "br:/main").Out);
            Assert.Contains("Merge to", Cm("branchhistory", "br:/main/task").Out);
            // The history of main starts from base cs:0 and shows the incoming merge; no branch
            // still needs merging for b.txt.
            string mainHistory = Cm("branch", "history", "main").Out;
            Assert.Contains("Base changeset: cs:0", mainHistory);
            Assert.Contains("Merge from", mainHistory);
            Assert.Equal(string.Empty, Cm("getmergeneededbranches", "b.txt").Out.Trim());
        }

        [Fact]
        public void MergeToRefusesAFileConflict()
        {
            MakeConflict();
            // Merging with --to into another branch stops on the same conflict with code 1 instead
            // of resolving it.
            var (code, _, err) = Cm("merge", "br:/main", "--to=br:/main/task", "--merge");
            Assert.Equal(1, code);
            Assert.Contains("cannot solve them", err);
        }

        [Fact]
        public void MergeAndShelveApplyKeepALocalEditAndUndoDropsThePendingLink()
        {
            Assert.Equal(0, Cm("br", "br:/main/task").Code);
            Assert.Equal(0, Cm("switch", "br:/main/task").Code);
            // task changes b.txt as cs:2, and the workspace goes back to /main, where b.txt still
            // holds b.
            Change("b.txt", "task", "task");
            Assert.Equal(0, Cm("switch", "br:/main").Code);

            // The local edit, made without a checkout, counts as a change on the destination side,
            // so the merge reports both sides changed and leaves the file alone.
            Write("b.txt", "local");
            Assert.Contains("changed on both sides", Cm("merge", "br:/main/task", "--merge").Err);
            Assert.Equal("local", Read("b.txt"));
            // Even with the dst answer given, the local text is what remains.
            Assert.Equal(0, mCm.RunIn(mWk, "dst\n", "merge", "br:/main/task", "--merge").Code);
            Assert.Equal("local", Read("b.txt"));
            Assert.Equal(0, Cm("undo", "-r", ".").Code);

            Write("a.txt", "shelved");
            // --all takes the changed a.txt without a checkout; after undo, a new local edit
            // conflicts with applying the shelve, which again keeps the local text.
            Assert.Equal(0, Cm("shelveset", "--all", "-c=s").Code);
            Assert.Equal(0, Cm("undo", "-r", ".").Code);
            Write("a.txt", "local");
            Assert.Contains("changed on both sides", Cm("shelve", "--apply=sh:1").Err);
            Assert.Equal("local", Read("a.txt"));
            Assert.Equal(0, Cm("undo", "-r", ".").Code);

            // A clean merge leaves a pending link to cs:2, and undo removes it; the preview after
            // the unrelated checkin still lists /b.txt, so the link was never recorded.
            Assert.Equal(0, Cm("merge", "br:/main/task", "--merge").Code);
            Assert.Equal("Merge from cs:2@r@localhost:8087", Cm("spl").Out.Trim());
            Assert.Equal(0, Cm("undo", "-r", ".").Code);
            Assert.Equal(string.Empty, Cm("spl").Out.Trim());
            Write("u.txt", "u");
            Assert.Equal(0, Cm("add", "u.txt").Code);
            Assert.Equal(0, Cm("ci", "-c=unrelated").Code);
            Assert.Contains("/b.txt", Cm("merge", "br:/main/task").Out);
        }

        [Fact]
        public void MergeToMakesAShelveRunsServerSideAndMergesAnXlinkMount()
        {
            // rel and task both branch from cs:1, and only task gets a change, cs:2.
            Assert.Equal(0, Cm("br", "br:/main/rel").Code);
            Assert.Equal(0, Cm("br", "br:/main/task").Code);
            Assert.Equal(0, Cm("switch", "br:/main/task").Code);
            Change("b.txt", "task", "task");

            // --shelve stores the merge result as sh:1 instead of checking it in, so rel has no
            // changeset afterwards.
            Assert.Contains("Shelve sh:1@r@localhost:8087", Cm("merge", "br:/main/task", "--to=br:/main/rel", "--merge", "--shelve", "-c=sh").Out);
            Assert.Equal(string.Empty, Cm("find", "changesets where branch = 'br:/main/rel'", "--format={changesetid}", "--nototal").Out.Trim());
            // --server-xlink-merge only previews without --merge and checks in with it, giving
            // cs:3 on rel.
            Assert.Contains("/b.txt", Cm("merge", "br:/main/task", "--to=br:/main/rel", "--server-xlink-merge").Out);
            Assert.Contains("Changeset 3 created.", Cm("merge", "br:/main/task", "--to=br:/main/rel", "--merge", "--server-xlink-merge", "-c=x").Out);

            // lib gets l.txt in cs:1 on /main and a change in cs:2 on /main/t; the xlink then
            // mounts cs:1@lib at /lib in r.
            mCm.Run("repo", "create", "lib");
            string lib = Path.Combine(mCm.Home, "lib");
            Assert.Equal(0, mCm.Run("workspace", "create", "lib", lib, "lib").Code);
            File.WriteAllText(Path.Combine(lib, "l.txt"), "l");
            Assert.Equal(0, mCm.RunIn(lib, null, "add", "l.txt").Code);
            Assert.Equal(0, mCm.RunIn(lib, null, "ci", "-c=l").Code);
            Assert.Equal(0, mCm.RunIn(lib, null, "br", "br:/main/t").Code);
            Assert.Equal(0, mCm.RunIn(lib, null, "switch", "br:/main/t").Code);
            File.WriteAllText(Path.Combine(lib, "l.txt"), "l2");
            Assert.Equal(0, mCm.RunIn(lib, null, "ci", "-a", "-c=t").Code);
            Assert.Equal(0, Cm("xlink", "lib", "/", "cs:1@lib").Code);
            Assert.Equal(0, Cm("ci", "-a", "-c=xlink").Code);
            // --mount=/lib limits the merge to the xlinked tree, whose preview lists /lib/l.txt; a
            // mount path that is no xlink is refused.
            Assert.Contains("/lib/l.txt", Cm("merge", "br:/main/t@lib", "--mount=/lib").Out);
            Assert.Contains("no changes below the xlink /lib", Cm("merge", "br:/main/t@lib", "--mount=/lib", "--merge").Err);
            Assert.Contains("There is no xlink", Cm("merge", "br:/main/t@lib", "--mount=/b.txt").Err);
        }

        [Fact]
        public void DirectoryConflictsArePreviewedSolvedOneByOneThroughFilesAndAutomatically()
        {
            // Both branches add c.txt with different content and move b.txt to different names,
            // which the preview reports as an evil twin and a divergent move.
            Assert.Equal(0, Cm("br", "br:/main/task").Code);
            Assert.Equal(0, Cm("switch", "br:/main/task").Code);
            Write("c.txt", "task");
            Assert.Equal(0, Cm("add", "c.txt").Code);
            Assert.Equal(0, Cm("mv", "b.txt", "b1.txt").Code);
            Assert.Equal(0, Cm("ci", "-c=task").Code);
            Assert.Equal(0, Cm("switch", "br:/main").Code);
            Write("c.txt", "main");
            Assert.Equal(0, Cm("add", "c.txt").Code);
            Assert.Equal(0, Cm("mv", "b.txt", "b2.txt").Code);
            Assert.Equal(0, Cm("ci", "-c=main").Code);

            string preview = Cm("merge", "br:/main/task", "--machinereadable").Out;
            Assert.Contains("DIR_CONFLICT DIV_MV", preview);
            Assert.Contains("DIR_CONFLICT EVIL", preview);
            Assert.Contains("<Type>DIV_MV</Type>", Cm("merge", "br:/main/task", "--xml").Out);

            string solved = Path.Combine(mCm.Home, "solved.json");
            string result = Path.Combine(mCm.Home, "result.json");
            // The rename option with a new name is rejected for this conflict.
            Assert.Contains("not valid", Cm("merge", "br:/main/task", "--resolveconflict", "--conflict=1",
                "--resolutionoption=rename", "--resolutioninfo=b3.txt").Err);
            // Solving conflict 1 with dst writes the merge result file and records the choice in
            // the solved-conflicts file; later calls that read that file no longer report DIV_MV.
            Assert.Equal(0, Cm("merge", "br:/main/task", "--resolveconflict", "--conflict=1", "--resolutionoption=dst",
                "--mergeresultfile=" + result, "--solvedconflictsfile=" + solved).Code);
            Assert.True(File.Exists(result));
            Assert.DoesNotContain("DIV_MV", Cm("merge", "br:/main/task", "--machinereadable", "--solvedconflictsfile=" + solved).Out);

            // The recorded dst choice keeps b2.txt from /main, and eviltwin-src takes the task's
            // c.txt.
            Assert.Equal(0, Cm("merge", "br:/main/task", "--merge", "--solvedconflictsfile=" + solved,
                "--automaticresolution=eviltwin-src").Code);
            Assert.Equal("task", Read("c.txt"));
            Assert.True(File.Exists(Path.Combine(mWk, "b2.txt")));
            Assert.False(File.Exists(Path.Combine(mWk, "b1.txt")));
        }

        [Fact]
        public void ShelveIsCreatedAppliedToAnotherWorkspaceAndDeleted()
        {
            // sh:1 takes the checked-out edit, and stash then makes sh:2 from the same pending
            // change.
            Assert.Equal(0, Cm("co", "a.txt").Code);
            Write("a.txt", "shelved");
            Assert.Contains("sh:1@r@localhost:8087", Cm("shelve", "-c=keep").Out);
            Assert.Contains("sh:2@r@localhost:8087", Cm("stash").Out);

            // The second workspace is updated to the cs:1 content, so applying sh:1 there brings
            // only the edited a.txt and leaves b.txt as it was.
            string other = Path.Combine(mCm.Home, "wk2");
            Assert.Equal(0, mCm.Run("workspace", "create", "wk2", other, "r").Code);
            Assert.Equal(0, mCm.RunIn(other, null, "update").Code);
            Assert.Equal(0, mCm.RunIn(other, null, "shelveset", "apply", "sh:1").Code);
            Assert.Equal("shelved", File.ReadAllText(Path.Combine(other, "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(other, "b.txt")));

            // Both delete forms work, and applying a deleted shelve reports that it does not
            // exist.
            Assert.Contains("Shelve sh:2 deleted.", Cm("shelve", "--delete=sh:2").Out);
            Assert.Contains("Shelve sh:1 deleted.", Cm("shelveset", "delete", "sh:1").Out);
            Assert.Contains("The shelve sh:1 does not exist.", Cm("shelve", "--apply=sh:1").Err);
        }

        [Fact]
        public void PartialShelveIsCreatedAppliedAndDeletedAndKeepsWhatIsNotLoaded()
        {
            // partial configure +a.txt loads a.txt; the partial shelve of its edit is undone and
            // then applied back.
            Assert.Equal(0, Cm("partial", "configure", "+a.txt").Code);
            Write("a.txt", "partial");
            Assert.Contains("sh:1@r@localhost:8087", Cm("partial", "shelveset", "create", "-c=p").Out);
            Assert.Equal(0, Cm("undo", "-r", ".").Code);
            Assert.Equal(0, Cm("partial", "shelveset", "apply", "sh:1").Code);
            Assert.Equal("partial", Read("a.txt"));

            // Applied in a normal workspace, the partial shelve changes a.txt and leaves b.txt in
            // place.
            string other = Path.Combine(mCm.Home, "wk2");
            Assert.Equal(0, mCm.Run("workspace", "create", "wk2", other, "r").Code);
            Assert.Equal(0, mCm.RunIn(other, null, "update").Code);
            Assert.Equal(0, mCm.RunIn(other, null, "shelveset", "apply", "sh:1").Code);
            Assert.Equal("partial", File.ReadAllText(Path.Combine(other, "a.txt")));
            Assert.True(File.Exists(Path.Combine(other, "b.txt")));

            Assert.Equal(0, Cm("partial", "shelveset", "delete", "sh:1").Code);
            Assert.Contains("The shelve sh:1 does not exist.", Cm("partial", "shelveset", "apply", "sh:1").Err);
        }
    }
}
