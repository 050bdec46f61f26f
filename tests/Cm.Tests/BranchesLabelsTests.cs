/*
 * Exercises the branch, label, attribute, changeset, log and issue-tracker commands through their
 * long and short aliases, plus the REST routes that create, rename and delete branches and labels.
 * The constructor gives each test a fresh home with repository "quake" and workspace "wk", and Cm
 * runs every command inside that workspace. Branches turns the branch list into plain names so
 * tests can compare whole lists after each change. The REST test starts `cm api` on the same home
 * and stops it in a finally block, so the process ends even when an assertion fails.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http;

namespace Cm.Tests
{
    /// <summary>Branches, labels, changesets, attributes, log and task links, on a repository with changeset 0.</summary>
    public class BranchesLabelsTests : IDisposable
    {
        readonly CmProcess mCm = new CmProcess();
        readonly string mWk;

        /// <summary>
        /// The setup commands are not checked; a failure here shows up later as failed assertions
        /// in the test.
        /// </summary>
        public BranchesLabelsTests()
        {
            mWk = Path.Combine(mCm.Home, "wk");
            mCm.Run("repo", "create", "quake");
            mCm.Run("wk", "create", "wk", mWk, "quake");
        }

        public void Dispose() => mCm.Dispose();

        (int Code, string Out, string Err) Cm(params string[] args) => mCm.RunIn(mWk, null, args);

        /// <summary>
        /// Splits the branch list into lines and words, keeps lines with more than three words and
        /// takes the fourth word as the branch name; a line whose fourth word is /main/t1 yields
        /// "/main/t1".
        /// </summary>
        string[] Branches() => Cm("branch", "list").Out.Split('\n')
            .Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Where(w => w.Length > 3).Select(w => w[3]).ToArray();

        [Fact]
        public void BranchesAreCreatedRenamedHiddenAndDeleted()
        {
            // `br` with a name and -c creates the branch with a comment.
            Assert.Equal(0, Cm("br", "br:/main/task1", "-c=first").Code);
            Assert.Equal(0, Cm("mkbr", "br:/main/task1/sub").Code);
            Assert.Contains("already exists", Cm("branch", "create", "br:/main/task1").Err);
            Assert.Contains("does not exist", Cm("mkbr", "br:/nope/x").Err);

            // A full path as the new name is refused, and the error mentions the path.
            Assert.Contains("path", Cm("branch", "rename", "br:/main/task1", "br:/main/t1").Err);
            Assert.Contains("Usage", Cm("branch", "rename", "br:/main/task1").Err);
            // unhide and showmerges with no branch argument exit with code 1.
            Assert.Equal(1, Cm("branch", "unhide").Code);
            Assert.Equal(1, Cm("branch", "showmerges").Code);
            // The new name is a short name, so the branch stays under /main and its child moves
            // with it to /main/t1/sub.
            Assert.Equal(0, Cm("rnbr", "br:/main/task1", "t1").Code);
            Assert.Equal(new[] { "/main", "/main/t1", "/main/t1/sub" }, Branches());

            Assert.Equal(0, Cm("branch", "hide", "br:/main/t1/sub").Code);
            // A hidden branch no longer appears in the list, while its parent stays.
            Assert.Equal(new[] { "/main", "/main/t1" }, Branches());
            Assert.Equal(0, Cm("branch", "unhide", "br:/main/t1/sub").Code);
            Assert.Contains("/main ", Cm("gmb").Out);
            Assert.Contains("Base changeset: cs:0", Cm("branch", "history", "br:/main/t1").Out);

            // /main/t1 still has a child, so it cannot be deleted until /main/t1/sub goes first.
            Assert.Contains("cannot be deleted", Cm("rmbr", "br:/main/t1").Err);
            Assert.Equal(0, Cm("branch", "delete", "br:/main/t1/sub").Code);
            Assert.Equal(0, Cm("br", "rm", "br:/main/t1").Code);
            Assert.Equal(new[] { "/main" }, Branches());
        }

        [Fact]
        public void AChildStartsAtItsParentsHeadAndHistoryShowsTheMerge()
        {
            Cm("br", "br:/main/task1");
            Cm("switch", "br:/main/task1");
            File.WriteAllText(Path.Combine(mWk, "a.txt"), "a");
            Cm("add", "a.txt");
            Cm("ci", "-c=one");
            Cm("switch", "br:/main");
            // Created while the workspace is on /main, yet the child's base is cs:1, the head of
            // its parent /main/task1.
            Assert.Equal(0, Cm("br", "br:/main/task1/sub").Code);
            Assert.Contains("br:/main/task1/sub parent:/main/task1 base:1", Cm("brex").Out);

            Cm("merge", "br:/main/task1", "--merge");
            Cm("ci", "-c=merge");
            // Line endings are normalized so the check also holds where output uses CRLF.
            Assert.Contains("Type: Merge to\n", Cm("dbh", "br:/main/task1").Out.Replace("\r", ""));
            Assert.Contains("MERGEENTRY;Merge to;", Cm("dbh", "br:/main/task1", "--machinereadable", "--fieldseparator=;").Out);
        }

        [Fact]
        public void LabelsAreCreatedRenamedAndDeleted()
        {
            Assert.Equal(0, Cm("label", "lb:v1", "-c=release").Code);
            Assert.Contains("already exists", Cm("mklb", "lb:v1", "cs:0").Err);
            // The --allxlinkedrepositories option is accepted on label creation.
            Assert.Equal(0, Cm("lb", "create", "lb:v2", "cs:0", "--allxlinkedrepositories").Code);
            Assert.Equal(0, Cm("rnlb", "lb:v2", "v3").Code);
            // Renaming onto an existing label name is refused.
            Assert.Contains("already exists", Cm("label", "rename", "lb:v3", "v1").Err);

            Assert.Equal(0, Cm("br", "br:/main/fix", "--label=lb:v1").Code);
            // The branch made from lb:v1 starts at cs:0, which carries both labels.
            Assert.Contains("cs:0 lb:v1 lb:v3", Cm("dbh", "br:/main/fix").Out);

            Assert.Equal(0, Cm("rmlb", "lb:v3").Code);
            Assert.Equal(0, Cm("label", "delete", "lb:v1").Code);
            // A label that was already deleted cannot be deleted again.
            Assert.Equal(1, Cm("lb", "rm", "lb:v1").Code);
            Assert.Contains("cs:0", Cm("dbh", "br:/main/fix").Out);
            Assert.DoesNotContain("lb:", Cm("dbh", "br:/main/fix").Out);
        }

        [Fact]
        public void AttributesAreCreatedSetRenamedUnsetAndDeleted()
        {
            Cm("lb", "lb:v1");
            Assert.Equal(0, Cm("att", "create", "att:status", "-c=state").Code);
            Assert.Contains("already exists", Cm("mkatt", "att:status").Err);
            Assert.Equal(0, Cm("statt", "att:status", "br:/main", "done").Code);
            Assert.Equal(0, Cm("attribute", "set", "att:status", "lb:v1", "ok").Code);
            // The error names the unknown label it was asked to set.
            Assert.Contains("lb:nope", Cm("att", "set", "att:status", "lb:nope", "ok").Err);
            File.WriteAllText(Path.Combine(mWk, "a.txt"), "a");
            Cm("add", "a.txt");
            Cm("shelveset", "create", "-c=shelf");
            // Shelvesets take attributes too; sh:1 is the shelveset just created.
            Assert.Equal(0, Cm("att", "set", "att:status", "sh:1", "shelved").Code);

            Assert.Equal(0, Cm("rnatt", "att:status", "state").Code);
            Assert.Equal(0, Cm("att", "edit", "att:state", "other comment").Code);
            Assert.Equal(0, Cm("att", "unset", "att:state", "br:/main").Code);
            // After the unset above, unsetting again reports that the attribute is not set.
            Assert.Contains("not set", Cm("rmattr", "att:state", "br:/main").Err);

            Assert.Equal(0, Cm("rmatt", "att:state").Code);
            Assert.Contains("does not exist", Cm("att", "delete", "att:state").Err);
        }

        [Fact]
        public void ChangesetCommentShowsInLogAndTheFirstChangesetStays()
        {
            Assert.Equal(0, Cm("cset", "editcomment", "cs:0", "root of all").Code);
            // The csFormat placeholders give id, branch and the edited comment on one line.
            Assert.Equal("0|/main|root of all", Cm("log", "cs:0", "--csFormat={changesetid}|{branch}|{comment}").Out.Trim());
            Assert.Contains("<Comment>root of all</Comment>", Cm("log", "--xml").Out);

            Cm("br", "br:/main/x");
            // cs:0 can be neither deleted nor moved, even once another branch exists.
            Assert.Contains("cannot be deleted", Cm("changeset", "delete", "cs:0").Err);
            Assert.Contains("cannot be moved", Cm("cset", "move", "cs:0", "br:/main/x").Err);
        }

        [Fact]
        public void TasksLinkBranchesThroughChangesetsAndTheirNames()
        {
            // With no configuration the issue tracker reports Off.
            Assert.Equal("Off", Cm("it", "status").Out.Trim());
            Assert.Equal(0, Cm("linktask", "cs:0", "1234").Code);
            Assert.Equal("br:/main@rep:quake@localhost:8087", Cm("gtb", "1234").Out.Trim());

            // Writing issuetracker.conf under HOME switches to TaskOnBranch with prefix "task", so
            // branch /main/task77 is found for task 77.
            File.WriteAllText(Path.Combine(mCm.Home, ".cmclient", "issuetracker.conf"), "mode=TaskOnBranch\nprefix=task\n");
            Cm("br", "br:/main/task77", "-c=fix");
            Assert.Equal("TaskOnBranch task", Cm("issuetracker", "status").Out.Trim());
            Assert.Equal("/main/task77|fix", Cm("gettaskbranches", "77", "--format={name}|{comment}").Out.Trim());
        }

        [Fact]
        public void BranchExplorerAndObjectSpecDescribeTheRepository()
        {
            Cm("br", "br:/main/x");
            Assert.Contains("br:/main/x parent:/main base:0", Cm("brex").Out);
            string tree = Path.Combine(mCm.Home, "tree.json");
            Assert.Equal(0, Cm("branchexplorer", "tree", "--outputfile=" + tree).Code);
            // The layout read back from the saved tree holds only cs:0, at row 0 and column 0,
            // marked current.
            Assert.Equal("cs:0 row:0 column:0 current", Cm("brex", "layout", "--tree=" + tree).Out.Trim());
            Assert.Contains("br:<name>[@<repository>[@<server>]]", Cm("objectspec").Out);
        }

        [Fact]
        public async Task RestServiceManagesBranchesAndLabels()
        {
            // A second repository on another server, used at the end to check that deletes keep
            // their server.
            mCm.Run("repo", "create", "localhost:9999", "doom");
            using Process api = mCm.StartApi(out int port);

            // The finally block stops the service by a line on its input and kills it only if it
            // has not exited within ten seconds.
            try
            {
                using HttpClient http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + port + "/api/v1/") };

                HttpResponseMessage response = await http.PostAsync("repos/quake/branches",
                    RepositoryWorkspaceTests.Json("{\"name\":\"task\",\"originType\":\"changeset\",\"origin\":\"0\"}"));
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                // PATCH renames the branch; the new name is given as a full path.
                response = await http.PatchAsync("repos/quake/branches/main/task", RepositoryWorkspaceTests.Json("{\"name\":\"/main/t2\"}"));
                Assert.Contains("/main/t2", await response.Content.ReadAsStringAsync());
                Assert.Contains("/main/t2", await http.GetStringAsync("repos/quake/branches"));
                // A malformed query gives 400 on both the branch list and a branch's changesets.
                Assert.Equal(HttpStatusCode.BadRequest, (await http.GetAsync("repos/quake/branches?q=find%20%7Bx")).StatusCode);
                Assert.Equal(HttpStatusCode.BadRequest, (await http.GetAsync("repos/quake/branches/main/changesets?q=find%20%7Bx")).StatusCode);
                Assert.Contains("\"id\":0", await http.GetStringAsync("repos/quake/branches/main/changesets"));
                Assert.Contains("\"id\":0", await http.GetStringAsync("repos/quake/changesets/0"));

                response = await http.PostAsync("repos/quake/labels", RepositoryWorkspaceTests.Json("{\"name\":\"v1\",\"changeset\":0}"));
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                await http.PatchAsync("repos/quake/labels/v1", RepositoryWorkspaceTests.Json("{\"name\":\"v2\"}"));
                Assert.Contains("\"v2\"", await http.GetStringAsync("repos/quake/labels"));
                Assert.True((await http.DeleteAsync("repos/quake/labels/v2")).IsSuccessStatusCode);
                Assert.True((await http.DeleteAsync("repos/quake/branches/main/t2")).IsSuccessStatusCode);
                // After both deletes only /main is left.
                Assert.Equal(new[] { "/main" }, Branches());

                // A repository of another server keeps its server when the branch is deleted.
                mCm.Run("mkbr", "br:/main/x@doom@localhost:9999");
                // The repository segment carries its server after "@", so the route reaches the
                // other server's repository.
                Assert.True((await http.DeleteAsync("repos/doom@localhost:9999/branches/main/x")).IsSuccessStatusCode);
                Assert.DoesNotContain("/main/x", await http.GetStringAsync("repos/doom@localhost:9999/branches"));
            }
            finally
            {
                api.StandardInput.WriteLine();
                if (!api.WaitForExit(10000))
                    api.Kill();
            }
        }
    }
}
