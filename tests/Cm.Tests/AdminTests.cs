/*
 * Tests the administration commands end to end: each test runs commands through a CmProcess and
 * checks the exit code, the standard output and error text, and the files the commands leave under
 * its Home folder. xUnit builds a new AdminTests, and so a new CmProcess, for each test and calls
 * Dispose after it, so repositories, workspaces, triggers and configuration made in one test are
 * not seen by another. Several tests build history by writing a fast-import stream with Commit,
 * loading it with fi and reading it back with fe. The others set up repositories and workspaces
 * with mkrep and mkwk, or with MakeWorkspace.
 */
namespace Cm.Tests
{
    /// <summary>Administration: triggers, purge, code reviews, replication, fast-export/import and the server commands.</summary>
    public class AdminTests : IDisposable
    {
        /// <summary>
        /// Home is the base folder for every path these tests write or read, including the client's
        /// .cmclient folder.
        /// </summary>
        readonly CmProcess mCm = new CmProcess();

        public void Dispose() => mCm.Dispose();

        [Fact]
        public void TriggersAreStoredAndRunAroundRepositoryCreation()
        {
            string made = Path.Combine(mCm.Home, "made.txt");
            // The test creates triggers with both tr create and mktr. This after-mkrep trigger
            // appends CM_REPOSITORY_NAME to made.txt, so the file records each creation that
            // reached its after-triggers.
            Assert.Equal(0, mCm.Run("tr", "create", "after-mkrep", "log", "echo \"$CM_REPOSITORY_NAME\" >> " + made).Code);
            Assert.Equal(0, mCm.Run("mktr", "before-mkrep", "guard",
                "case \"$CM_REPOSITORY_NAME\" in bad*) echo no bad names; exit 1;; esac").Code);

            // badone matches bad*, so the guard exits 1. mkrep then fails with code 1 and puts the
            // trigger's echo in the error text. made.txt later holds only good, which shows the
            // after-mkrep trigger did not run for the refused name.
            var (code, _, err) = mCm.Run("mkrep", "badone");
            Assert.Equal(1, code);
            Assert.Contains("guard (before-mkrep) failed: no bad names", err);
            Assert.Equal(0, mCm.Run("mkrep", "good").Code);
            Assert.Equal("good", File.ReadAllText(made).Trim());

            // chtr picks the trigger by type and position 1, then renames it and moves it to
            // position 3. With --format, {0} prints the position and {1} the name, giving "3
            // guard2".
            Assert.Equal(0, mCm.Run("chtr", "before-mkrep", "1", "--name=guard2", "--position=3").Code);
            Assert.Equal("3 guard2", mCm.Run("tr", "list", "before-mkrep", "--format={0} {1}").Out.Trim());
            // The log trigger has no filter, so {filter} prints nothing and the line ends right
            // after the bar.
            Assert.Contains("log after-mkrep|", mCm.Run("tr", "list", "--format={name} {type}|{filter}").Out);
            Assert.Contains("'after-foo' is not valid", mCm.Run("ltr", "after-foo").Err);
            // Triggers are removed by position. Once position 3 is gone, deleting it again reports
            // that it does not exist, and badtwo, which the removed guard would have refused, is
            // created.
            Assert.Equal(0, mCm.Run("rmtr", "before-mkrep", "3").Code);
            Assert.Contains("does not exist", mCm.Run("tr", "delete", "before-mkrep", "3").Err);
            Assert.Equal(0, mCm.Run("mkrep", "badtwo").Code);
            Assert.Contains("\tbefore-checkin", mCm.Run("stt").Out);
        }

        [Fact]
        public void TriggersStopOrFollowCheckinAddAndBranchCreation()
        {
            string wk = Path.Combine(mCm.Home, "wk"), log = Path.Combine(mCm.Home, "log.txt");
            mCm.Run("mkrep", "r");
            mCm.Run("mkwk", "wk", wk, "r@localhost:8087");
            // The guard refuses any checkin comment that contains wip. The other three triggers
            // log the changeset, fail every add after it is done, and refuse every branch
            // creation.
            mCm.Run("mktr", "before-checkin", "guard", "case \"$CM_COMMENT\" in *wip*) echo no wip; exit 1;; esac");
            mCm.Run("mktr", "after-checkin", "log", "echo \"$CM_CHANGESET\" >> " + log);
            mCm.Run("mktr", "after-add", "late", "echo too late; exit 2");
            mCm.Run("mktr", "before-mkbranch", "nobranch", "exit 1");
            File.WriteAllText(Path.Combine(wk, "a.txt"), "a");

            // The after-add trigger exits 2, but add reports code 1 along with the trigger's name,
            // type and output.
            var (code, _, err) = mCm.RunIn(wk, null, "add", "a.txt");
            Assert.Equal(1, code);
            Assert.Contains("late (after-add) failed: too late", err);
            Assert.Contains("The trigger guard (before-checkin) failed: no wip", mCm.RunIn(wk, null, "ci", "-c=wip").Err);
            // The wip checkin was refused, so after-checkin never ran and log.txt was never
            // created.
            Assert.False(File.Exists(log));
            Assert.Contains("Created cs:1@r@localhost:8087", mCm.RunIn(wk, null, "ci", "-c=done").Out);
            // CM_CHANGESET holds the full changeset spec, matching what ci prints.
            Assert.Equal("cs:1@r@localhost:8087", File.ReadAllText(log).Trim());
            // A filter limits the trigger to the items that match it.
            mCm.Run("chtr", "before-checkin", "1", "--filter=*.never");
            File.WriteAllText(Path.Combine(wk, "a.txt"), "b");
            // No item matches *.never, so the guard no longer applies to a.txt, and a wip comment
            // now checks in with code 0.
            Assert.Equal(0, mCm.RunIn(wk, null, "ci", "-a", "-c=wip").Code);
            // The before-mkbranch trigger exits 1, so br create fails with code 1 and /main/x is
            // never made.
            Assert.Equal(1, mCm.RunIn(wk, null, "br", "create", "/main/x").Code);
            Assert.DoesNotContain("/main/x", mCm.RunIn(wk, null, "branch", "list").Out);
        }

        [Fact]
        public void XlinksLoadTheLinkedTreeAndAreCheckedInEditedAndShown()
        {
            string lib = Path.Combine(mCm.Home, "lib"), app = Path.Combine(mCm.Home, "app");
            foreach (string rep in new[] { "lib", "app" })
            {
                mCm.Run("mkrep", rep);
                mCm.Run("mkwk", rep, Path.Combine(mCm.Home, rep), rep + "@localhost:8087");
            }
            Directory.CreateDirectory(Path.Combine(lib, "src"));
            File.WriteAllText(Path.Combine(lib, "src", "lib.c"), "v1");
            mCm.RunIn(lib, null, "add", "-R", "src");
            mCm.RunIn(lib, null, "ci", "-c=one");
            File.WriteAllText(Path.Combine(lib, "src", "lib.c"), "v2");
            // lib now has cs:1 with lib.c as v1 and cs:2 with v2. The xlink steps below tell them
            // apart by that content.
            mCm.RunIn(lib, null, "ci", "--all", "-c=two");

            string ext = Path.Combine(app, "ext");
            // -w makes a writable xlink named ext to the root of cs:1@lib. The output gives the
            // full local path and completes the spec with the server.
            Assert.Equal(ext + " --> cs:1@lib@localhost:8087 (writable)", mCm.RunIn(app, null, "xlink", "-w", "ext", "/", "cs:1@lib").Out.Trim());
            Assert.Equal("v1", File.ReadAllText(Path.Combine(ext, "src", "lib.c")));
            Assert.Contains("Created cs:1@app", mCm.RunIn(app, null, "ci", "-c=link").Out);
            // -e repoints the existing xlink to cs:2@lib, and the workspace reloads the linked
            // tree at once, so lib.c reads v2.
            Assert.Equal(0, mCm.RunIn(app, null, "xlink", "-e", "ext", "cs:2@lib").Code);
            Assert.Equal("v2", File.ReadAllText(Path.Combine(ext, "src", "lib.c")));
            mCm.RunIn(app, null, "ci", "-c=edit");
            Assert.Equal(ext + " --> cs:2@lib@localhost:8087 (writable)", mCm.RunIn(app, null, "xlink", "-s", "ext").Out.Trim());

            // Another workspace loads the checked-in xlink's tree, and lists it as controlled.
            string app2 = Path.Combine(mCm.Home, "app2");
            mCm.Run("mkwk", "app2", app2, "app@localhost:8087");
            mCm.RunIn(app2, null, "update");
            Assert.Equal("v2", File.ReadAllText(Path.Combine(app2, "ext", "src", "lib.c")));
            // ls -R of the xlinked folder shows no private items, so the tree loaded by update
            // counts as controlled in app2.
            Assert.DoesNotContain("private", mCm.RunIn(app2, null, "ls", "-R", "ext").Out);

            // -rr makes a relative xlink from /src of lib, and its files load under app/src.
            Assert.Equal(Path.Combine(app, "src") + " --> cs:2@lib@localhost:8087 (relative)",
                mCm.RunIn(app, null, "xlink", "-rr", "src", "/src", "cs:2@lib").Out.Trim());
            Assert.True(File.Exists(Path.Combine(app, "src", "lib.c")));
            Assert.Contains("already exists", mCm.RunIn(app, null, "xlink", "ext", "/", "cs:1@lib").Err);
            Assert.Contains("The changeset 9 does not exist", mCm.RunIn(app, null, "xlink", "x", "/", "cs:9@lib").Err);
            // A writable xlink to a path other than / is refused with a message on standard
            // output, not on the error stream.
            Assert.Contains("Only xlinks to root (/)", mCm.RunIn(app, null, "xlink", "-w", "y", "/src", "cs:2@lib").Out);
            // -s finds an xlink only at the xlink's own folder, not at a file inside its tree.
            // After undo drops the new relative xlink, src has none either.
            Assert.Contains("There is no xlink at", mCm.RunIn(app, null, "xlink", "-s", "src/lib.c").Err);
            Assert.Equal(0, mCm.RunIn(app, null, "undo", "src").Code);
            Assert.Contains("There is no xlink at", mCm.RunIn(app, null, "xlink", "-s", "src").Err);
        }

        [Fact]
        public void ArchiveMovesARevisionsDataOutAndBack()
        {
            string wk = Path.Combine(mCm.Home, "w"), archive = Path.Combine(mCm.Home, "arch");
            mCm.Run("mkrep", "r");
            mCm.Run("mkwk", "w", wk, "r@localhost:8087");
            File.WriteAllText(Path.Combine(wk, "big.bin"), "one");
            mCm.RunIn(wk, null, "add", "big.bin");
            mCm.RunIn(wk, null, "ci", "-c=1");
            File.WriteAllText(Path.Combine(wk, "big.bin"), "two");
            mCm.RunIn(wk, null, "ci", "--all", "-c=2");
            string blobs = Path.Combine(mCm.Home, ".cmclient");
            // Counts every file under .cmclient whose path contains blob. While both revisions of
            // big.bin are stored, the count is 2.
            int Blobs() => Directory.GetFiles(blobs, "*", SearchOption.AllDirectories).Count(f => f.Contains("blob"));

            // Archiving the cs:1 revision writes one file into the archive folder and drops the
            // stored blobs from 2 to 1. Restoring brings the count back to 2.
            Assert.Contains("Archived revid:", mCm.RunIn(wk, null, "archive", "big.bin#cs:1", "--file=" + archive).Out);
            Assert.Single(Directory.GetFiles(archive));
            Assert.Equal(1, Blobs());
            Assert.Contains("is already archived", mCm.RunIn(wk, null, "arch", "big.bin#cs:1", "--file=" + archive).Err);
            Assert.Equal(0, mCm.RunIn(wk, null, "arch", "big.bin#cs:1", "--restore", "--file=" + archive).Code);
            Assert.Equal(2, Blobs());
            Assert.Contains("is not archived", mCm.RunIn(wk, null, "arch", "big.bin#cs:1", "--restore", "--file=" + archive).Err);
            // With no revision spec and no --file, arch fails with code 1.
            Assert.Equal(1, mCm.RunIn(wk, null, "arch", "big.bin").Code);

            // Blobs are per server: a clone's data stays when the original's revision is archived.
            mCm.Run("clone", "r", "r2");
            // Archiving r's cs:1 revision again leaves the count at 2, where the first archive
            // dropped it to 1. cat through the workspace on r then fails, while r2's copy of the
            // revision still gives "one".
            mCm.RunIn(wk, null, "archive", "big.bin#cs:1", "--file=" + archive);
            Assert.Equal(2, Blobs());
            Assert.Equal(1, mCm.RunIn(wk, null, "cat", "big.bin#cs:1").Code);
            Assert.Equal("one", mCm.Run("cat", "serverpath:/big.bin#cs:1@r2@localhost:8087").Out);
        }

        /// <summary>
        /// Replace only works if configure writes the exact text &lt;PurgeEnabled&gt;false into
        /// client.conf. If that text differs, the file stays unchanged with no error, and purge
        /// commands keep being refused.
        /// </summary>
        void EnablePurge()
        {
            mCm.Run("configure", "--language=en", "--workingmode=upworkingmode", "--user=alice",
                "--password=x", "--server=localhost:8087");
            string conf = Path.Combine(mCm.Home, ".cmclient", "client.conf");
            File.WriteAllText(conf, File.ReadAllText(conf).Replace("<PurgeEnabled>false", "<PurgeEnabled>true"));
        }

        [Fact]
        public void PurgeIsRefusedUntilEnabledThenRegisteredRunAndListed()
        {
            mCm.Run("mkrep", "r1");
            // Before EnablePurge the same register call fails with code 1. Afterwards it succeeds
            // and prints only the new purge id, which later calls pass back.
            Assert.Equal(1, mCm.Run("purge", "register", ".png", "2020-01-01", "--repository=r1").Code);
            EnablePurge();

            string id = mCm.Run("purge", "register", ".png", "2020-01-01", "--repository=r1").Out.Trim();
            Assert.Contains("Status: Ready", mCm.Run("purge", "show", id).Out);
            // The extension must be given with its leading dot; png without it is refused.
            Assert.Contains("'png' is not valid", mCm.Run("purge", "register", "png", "2020-01-01", "--repository=r1").Err);
            Assert.Equal("", mCm.Run("purge", "history").Out.Trim());

            // execute asks for confirmation, and the "y\n" passed as standard input answers it.
            // history lists a purge only once it has run, as id plus status.
            Assert.Equal(0, mCm.RunIn(mCm.Home, "y\n", "purge", "execute", id).Code);
            Assert.Equal(id + " Completed", mCm.Run("purge", "history").Out.Trim());
            Assert.Contains("cannot be deleted in its current state", mCm.Run("purge", "unregister", id).Err);

            // The first revision of old.png is purged; the head's revision keeps its data.
            File.WriteAllText(Path.Combine(mCm.Home, "png.dat"), Commit("main", 1, "first", "old.png", "PNG")
                + Commit("main", 2, "second", "old.png", "PNG2"));
            mCm.Run("fi", "r2", "png.dat");
            id = mCm.Run("purge", "register", ".png", "2010-01-01", "--repository=r2").Out.Trim();
            // The data date lies before 2010-01-01 for both revisions of old.png, yet only one
            // revision is counted: the head revision is kept. Its size, 3 bytes, is the length of
            // "PNG".
            Assert.Contains(".png: 1 revisions, 3 bytes", mCm.Run("purge", "show", id).Out);
            Assert.Equal(0, mCm.RunIn(mCm.Home, "y\n", "purge", "execute", id).Code);
            mCm.Run("fe", "r2", "out.dat");
            string exported = File.ReadAllText(Path.Combine(mCm.Home, "out.dat"));
            // In fast-export, the purged revision appears with empty data, while the head keeps
            // its 4 bytes "PNG2".
            Assert.Contains("old.png\ndata 0\n", exported);
            Assert.Contains("old.png\ndata 4\nPNG2", exported);
            // The purged mark goes with a copy, whose data is then complete.
            mCm.Run("clone", "r2", "r3");
            Assert.Contains(", 0 errors", mCm.Run("chkdb", "rep:r3").Out);
        }

        /// <summary>
        /// Builds one commit in fast-import text with inline file content. The committer time grows
        /// by 1000 per mark. For example, Commit("main", 1, "first", "a.txt", "a") gives a commit
        /// on refs/heads/main with mark :1, time 978308200, "data 5" for the comment, no from line,
        /// and "data 1" for the content, followed by a blank line. The data lengths come from
        /// string.Length, so they match byte counts only for ASCII text.
        /// </summary>
        static string Commit(string branch, int mark, string comment, string file, string content, string from = null)
        {
            return "commit refs/heads/" + branch + "\nmark :" + mark + "\ncommitter ann <ann@x> " + (978307200 + mark * 1000)
                + " +0000\ndata " + comment.Length + "\n" + comment + "\n" + (from == null ? "" : "from " + from + "\n")
                + "M 100644 inline " + file + "\ndata " + content.Length + "\n" + content + "\n\n";
        }

        [Fact]
        public void FastExportOfAnImportIsImportedBackToTheSameHistory()
        {
            // The first commit's trailing newlines are trimmed so that a second M line, taking
            // b.txt from blob mark :9 ("hello\n", 6 bytes), joins the same commit before the blank
            // line. The main-task commit starts from mark :1 and has a quoted path with escaped
            // quotes. "done" ends the stream.
            string stream = "blob\nmark :9\ndata 6\nhello\n" + Commit("main", 1, "first", "src/a.txt", "a").TrimEnd('\n')
                + "\nM 100644 :9 b.txt\n\n" + Commit("main", 2, "second", "src/a.txt", "aa")
                + Commit("main-task", 3, "task", "\"q \\\"x\\\".txt\"", "q", ":1") + "done\n";
            File.WriteAllText(Path.Combine(mCm.Home, "s.dat"), stream);
            Assert.Contains("Imported 3 changesets; the repository has 2 branches.", mCm.Run("fi", "r1", "s.dat", "--stats").Out);

            // Exporting r1, importing that into r2 and exporting r2 must give identical text, so
            // an import and export round trip keeps marks, branches, times and paths unchanged.
            Assert.Equal(0, mCm.Run("fe", "r1", "a.dat").Code);
            Assert.Equal(0, mCm.Run("fast-import", "r2", "a.dat").Code);
            Assert.Equal(0, mCm.Run("fast-export", "r2", "b.dat").Code);
            string a = File.ReadAllText(Path.Combine(mCm.Home, "a.dat"));
            Assert.Equal(a, File.ReadAllText(Path.Combine(mCm.Home, "b.dat")));
            // Export writes the committer as "ann <ann>", not the imported "ann <ann@x>". Mark 3's
            // time, 978310200, is 978307200 + 3 * 1000 from Commit.
            Assert.Contains("commit refs/heads/main-task\nmark :3\ncommitter ann <ann> 978310200 +0000\ndata 4\ntask\nfrom :1\n"
                + "M 100644 inline \"q \\\"x\\\".txt\"\ndata 1\nq\n", a);
            // The blob referenced by mark is exported as inline data on the commit that uses it.
            Assert.Contains("M 100644 inline b.txt\ndata 6\nhello\n", a);
            Assert.Equal(0, mCm.Run("fe", "r1", "task.dat", "--branch=main/task").Code);
            // The repository's branch /main/task is named with a dash in the stream, main-task,
            // and --branch takes the repository's own name.
            Assert.StartsWith("commit refs/heads/main-task\nmark :3\n", File.ReadAllText(Path.Combine(mCm.Home, "task.dat")));

            File.WriteAllText(Path.Combine(mCm.Home, "bad.dat"), "commit refs/heads/main\ncommitter a <a> 1 +0000\ndata 0\nfrom :7\n");
            Assert.Contains("mark :7 is not defined", mCm.Run("fi", "r3", "bad.dat").Err);
        }

        [Fact]
        public void BranchesArePushedPulledClonedAndRefusedWhenDiverged()
        {
            File.WriteAllText(Path.Combine(mCm.Home, "s.dat"), Commit("main", 1, "first", "a.txt", "a")
                + Commit("main", 2, "second", "a.txt", "b") + Commit("main-task", 3, "task", "t.txt", "t", ":1"));
            mCm.Run("fi", "r1", "s.dat");
            mCm.Run("fe", "r1", "r1.dat");
            mCm.Run("mkrep", "r2");
            mCm.Run("mkrep", "r3@other:9000");

            // The main branch already exists in a fresh r2, so the push copies changesets 1 and 2
            // and adds no branch. Repeating the push copies nothing.
            Assert.Equal("Copied 2 changesets and 0 new branches to r2@localhost:8087.", mCm.Run("push", "br:/main@r1", "r2").Out.Trim());
            Assert.StartsWith("Copied 0 changesets", mCm.Run("push", "br:/main@r1", "r2").Out);
            Assert.Equal(new[] { "1", "2" }, mCm.Run("hist", "serverpath:/a.txt#br:/main@r2@localhost:8087",
                "--format={changesetid}").Out.Trim().Split(Environment.NewLine));
            // pull, like push, takes the source branch first and the destination second. The task
            // branch brings its one changeset and the new branch.
            Assert.Equal("Copied 1 changesets and 1 new branches to r2@localhost:8087.", mCm.Run("pull", "br:/main/task@r1", "r2").Out.Trim());
            Assert.Equal(0, mCm.Run("replicate", "br:/main/task@r2", "r3@other:9000").Code);
            Assert.Equal(0, mCm.Run("clone", "r2@localhost:8087", "r4").Code);
            foreach (string copy in new[] { "r2", "r4" })
            {
                mCm.Run("fe", copy, copy + ".dat");
                // Every copy, made by push, pull or clone, exports the same text as r1, so
                // changeset ids and marks are kept across the copies.
                Assert.Equal(File.ReadAllText(Path.Combine(mCm.Home, "r1.dat")), File.ReadAllText(Path.Combine(mCm.Home, copy + ".dat")));
            }

            mCm.Run("fi", "r5", "s.dat");
            // r5 is imported separately from the same stream, yet pushing its main to r1 is
            // refused as diverged. Changesets made by two separate imports therefore do not count
            // as the same.
            Assert.Contains("The branch /main has changesets in r1 that the source does not have",
                mCm.Run("push", "br:/main@r5", "r1").Err);
            Assert.Contains("does not exist", mCm.Run("push", "br:/nope@r1", "r2").Err);
        }

        string MakeWorkspace(string repository)
        {
            mCm.Run("configure", "--language=en", "--workingmode=upworkingmode", "--user=alice",
                "--password=x", "--server=localhost:8087");
            string wk = Path.Combine(mCm.Home, "wk_" + repository);
            mCm.Run("mkrep", repository);
            Assert.Equal(0, mCm.Run("wk", "create", "w_" + repository, wk, repository).Code);
            return wk;
        }

        [Fact]
        public void CodeReviewsAreCreatedEditedListedAndDeleted()
        {
            string wk = MakeWorkspace("r1");
            string id = mCm.RunIn(wk, null, "cr", "br:/main", "review main").Out.Trim();
            // With --format "{id} {guid}", splitting on the space gives the numeric id at index 0
            // and the guid at index 1. The edit below addresses the review by its guid.
            string[] second = mCm.RunIn(wk, null, "codereview", "cs:0", "review zero", "--status=Reviewed",
                "--format={id} {guid}").Out.Trim().Split(' ');

            // A status-only edit of a review without assignee is stored, and an edit without
            // --status keeps the status.
            Assert.Equal(0, mCm.RunIn(wk, null, "cr", "-e", id, "--status=rework required").Code);
            Assert.Equal(0, mCm.RunIn(wk, null, "cr", "-e", second[1], "--assignee=alice").Code);
            // The status text "rework required" is stored as ReworkRequired. The first review has
            // no assignee, so its line has two spaces between status and target.
            Assert.Equal(new[] { id + " ReworkRequired  br:/main", second[0] + " Reviewed alice cs:0" },
                mCm.RunIn(wk, null, "find", "review", "--format={id} {status} {assignee} {target}", "--nototal")
                    .Out.Trim().Split(Environment.NewLine));

            Assert.Contains("'bad' does not exist", mCm.RunIn(wk, null, "cr", "br:/main", "t", "--status=bad").Err);
            // -d deletes several reviews in one call. Editing a deleted review then reports that
            // it does not exist.
            Assert.Equal(0, mCm.RunIn(wk, null, "cr", "-d", id, second[0]).Code);
            Assert.Contains("code review " + id + " does not exist", mCm.RunIn(wk, null, "cr", "-e", id).Err);
        }

        [Fact]
        public void ServerCommandsWorkOnTheServerState()
        {
            File.WriteAllText(Path.Combine(mCm.Home, "s.dat"), Commit("main", 1, "first", "a.txt", "a"));
            mCm.Run("fi", "r1", "s.dat");
            // One imported commit gives a count of 2 changesets. Each server keeps its blobs under
            // servers/<host>_<port>/blobs, and Single expects exactly one there, for a.txt's
            // content.
            Assert.Equal("Repository r1@localhost:8087: 2 changesets and 1 file revisions checked, 0 errors.", mCm.Run("chkdb").Out.Trim());
            string blobs = Path.Combine(mCm.Home, ".cmclient", "servers", "localhost_8087", "blobs");
            File.Delete(Directory.GetFiles(blobs).Single());
            // With that blob deleted, checkdatabase reports 1 error and exits with code 1.
            var (code, output, _) = mCm.Run("checkdatabase", "rep:r1");
            Assert.Equal(1, code);
            Assert.Contains("1 errors.", output);

            Assert.Equal(0, mCm.Run("admin", "readonly", "enter").Code);
            // While the server is read-only, mkrep is refused with a message naming the server.
            Assert.Contains("localhost:8087 is in read-only mode", mCm.Run("mkrep", "r2").Err);
            Assert.Contains("is not in read-only mode", mCm.Run("admin", "readonly", "leave").Out);
            Assert.Equal(0, mCm.Run("mkrep", "r2").Code);

            Assert.Contains("wrote 4096 KB in", mCm.Run("iostats").Out);
            // The client is configured before support bundle runs. The bundle's message reports
            // one file written to s.zip.
            mCm.Run("configure", "--language=en", "--server=localhost:8087", "--workingmode=upworkingmode", "--user=a", "--password=b");
            Assert.Contains("Wrote 1 files to", mCm.Run("support", "bundle", "s.zip").Out);
        }
    }
}
