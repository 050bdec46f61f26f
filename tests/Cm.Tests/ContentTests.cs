/*
 * Checks history, content, diff, patch, listing, archive, revert and changeset editing, both
 * through cm commands and through the REST routes, against a repository whose contents after each
 * changeset are known exactly. The constructor builds the four changesets in order and checks
 * every step, so each test starts from cs:4 loaded in the workspace. Write creates missing folders
 * before writing, Read returns a workspace file's text, and History returns "changeset:revid"
 * lines that several tests split to get a changeset number or a revision id. The REST test starts
 * `cm api` on the same home and wraps its first request in Retry.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;

namespace Cm.Tests
{
    /// <summary>
    /// History and content over a repository with four changesets: 1 adds a.txt, src/b.txt and
    /// c.txt; 2 edits a.txt; 3 moves src/b.txt to src/b2.txt; 4 deletes c.txt.
    /// </summary>
    public class ContentTests : IDisposable
    {
        readonly CmProcess mCm = new CmProcess();
        readonly string mWk;

        public ContentTests()
        {
            mWk = Path.Combine(mCm.Home, "wk");
            mCm.Run("repo", "create", "r");
            Assert.Equal(0, mCm.Run("workspace", "create", "wk", mWk, "r").Code);
            Write("a.txt", "one\ntwo\nthree\n");
            Write("src/b.txt", "b\n");
            Write("c.txt", "c\n");
            Assert.Equal(0, Cm("add", "a.txt", "src", "c.txt", "-R").Code);
            Assert.Equal(0, Cm("ci", "-c=first").Code);
            Write("a.txt", "one\nTWO\nthree\nfour\n");
            // --all checks in the edited a.txt without a separate checkout.
            Assert.Equal(0, Cm("ci", "--all", "-c=edit").Code);
            Assert.Equal(0, Cm("mv", "src/b.txt", "src/b2.txt").Code);
            Assert.Equal(0, Cm("ci", "-c=move").Code);
            Assert.Equal(0, Cm("rm", "c.txt").Code);
            Assert.Equal(0, Cm("ci", "-c=delete").Code);
        }

        public void Dispose() => mCm.Dispose();

        void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(mWk, path)));
            File.WriteAllText(Path.Combine(mWk, path), text);
        }

        string Read(string path) => File.ReadAllText(Path.Combine(mWk, path));

        (int Code, string Out, string Err) Cm(params string[] args) => mCm.RunIn(mWk, null, args);

        /// <summary>
        /// Lines look like "2:&lt;revid&gt;", oldest first; empty entries are dropped so a trailing
        /// newline adds nothing.
        /// </summary>
        string[] History(string path) => Cm("history", path, "--format={changesetid}:{id}").Out
            .Split('\n', StringSplitOptions.RemoveEmptyEntries);

        [Fact]
        public void CatAndGetRevisionGiveTheBytesOfTheAskedRevision()
        {
            // With no spec, cat gives the loaded revision, which is the cs:2 text.
            Assert.Equal("one\nTWO\nthree\nfour\n", Cm("cat", "a.txt").Out);
            Assert.Equal("one\ntwo\nthree\n", Cm("getfile", "a.txt#cs:1").Out);
            // c.txt is deleted in cs:4, but a server path at cs:3 still finds it.
            Assert.Equal("c\n", Cm("cat", "serverpath:/c.txt#cs:3").Out);
            // The first history line is cs:1, and the part after ":" is its revision id.
            string firstRev = History("a.txt")[0].Split(':')[1];
            Assert.Equal(0, Cm("cat", "revid:" + firstRev + "@r", "--file=" + Path.Combine(mCm.Home, "old.txt")).Code);
            Assert.Equal("one\ntwo\nthree\n", File.ReadAllText(Path.Combine(mCm.Home, "old.txt")));

            var (code, _, error) = Cm("cat", "revid:999");
            Assert.Equal(1, code);
            Assert.Contains("revid:999 could not be downloaded", error);
            (code, _, error) = Cm("cat", "src");
            Assert.Equal(1, code);
            Assert.Contains("The revision of a directory cannot be downloaded.", error);
            Assert.DoesNotContain("Could not find file", error);

            // gr writes the cs:1 content into the workspace file.
            Assert.Equal(0, Cm("gr", "a.txt#cs:1").Code);
            Assert.Equal("one\ntwo\nthree\n", Read("a.txt"));
        }

        [Fact]
        public void HistoryAndAnnotateFollowTheItemAcrossItsChangesets()
        {
            Assert.Equal(new[] { "1", "2" }, History("a.txt").Select(l => l.Split(':')[0]));
            // src changes in cs:1 when created and in cs:3 when b.txt inside it is moved.
            Assert.Equal(new[] { "1", "3" }, History("src").Select(l => l.Split(':')[0]));
            string moved = Cm("history", "src/b2.txt", "--moveddeleted").Out;
            Assert.Contains("CS:1", moved);
            Assert.Contains("Moved from /src/b.txt to /src/b2.txt", moved);
            Assert.Contains("Removed /c.txt", Cm("history", "serverpath:/c.txt#cs:1", "--moveddeleted").Out);
            Assert.Contains("<RevisionHistoriesResult>", Cm("history", "a.txt", "--xml").Out);

            // "one" and "three" date from cs:1; "TWO" replaced "two" and "four" was added in cs:2.
            Assert.Equal("1 one|2 TWO|1 three|2 four|",
                Cm("annotate", "a.txt", "--format={changeset} {content}|").Out.Replace("\n", ""));
            // The output's second line is the second line of the cs:1 text, "two".
            Assert.Equal("1 two|", Cm("blame", "a.txt#cs:1", "--format={changeset} {content}|").Out.Split('\n')[1]);
            Write("a.txt", "one\n TWO\nthree\nfour\nfive\n");
            // Local edits not checked in are marked -1: " TWO" with its leading space and the new
            // "five".
            Assert.Equal("1 one|-1  TWO|1 three|2 four|-1 five|",
                Cm("annotate", "a.txt", "--format={changeset} {content}|").Out.Replace("\n", ""));
            // Ignoring whitespace, " TWO" matches the "TWO" of cs:2, so only "five" stays at -1.
            Assert.Equal("1 one|2  TWO|1 three|2 four|-1 five|",
                Cm("annotate", "a.txt", "--ignore=ignorewhitespaces", "--format={changeset} {content}|").Out.Replace("\n", ""));

            var (code, _, error) = Cm("annotate", "nothere.txt");
            Assert.Equal(1, code);
            Assert.Contains("cannot be found", error);
        }

        [Fact]
        public void DiffShowsTheChangedItemsAndLines()
        {
            string diff = Cm("diff", "cs:1", "cs:4").Out;
            Assert.Contains("C \"/a.txt\"", diff);
            Assert.Contains("D \"/c.txt\"", diff);
            // M marks a move and gives both the old and the new path.
            Assert.Contains("M \"/src/b.txt\" \"/src/b2.txt\"", diff);
            Assert.Contains($"C \"{Path.Combine(mWk, "a.txt")}\"", Cm("diff", "cs:1", "cs:4", "--fullpaths").Out);
            // Between cs:3 and cs:4 only the deletion of c.txt differs.
            Assert.Equal("D|\"/c.txt\"\n", Cm("diff", "cs:3", "cs:4", "--format={status}|{path}").Out);
            Cm("label", "create", "lb:L1", "cs:1");
            Cm("label", "create", "lb:L2", "cs:2");
            // L1 and L2 sit on cs:1 and cs:2, so only a.txt differs.
            Assert.Equal("C \"/a.txt\"\n", Cm("diff", "lb:L1", "lb:L2").Out);
            string download = Path.Combine(mCm.Home, "dl");
            Cm("diff", "cs:1", "cs:2", "--download=" + download);
            // The download writes the two sides under src and dst; a.txt differs between them.
            Assert.NotEqual(File.ReadAllText(Path.Combine(download, "src", "a.txt")),
                File.ReadAllText(Path.Combine(download, "dst", "a.txt")));
            Assert.Equal("- two\n+ TWO\n+ four\n", Cm("diff", "cs:1", "cs:2", "a.txt").Out);
            // The loaded a.txt was last changed in cs:2, so its diff matches the cs:1 to cs:2
            // diff.
            Assert.Equal("- two\n+ TWO\n+ four\n", Cm("diff", "a.txt").Out);
            Assert.Contains("no changes for nothere", Cm("diff", "cs:1", "cs:2", "nothere").Err);
            // One changed line ("two" to "TWO"), one added ("four"), none deleted; --format fills
            // the counts by position.
            Assert.Equal("1 lines changed, 1 added, 0 deleted", Cm("dm", "a.txt#cs:1", "a.txt#cs:2").Out.Trim());
            Assert.Equal("1/1/0", Cm("dm", "a.txt#cs:1", "a.txt#cs:2", "--format={0}/{1}/{2}").Out.Trim());

            string patch = Cm("patch", "cs:1", "cs:2").Out;
            Assert.Contains("+++ b/a.txt", patch);
            File.WriteAllText(Path.Combine(mCm.Home, "p.diff"), patch);
            // Reverting a.txt to cs:1 first makes the patch apply onto the old text.
            Assert.Equal(0, Cm("revert", "a.txt#cs:1").Code);
            Assert.Equal(0, Cm("patch", "--apply", Path.Combine(mCm.Home, "p.diff")).Code);
            Assert.Equal("one\nTWO\nthree\nfour\n", Read("a.txt"));

            // A move and a deletion, applied on cs:2.
            File.WriteAllText(Path.Combine(mCm.Home, "m.diff"), Cm("patch", "cs:2", "cs:4").Out);
            // Drops the pending revert so the switch below starts from a clean workspace.
            Cm("undo", "a.txt");
            // At cs:2 both src/b.txt and c.txt still exist, so the move and the deletion have
            // something to act on.
            Assert.Equal(0, Cm("switch", "cs:2").Code);
            Assert.Equal(0, Cm("patch", "--apply", Path.Combine(mCm.Home, "m.diff")).Code);
            Assert.Equal("b\n", Read("src/b2.txt"));
            Assert.False(File.Exists(Path.Combine(mWk, "c.txt")) || File.Exists(Path.Combine(mWk, "src/b.txt")));
        }

        [Fact]
        public void LsAndFileinfoShowTheLoadedRevisions()
        {
            string[] sizeAndIds = Cm("ls", "a.txt", "--format={formattedsize}|{revid}|{parentrevid}").Out.Trim().Split('|');
            // The cs:2 text "one\nTWO\nthree\nfour\n" is 4 + 4 + 6 + 5 = 19 bytes.
            Assert.Equal("19 bytes", sizeAndIds[0]);
            Assert.NotEqual(sizeAndIds[1], sizeAndIds[2]);
            Write("priv.txt", "p");
            Assert.Equal(0, Cm("co", "a.txt").Code);
            string ls = Cm("ls", "--format={name}|{changeset}|{checkout}|{location}").Out;
            // A checked-out file shows CO in both the changeset and checkout columns.
            Assert.Contains("a.txt|CO|CO|br:/main", ls);
            Assert.Contains("src|3||br:/main", ls);
            // A private file has no changeset or checkout, and its location reads (private).
            Assert.Contains("priv.txt|||(private)", ls);
            // The workspace metadata folder .cmwk is not listed.
            Assert.DoesNotContain(".cmwk", ls);
            Assert.Contains("b2.txt|3", Cm("ls", "-R", "--format={name}|{changeset}").Out);
            Write("src/new.txt", "new");
            Assert.Equal(0, Cm("add", "src/new.txt").Code);
            // The pattern matches both files; b2.txt is 2 bytes ("b\n"), new.txt is 3 bytes and
            // checked out.
            Assert.Equal("b2.txt:2:\nnew.txt:3:CO\n", Cm("ls", "src/*.txt", "--format={name}:{size}:{checkout}").Out);
            // With --tree=cs:1 the listing shows c.txt, which was deleted later.
            Assert.Contains("/c.txt", Cm("ls", "/", "--tree=cs:1").Out);
            Assert.Contains("c.txt", Cm("ls", "-s=rep \"r\" path \"/\" br \"/main\" changeset \"1\"").Out);

            Assert.Equal("2|CheckedOut|txt", Cm("fileinfo", "a.txt", "--format={RevisionChangeset}|{Status}|{Type}").Out.Trim());
            Assert.Equal(0, Cm("crt", "src/b2.txt", "--type=bin").Code);
            Assert.Contains("bin", Cm("fileinfo", "src/b2.txt", "--format={Type}").Out);
            // Changing the type to exe is refused with exit code 1.
            Assert.Equal(1, Cm("crt", "src/b2.txt", "--type=exe").Code);
            // Bytes that include a zero are expected to be detected as binary.
            File.WriteAllBytes(Path.Combine(mWk, "d.bin"), new byte[] { 0, 1, 2 });
            Cm("add", "d.bin");
            Cm("ci", "d.bin", "-c=binary");
            Assert.Equal("bin", Cm("fileinfo", "d.bin", "--format={Type}").Out.Trim());

            // The text after "cm fileinfo main.c " in the help is reused as the argument, so the
            // documented example must run.
            string example = Cm("help", "fileinfo").Out.Split("cm fileinfo main.c ")[1].Trim();
            string fields = Cm("fileinfo", "a.txt", example).Out;
            Assert.Contains("ServerPath: /a.txt", fields);
            Assert.DoesNotContain("Owner:", fields);
        }

        [Fact]
        public void ArchivedDataIsShownAsArchivedAndIsNoFault()
        {
            Assert.Contains("Archived revid:", Cm("archive", "a.txt#cs:1", "--file=" + Path.Combine(mCm.Home, "arch")).Out);
            // Only the cs:1 revision of a.txt is archived; the cs:2 one stays available.
            Assert.Equal("1 Archived|2 Available|", Cm("history", "a.txt", "--format={changesetid} {datastatus}|").Out.Replace("\n", ""));
            var (code, _, error) = Cm("cat", "a.txt#cs:1");
            Assert.Equal(1, code);
            Assert.Contains("is archived", error);
            Assert.DoesNotContain("Could not find file", error);
            // Archived data must not count as an error in the database check.
            Assert.Contains(", 0 errors.", Cm("chkdb", "rep:r").Out);
        }

        [Fact]
        public void RevertAndUndeleteBringOldContentBackAsPendingChanges()
        {
            Assert.Equal(0, Cm("revert", "a.txt#cs:1").Code);
            Assert.Equal("one\ntwo\nthree\n", Read("a.txt"));
            string revId = Cm("history", "serverpath:/c.txt#cs:1", "--format={id}").Out.Trim();
            Assert.Equal(0, Cm("undelete", "revid:" + revId + "@r@localhost:8087", "c.txt").Code);
            Assert.Equal("c\n", Read("c.txt"));
            string status = Cm("status").Out;
            // The revert leaves a.txt checked out and changed, and the undelete leaves c.txt
            // added.
            Assert.Contains(" CO+CH a.txt", status);
            Assert.Contains(" AD c.txt", status);

            Write("priv.txt", "p");
            Assert.Contains("cannot be found", Cm("revert", "priv.txt#cs:1").Err);
            Assert.Contains("cannot be found", Cm("revert", "a.txt#cs:99").Err);
            Assert.Contains("cannot be found", Cm("undelete", "revid:999", "x.txt").Err);
        }

        [Fact]
        public void ChangesetsOfAHistoryAreEditedMovedDeletedAndLogged()
        {
            Assert.Equal(0, Cm("changeset", "editcomment", "cs:2", "edited").Code);
            Assert.Contains("edited", Cm("log", "cs:2").Out);
            Assert.Equal("/a.txt|C|2", Cm("log", "cs:2", "--itemFormat={path}|{shortstatus}|{revno}", "--csFormat={items}").Out.Trim());
            // From cs:1 to cs:3 gives 2 and 3, so the --from changeset itself is not listed.
            Assert.Equal("2 3", string.Join(" ", Cm("log", "--from=cs:1", "cs:3", "--csFormat={changesetid} ").Out.Split(' ',
                StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)));

            Assert.Equal(0, Cm("branch", "create", "br:/main/task", "--changeset=3").Code);
            Assert.Equal(0, Cm("changeset", "move", "cs:4", "br:/main/task").Code);
            // Once cs:4 is moved to the new branch, that branch differs from its base cs:3 only by
            // the deletion of c.txt.
            Assert.Equal("D \"/c.txt\"\n", Cm("diff", "br:/main/task").Out);
            Assert.Contains("/main/task", Cm("ls", "/", "--tree=br:/main/task").Out);
            string all = Cm("log", "--from=cs:2", "cs:4", "--allbranches", "--csFormat={changesetid}:{branch} ").Out;
            Assert.Contains("3:/main ", all);
            Assert.Contains("4:/main/task ", all);
            Assert.Contains("0:/main", Cm("log", "cs:4", "--ancestors", "--csFormat={changesetid}:{branch} ").Out);
            // cs:3 is the base of /main/task and cannot be deleted, while cs:4 can.
            Assert.Equal(1, Cm("changeset", "delete", "cs:3").Code);
            Assert.Equal(0, Cm("changeset", "delete", "cs:4").Code);
            Assert.DoesNotContain("4:", Cm("log", "--csFormat={changesetid}: ").Out);
        }

        [Fact]
        public async Task RestGivesContentsHistoryDiffsAndRevertsAndUndeletes()
        {
            using Process api = mCm.StartApi(out int port);
            try
            {
                using HttpClient http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/api/v1/") };
                // Retry covers requests that fail to connect at first.
                string root = await Retry(() => http.GetStringAsync("repos/r/branches/main/contents"));
                Assert.Contains("\"path\":\"/a.txt\"", root);
                Assert.Contains("/blob\"", root);
                // History line [1] is cs:2, so that revision is expected to belong to changeset 2.
                Assert.Contains("\"changeset\":2", await http.GetStringAsync("repos/r/revisions/" + History("a.txt")[1].Split(':')[1]));
                string c = await http.GetStringAsync("repos/r/changesets/1/contents/c.txt");
                // The "content" field of the JSON is cut out by string splits and requested
                // relative to BaseAddress.
                Assert.Equal("c\n", await http.GetStringAsync(c.Split("\"content\":\"")[1].Split('"')[0]));
                Assert.Contains("\"changesetId\":2", await http.GetStringAsync("repos/r/branches/main/history?item=/a.txt"));
                Assert.Contains("\"changesetId\":1", await http.GetStringAsync("repos/r/changesets/1/history/src/b.txt"));
                Assert.Contains("\"status\":\"Changed\",\"path\":\"/a.txt\"", await http.GetStringAsync("repos/r/changesets/2/diff"));
                Assert.Contains("\"status\":\"Deleted\",\"path\":\"/c.txt\"", await http.GetStringAsync("repos/r/changesets/4/diff/1"));
                // An unknown revision id gives 404.
                Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync("repos/r/revisions/999")).StatusCode);
                Assert.Contains("\"relativePath\":\"/\"", await http.GetStringAsync("wkspaces/wk/fileinfo"));

                // The body's changeset selects the revision to revert to, and the workspace file
                // must then hold the cs:1 text.
                var revert = await http.PutAsync("wkspaces/wk/revert/a.txt",
                    new StringContent("{\"changeset\":1}", Encoding.UTF8, "application/json"));
                Assert.Equal(HttpStatusCode.OK, revert.StatusCode);
                Assert.Equal("one\ntwo\nthree\n", Read("a.txt"));
                string revId = Cm("history", "serverpath:/c.txt#cs:1", "--format={id}").Out.Trim();
                var undelete = await http.PostAsync("wkspaces/wk/undelete",
                    new StringContent("{\"revSpec\":\"revid:" + revId + "\",\"path\":\"c.txt\"}",
                        Encoding.UTF8, "application/json"));
                Assert.Equal(HttpStatusCode.OK, undelete.StatusCode);
                Assert.Contains("\"Added\"", await http.GetStringAsync("wkspaces/wk/fileinfo/c.txt"));
            }
            finally
            {
                // The service is killed outright rather than sent a line on its input.
                api.Kill();
            }
        }

        /// <summary>
        /// Retries on HttpRequestException with 100 ms delays; once i reaches 100 the filter no
        /// longer matches and the exception propagates.
        /// </summary>
        static async Task<string> Retry(Func<Task<string>> request)
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    return await request();
                }
                catch (HttpRequestException) when (i < 100)
                {
                    await Task.Delay(100);
                }
            }
        }
    }
}
