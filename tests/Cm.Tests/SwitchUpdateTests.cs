/*
 * Tests workspace switching, updating, selectors and partial workspaces. The constructor creates
 * repository r and workspace wk in the test's home and checks in a.txt and src/b.txt as changeset
 * 1. It creates branch /main/task and label BL1 there, then changes a.txt, adds c.txt and checks
 * in changeset 2 on /main. Cm runs commands with the workspace as the working folder, and Write,
 * Read and Exists work on files inside it. Each test checks file contents and the `wi` output to
 * see which branch, label, changeset or shelve is loaded.
 */
namespace Cm.Tests
{
    /// <summary>Switch, update, selectors and partial workspaces over a repository with two branches and a label.</summary>
    public class SwitchUpdateTests : IDisposable
    {
        readonly CmProcess mCm = new CmProcess();
        /// <summary>
        /// The workspace folder sits inside mCm.Home, so Dispose removes it along with the home.
        /// </summary>
        readonly string mWk;

        public SwitchUpdateTests()
        {
            mWk = Path.Combine(mCm.Home, "wk");
            mCm.Run("repo", "create", "r");
            Assert.Equal(0, mCm.Run("workspace", "create", "wk", mWk, "r").Code);
            Write(mWk, "a.txt", "a");
            Write(mWk, "src/b.txt", "b");
            // -R adds src together with its contents.
            Assert.Equal(0, Cm("add", "a.txt", "src", "-R").Code);
            Assert.Equal(0, Cm("ci", "-c=first").Code);
            // The branch and the label are made while the workspace is at the first changeset, so
            // both have a.txt with content a and no c.txt.
            Assert.Equal(0, Cm("branch", "create", "br:/main/task").Code);
            Assert.Equal(0, Cm("label", "create", "lb:BL1").Code);
            Write(mWk, "a.txt", "a2");
            Write(mWk, "c.txt", "c");
            Assert.Equal(0, Cm("add", "c.txt").Code);
            // --all checks in the edit of a.txt together with the added c.txt.
            Assert.Equal(0, Cm("ci", "--all", "-c=second").Code);
        }

        public void Dispose() => mCm.Dispose();

        static void Write(string wk, string path, string text)
        {
            // Parent folders are created first, so nested paths such as src/b.txt can be written.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(wk, path)));
            File.WriteAllText(Path.Combine(wk, path), text);
        }

        string Read(string path) => File.ReadAllText(Path.Combine(mWk, path));

        bool Exists(string path) => File.Exists(Path.Combine(mWk, path));

        (int Code, string Out, string Err) Cm(params string[] args) => mCm.RunIn(mWk, null, args);

        [Fact]
        public void SwitchToBranchLabelAndChangesetInEverySpecForm()
        {
            // This file is not under version control and must survive the switch.
            File.WriteAllText(Path.Combine(mWk, "private.txt"), "p");
            // A bare branch name without the br: prefix is accepted; the output names each changed
            // file by its full path.
            var (code, output, _) = Cm("switch", "main/task");
            Assert.Equal(0, code);
            Assert.Contains("Changed " + Path.Combine(mWk, "a.txt"), output);
            Assert.Equal("a", Read("a.txt"));
            Assert.False(Exists("c.txt"));
            Assert.True(Exists("private.txt"));
            // After the switch, the selector names the smart branch.
            Assert.Contains("smartbranch \"/main/task\"", Cm("ss").Out);
            Assert.Equal("Branch /main/task@r@localhost:8087", Cm("wi").Out.Trim());

            // Going back to /main brings the second content of a.txt.
            Assert.Equal(0, Cm("stb", "br:/main").Code);
            Assert.Equal("a2", Read("a.txt"));
            // A plain name that is no branch is tried as a label, then as a changeset (C-4).
            Assert.Equal(0, Cm("switch", "BL1").Code);
            Assert.Equal("Label BL1@r@localhost:8087", Cm("wi").Out.Trim());
            Assert.False(Exists("c.txt"));
            // 2 is neither a branch nor a label, so it is taken as changeset 2, which has c.txt.
            Assert.Equal(0, Cm("switch", "2").Code);
            Assert.Equal("Changeset 2@r@localhost:8087", Cm("wi").Out.Trim());
            Assert.True(Exists("c.txt"));
            // Going back to BL1 first means the switch to cs:2 reports c.txt as added, in
            // machine-readable form.
            Assert.Equal(0, Cm("switchtobranch", "--label=lb:BL1").Code);
            Assert.Contains("<ADDED:" + Path.Combine(mWk, "c.txt") + ">",
                Cm("switch", "--changeset=cs:2", "--machinereadable").Out);

            // A name that is no branch, label or changeset fails with exit code 1.
            var error = Cm("switch", "nothere");
            Assert.Equal(1, error.Code);
            Assert.Contains("nothere does not exist.", error.Err);

            // A private file where the switch brings an item is kept.
            Assert.Equal(0, Cm("switch", "BL1").Code);
            // BL1 has no c.txt, so this is a private file; switching to /main, which has c.txt,
            // leaves its contents alone.
            File.WriteAllText(Path.Combine(mWk, "c.txt"), "mine");
            Assert.Equal(0, Cm("switch", "br:/main").Code);
            Assert.Equal("mine", Read("c.txt"));
        }

        [Fact]
        public void PendingChangesAtASwitchAreLeftOrRefusedAsAnswered()
        {
            // a.txt now differs from the loaded revision, so a switch asks whether to continue.
            Write(mWk, "a.txt", "mine");
            // Answering n still exits with 0, but the workspace stays on /main.
            Assert.Equal(0, mCm.RunIn(mWk, "n\n", "switch", "main/task").Code);
            Assert.Equal("Branch /main@r@localhost:8087", Cm("wi").Out.Trim());

            // Answering y switches and keeps the edit, which status still reports as changed (CH).
            var (code, output, _) = mCm.RunIn(mWk, "y\n", "switch", "main/task");
            Assert.Equal(0, code);
            Assert.Contains("Do you want to continue?", output);
            Assert.Equal("mine", Read("a.txt"));
            Assert.Contains("CH " + Path.Combine(mWk, "a.txt"), Cm("status", "--machinereadable").Out);

            // --noinput switches without asking and keeps the change.
            Assert.Equal(0, Cm("switch", "main", "--noinput").Code);
            Assert.Equal("Branch /main@r@localhost:8087", Cm("wi").Out.Trim());
            // update --changeset=1 asks the same question and also keeps the edited a.txt.
            Assert.Equal(0, mCm.RunIn(mWk, "y\n", "update", "--changeset=1").Code);
            Assert.Equal("Changeset 1@r@localhost:8087", Cm("wi").Out.Trim());
            Assert.Equal("mine", Read("a.txt"));

            // The new client.conf keeps the workspace server and sets the Fail action, so a switch
            // with pending changes fails with code 1 and leaves the files as they are.
            File.WriteAllText(Path.Combine(mCm.Home, ".cmclient", "client.conf"),
                "<ClientConfigData><WorkspaceServer>localhost:8087</WorkspaceServer>" +
                "<PendingChangesOnSwitchAction>Fail</PendingChangesOnSwitchAction></ClientConfigData>");
            var refused = Cm("switch", "main/task", "--noinput");
            Assert.Equal(1, refused.Code);
            Assert.Contains("The workspace has pending changes", refused.Err);
            Assert.Equal("mine", Read("a.txt"));
        }

        [Fact]
        public void ShelveSettingBringsPendingChangesAcrossASwitchToABranchAShelveAndAPartialSwitch()
        {
            // With the Shelve action, answering b at the switch prompt carries the pending changes
            // over to the destination.
            File.WriteAllText(Path.Combine(mCm.Home, ".cmclient", "client.conf"),
                "<ClientConfigData><WorkspaceServer>localhost:8087</WorkspaceServer>" +
                "<PendingChangesOnSwitchAction>Shelve</PendingChangesOnSwitchAction></ClientConfigData>");
            Write(mWk, "src/b.txt", "mine");
            // The edit of src/b.txt comes across to main/task, while a.txt takes that branch's
            // content.
            Assert.Equal(0, mCm.RunIn(mWk, "b\n", "switch", "main/task").Code);
            Assert.Equal("mine", Read("src/b.txt"));
            Assert.Equal("a", Read("a.txt"));

            Write(mWk, "a.txt", "mine");
            // a.txt was edited here and also changed in cs:2, so applying the shelve conflicts.
            // With these answers, the report names shelve, destination and base, the shelve is
            // left unapplied, and the files show /main's contents.
            var (code, output, _) = mCm.RunIn(mWk, "b\np\nn\n", "switch", "br:/main");
            Assert.Equal(0, code);
            Assert.Contains("Conflict in /a.txt: source sh:2, destination cs:2, base cs:1.", output);
            Assert.Contains("The shelve 2 was not applied", output);
            Assert.Equal("a2", Read("a.txt"));
            Assert.Equal("b", Read("src/b.txt"));

            // Switching to shelve 2 loads the edits it holds for both files.
            Assert.Equal(0, Cm("switch", "sh:2").Code);
            Assert.Equal("Shelve 2@r@localhost:8087", Cm("wi").Out.Trim());
            Assert.Equal("mine", Read("a.txt"));
            Assert.Equal("mine", Read("src/b.txt"));
            // A shelve number that does not exist fails.
            Assert.Contains("sh:9 does not exist.", Cm("switch", "sh:9").Err);

            Assert.Equal(0, Cm("switch", "main").Code);
            // After the workspace is made partial, partial switch also carries pending changes
            // over when answered b.
            Assert.Equal(0, Cm("partial", "configure", "+src").Code);
            Write(mWk, "src/b.txt", "partial");
            Assert.Equal(0, mCm.RunIn(mWk, "b\n", "partial", "switch", "main/task").Code);
            Assert.Equal("Branch /main/task@r@localhost:8087", Cm("wi").Out.Trim());
            Assert.Equal("partial", Read("src/b.txt"));
        }

        [Fact]
        public void UpdateBringsCheckinsOfAnotherWorkspaceAndNeedsAMergeOverLocalChanges()
        {
            // A second workspace on the same repository makes checkins that this workspace then
            // updates to.
            string wk2 = Path.Combine(mCm.Home, "wk2");
            Assert.Equal(0, mCm.Run("workspace", "create", "wk2", wk2, "r").Code);
            Assert.Equal(0, mCm.RunIn(wk2, null, "upd").Code);
            Assert.Equal("a2", File.ReadAllText(Path.Combine(wk2, "a.txt")));
            Write(wk2, "src/b.txt", "b3");
            Write(wk2, "a.txt", "a3");
            Assert.Equal(0, mCm.RunIn(wk2, null, "ci", "--all", "-c=third").Code);

            // Updating only src brings the new src/b.txt and leaves a.txt at its old content;
            // --xml reports an action for each item.
            var (code, output, _) = Cm("update", "src", "--xml");
            Assert.Equal(0, code);
            Assert.Contains("<Action>CHANGED</Action>", output);
            Assert.Equal("b3", Read("src/b.txt"));
            Assert.Equal("a2", Read("a.txt"));
            // A full update then brings a.txt, the only file still behind.
            Assert.Equal("<CHANGED:" + Path.Combine(mWk, "a.txt") + ">", Cm("update", "--machinereadable").Out.Trim());
            Assert.Equal("a3", Read("a.txt"));

            Write(wk2, "a.txt", "a4");
            Assert.Equal(0, mCm.RunIn(wk2, null, "ci", "--all", "-c=fourth").Code);
            Write(mWk, "a.txt", "mine");
            // a.txt is edited here and newer on the server, so --dontmerge with --noinput ends
            // with exit code 2 and keeps the local file.
            var merge = Cm("update", "a.txt", "--noinput", "--dontmerge");
            Assert.Equal(2, merge.Code);
            Assert.Contains("need a merge", merge.Err);
            Assert.Equal("mine", Read("a.txt"));

            // After the edit is undone, an update with detailed progress reaches 100% and loads
            // the newest content.
            Assert.Equal(0, Cm("undo", "a.txt").Code);
            var progress = Cm("update", "--forcedetailedprogress");
            Assert.Equal(0, progress.Code);
            Assert.Contains("100%", progress.Out);
            Assert.Equal("a4", Read("a.txt"));
        }

        [Fact]
        public void UpdateMergesIncomingChangesIntoLocalOnes()
        {
            string wk2 = Path.Combine(mCm.Home, "wk2");
            Assert.Equal(0, mCm.Run("workspace", "create", "wk2", wk2, "r").Code);
            Assert.Equal(0, mCm.RunIn(wk2, null, "upd").Code);
            Write(wk2, "a.txt", "theirs");
            Write(wk2, "src/b.txt", "b3");
            Assert.Equal(0, mCm.RunIn(wk2, null, "ci", "--all", "-c=third").Code);
            // a.txt now changes on both sides, while c.txt changes only here.
            Write(mWk, "a.txt", "mine");
            Write(mWk, "c.txt", "c2");

            var merge = mCm.RunIn(mWk, "dst\n", "update");
            Assert.Equal(0, merge.Code);
            Assert.Contains("/a.txt changed on both sides", merge.Out);
            Assert.Equal("mine", Read("a.txt"));
            Assert.Equal("b3", Read("src/b.txt"));
            Assert.Equal("c2", Read("c.txt"));
            // status shows the workspace at head cs:3, with a.txt checked out and changed after
            // the merge and c.txt only changed.
            string status = Cm("status").Out;
            Assert.Contains("(cs:3 - head)", status);
            Assert.Contains("CO+CH a.txt", status);
            Assert.Contains("CH c.txt", status);

            Write(wk2, "a.txt", "theirs2");
            Assert.Equal(0, mCm.RunIn(wk2, null, "ci", "--all", "-c=fourth").Code);
            Write(mWk, "a.txt", "mine2");
            // With no answer on standard input, update reports the conflict on the error output.
            Assert.Contains("changed on both sides; update again and answer", Cm("update").Err);
            // The answer src takes the incoming content.
            Assert.Equal(0, mCm.RunIn(mWk, "src\n", "update").Code);
            Assert.Equal("theirs2", Read("a.txt"));
        }

        [Fact]
        public void SelectorsAreShownCheckedAndPinned()
        {
            // ms --equivalent prints a selector pinned to the branch's current changeset.
            Assert.Contains("smartbranch \"/main\" changeset \"2\"", Cm("ms", "--equivalent").Out);
            string selector = Cm("showselector").Out;
            // css reads a selector from standard input, so the output of showselector can be fed
            // straight back; --spec prints the spec the selector resolves to.
            Assert.Equal(0, mCm.RunIn(mWk, selector, "css").Code);
            Assert.Equal("Branch /main@r@localhost:8087", mCm.RunIn(mWk, selector, "checkselectorsyntax", "--spec").Out.Trim());
            Assert.Equal(0, Cm("update", "--changeset=1").Code);
            Assert.Equal("a", Read("a.txt"));
            // A selector made at a date after every changeset resolves to the last one, changeset
            // 2.
            string atDate = Cm("ms", "--atdate=2999-01-01").Out;
            Assert.Equal("Changeset 2@r@localhost:8087", mCm.RunIn(mWk, atDate, "css", "--spec").Out.Trim());
            // update --last returns to the newest changeset and removes the changeset pin from the
            // selector.
            Assert.Equal(0, Cm("update", "--last").Code);
            Assert.Equal("a2", Read("a.txt"));
            Assert.DoesNotContain("changeset", Cm("ss").Out);

            // An unknown word after the repository clause fails with code 1, and the message
            // quotes that word.
            var bad = mCm.RunIn(mWk, "repository \"r\" nonsense", "css");
            Assert.Equal(1, bad.Code);
            Assert.Contains("The selector is not valid near 'nonsense'", bad.Err);

            // The stand-in's edition has no SetSelector capability, so the command is not registered.
            Assert.NotEqual(0, Cm("setselector").Code);
            Assert.NotEqual(0, Cm("sts").Code);
        }

        [Fact]
        public void PartialWorkspaceLoadsOnlyWhatConfigureAsked()
        {
            // Configuring only +src loads src/b.txt and takes out the files outside it.
            Assert.Equal(0, Cm("partial", "configure", "+src").Code);
            Assert.True(Exists("src/b.txt"));
            Assert.False(Exists("a.txt"));
            Assert.False(Exists("c.txt"));

            // partial switch keeps the configuration, so a.txt stays unloaded on the other branch.
            Assert.Equal(0, Cm("partial", "switch", "main/task").Code);
            Assert.Equal("Branch /main/task@r@localhost:8087", Cm("wi").Out.Trim());
            Assert.False(Exists("a.txt"));

            // One call can add and remove paths; on /main/task, a.txt has its first content.
            Assert.Equal(0, Cm("partial", "configure", "+a.txt", "-src/").Code);
            Assert.Equal("a", Read("a.txt"));
            Assert.False(Exists("src/b.txt"));
            Assert.Equal(0, Cm("partial", "update").Code);
            // Paths are accepted with a leading slash as well as a trailing one.
            Assert.Equal(0, Cm("partial", "configure", "+/src").Code);
            Assert.True(Exists("src/b.txt"));

            // A path that is not in the repository fails with code 1.
            var missing = Cm("partial", "configure", "+nothere.txt");
            Assert.Equal(1, missing.Code);
            Assert.Contains("does not exist", missing.Err);
        }
    }
}
