/*
 * Drives the command-line client through a workspace's life and checks each step through several
 * status forms, the find and lock commands, and the REST endpoints. Files are added, checked out,
 * moved, removed, checked in and undone along the way. The constructor gives every test a new
 * repository and workspace holding three files that are not yet under control. CheckInFirstFiles
 * puts two of them into changeset 1 and leaves c.txt private. Cm runs commands with the workspace
 * as working directory, while mCm.Run starts in the home directory, which is outside any
 * workspace.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Cm.Tests
{
    /// <summary>Pending changes of a workspace, their status and their check-in.</summary>
    public class PendingChangesTests : IDisposable
    {
        readonly CmProcess mCm = new CmProcess();
        /// <summary>
        /// Workspace root under the home directory; the relative paths given to Write, Read and Cm
        /// all resolve against it.
        /// </summary>
        readonly string mWk;

        public PendingChangesTests()
        {
            mWk = Path.Combine(mCm.Home, "wk");
            mCm.Run("repo", "create", "r");
            // Only the workspace creation is asserted; it needs the repository made on the
            // previous line.
            Assert.Equal(0, mCm.Run("workspace", "create", "wk", mWk, "r").Code);
            // Nothing is added here, so all three files start private and each test chooses what
            // goes under control.
            Write("a.txt", "a");
            Write("src/b.txt", "b");
            Write("c.txt", "c");
        }

        public void Dispose() => mCm.Dispose();

        void Write(string path, string text)
        {
            // Parent folders are created first so that nested paths such as src/b.txt can be
            // written.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(mWk, path)));
            File.WriteAllText(Path.Combine(mWk, path), text);
        }

        string Read(string path) => File.ReadAllText(Path.Combine(mWk, path));

        (int Code, string Out, string Err) Cm(params string[] args) => mCm.RunIn(mWk, null, args);

        /// <summary>
        /// Adds a.txt and the src tree recursively and checks them in as changeset 1, leaving c.txt
        /// private; later checks such as the cs:1 header and c.txt being reported as private depend
        /// on this.
        /// </summary>
        void CheckInFirstFiles()
        {
            Assert.Equal(0, Cm("add", "a.txt", "src", "-R").Code);
            Assert.Equal(0, Cm("ci", "-c=first").Code);
        }

        [Fact]
        public void ChangesShowInEveryStatusFormCheckInAndUndo()
        {
            // Each kind of pending change is made once so the status forms can be compared: a.txt
            // is checked out, edited and then removed, so it ends up as DE; b.txt is moved and
            // c.txt is added.
            CheckInFirstFiles();
            Assert.Equal(0, Cm("co", "a.txt").Code);
            Write("a.txt", "a2");
            Assert.Equal(0, Cm("mv", "src/b.txt", "src/b2.txt").Code);
            Assert.Equal(0, Cm("rm", "a.txt").Code);
            Assert.Equal(0, Cm("add", "c.txt").Code);

            string status = Cm("status").Out;
            Assert.Contains("br:/main@r@localhost:8087 (cs:1 - head)", status);
            Assert.Contains(" DE a.txt", status);
            Assert.Contains(" MV src/b.txt -> src/b2.txt", status);
            Assert.Contains(" AD c.txt", status);
            Assert.Contains("cs:1@r@localhost:8087", Cm("status", "--compact").Out);
            // --header prints only the branch line, --noheader and --nostatus leave it out, and
            // --short, --machinereadable and --xml list the changes with full paths or the old
            // path.
            Assert.Equal("br:/main@r@localhost:8087 (cs:1 - head)", Cm("status", "--header").Out.Trim());
            Assert.DoesNotContain("br:/main", Cm("status", "--noheader").Out);
            Assert.DoesNotContain("br:/main", Cm("status", "--nostatus").Out);
            Assert.Contains("smartbranch \"/main\"", Cm("status", "--selector").Out);
            Assert.Contains(Path.Combine(mWk, "c.txt"), Cm("status", "--short").Out);
            // A machine-readable move gives the change type, a percentage, then the full old and
            // new paths separated by spaces.
            Assert.Contains($"MV 0% {Path.Combine(mWk, "src", "b.txt")} {Path.Combine(mWk, "src", "b2.txt")}",
                Cm("status", "--machinereadable").Out);
            Assert.Contains("<OldPath>src/b.txt</OldPath>", Cm("status", "--xml").Out);

            // Checking in all the pending changes creates changeset 2, after which no move is
            // pending.
            var (code, output, _) = Cm("ci", "-c=second");
            Assert.Equal(0, code);
            Assert.Contains("Created cs:2@r@localhost:8087", output);
            Assert.DoesNotContain("MV", Cm("status", "--machinereadable").Out);

            // The comment from a file; then undo puts the disk back.
            File.WriteAllText(Path.Combine(mCm.Home, "comment"), "third");
            // b2.txt gets both a content change and a move of c.txt into src, so the recursive
            // undo has to reverse both; the reads that follow check the restored content and the
            // original location.
            Assert.Equal(0, Cm("co", "src/b2.txt").Code);
            Write("src/b2.txt", "changed");
            Assert.Equal(0, Cm("mv", "c.txt", "src").Code);
            Assert.Equal(0, Cm("undo", "-r").Code);
            Assert.Equal("b", Read("src/b2.txt"));
            Assert.Equal("c", Read("c.txt"));
            // With the header suppressed, an empty machine-readable status means no pending change
            // is left.
            Assert.Empty(Cm("status", "--machinereadable", "--noheader").Out.Trim());
            // Without a path, undo also finds what is no longer on disk.
            Assert.Equal(0, Cm("rm", "c.txt").Code);
            Assert.Equal(0, Cm("undo", "-r").Code);
            Assert.Equal("c", Read("c.txt"));

            // c.txt is changed on disk without a checkout; --all picks it up, and the comment
            // comes from the file written earlier, giving changeset 3.
            Write("c.txt", "c3");
            Assert.Equal(0, Cm("ci", "--all", "--commentsfile=" + Path.Combine(mCm.Home, "comment")).Code);
            Assert.Contains("cs:3", Cm("status", "--header").Out);

            // Directory-only undo goes down the tree with -r.
            Directory.CreateDirectory(Path.Combine(mWk, "n", "m"));
            Assert.Equal(0, Cm("add", "-R", "n").Code);
            Assert.Equal(0, Cm("undo", "--dir-only", "-r", "n").Code);
            // The recursive directory-only undo leaves no added entry for n or n/m.
            Assert.DoesNotContain("AD", Cm("status", "--machinereadable", "--noheader").Out);
        }

        [Fact]
        public void MistakesGiveTheirErrors()
        {
            // A path outside any workspace is refused even when the command runs from inside one.
            var (code, _, error) = Cm("add", Path.Combine(mCm.Home, "outside.txt"));
            Assert.Equal(1, code);
            Assert.Contains("is not in a workspace", error);

            (code, _, error) = mCm.Run("status");
            Assert.Equal(1, code);
            Assert.Equal(mCm.Home + " is not in a workspace.", error.Trim());

            (code, _, error) = Cm("ci", "-c=nothing");
            Assert.Equal(1, code);
            Assert.Contains("There are no changes to check in.", error);

            (code, _, error) = Cm("clist", "delete", "nope");
            Assert.Equal(1, code);
            Assert.Contains("The changelist nope does not exist.", error);
        }

        [Fact]
        public void LocksAndChangelistsListWhatWasDone()
        {
            CheckInFirstFiles();
            Assert.Equal(0, Cm("co", "a.txt", "--silent").Code);
            // --silent still takes the lock: the listing shows a 36-character id, then other
            // fields, the workspace name and the path; after unlock the lock list is empty.
            Assert.Matches("[0-9a-f-]{36} .+ wk .*a.txt", Cm("listlocks").Out);
            Assert.Equal(0, Cm("unlock", "a.txt").Code);
            Assert.Empty(Cm("lock", "list").Out.Trim());

            // While one workspace holds the lock, another refuses the checkout.
            string wk2 = Path.Combine(mCm.Home, "wk2");
            Assert.Equal(0, mCm.Run("workspace", "create", "wk2", wk2, "r").Code);
            // The second workspace must be updated to get a.txt before it can try a checkout.
            Assert.Equal(0, mCm.RunIn(wk2, null, "update").Code);
            Assert.Equal(0, Cm("co", "a.txt").Code);
            var (code, _, error) = mCm.RunIn(wk2, null, "co", "a.txt");
            Assert.NotEqual(0, code);
            Assert.Contains("is locked by", error);
            // unco releases the lock, and then the same checkout from the second workspace
            // succeeds.
            Assert.Equal(0, Cm("unco", "a.txt").Code);
            Assert.Equal(0, mCm.RunIn(wk2, null, "co", "a.txt").Code);

            Assert.Equal(0, Cm("clist", "create", "ui", "screen").Code);
            Assert.Equal(0, Cm("clist", "add", "ui", "a.txt").Code);
            Assert.Equal(0, Cm("clist", "edit", "ui", "ux").Code);
            // The changelist was created with a description, given a.txt and then renamed; the
            // listing shows the new name, the description and the file's full path indented by
            // four spaces.
            Assert.Equal($"ux: screen\n    {Path.Combine(mWk, "a.txt")}", Cm("clist").Out.Trim());
            Assert.Contains("ux (screen)", Cm("status", "--changelists").Out);
        }

        [Fact]
        public void FindAndUndoCommandsWorkOnTheLocalChanges()
        {
            CheckInFirstFiles();
            Write("a.txt", "a2");
            // fc finds changed files and fp finds private ones; after editing a.txt, the only
            // private file is c.txt.
            Assert.Equal(Path.Combine(mWk, "a.txt"), Cm("fc").Out.Trim());
            Assert.Equal(Path.Combine(mWk, "c.txt"), Cm("fp").Out.Trim());
            // One number is printed per path, in the order the paths are given: the changed a.txt
            // gives 5 and the private c.txt gives 2.
            Assert.Equal("5\n2", Cm("wktreenodestatus", "a.txt", "c.txt").Out.Trim());
            Assert.Contains("Locally changed " + Path.Combine(mWk, "a.txt"), Cm("gs", "a.txt").Out);
            Assert.Contains("Private " + Path.Combine(mWk, "c.txt"), Cm("gs", "c.txt").Out);
            Assert.Contains("does not exist", Cm("gs", "nosuch.txt").Err);
            // --withrevinfo with format fields 0 and 5 puts branch and revision on the line, here
            // revision 1 on main.
            Assert.Contains("br:/main#1", Cm("gs", "--withrevinfo", "--format={0} {5}", "src/b.txt").Out);

            // unc undoes the edit made without a checkout, prints each path in the given format
            // and restores the checked-in content; with -R it also reaches src/b.txt inside the
            // folder.
            var (code, output, _) = Cm("unc", "a.txt", "--format=U {0}");
            Assert.Equal(0, code);
            Assert.Contains("U " + Path.Combine(mWk, "a.txt"), output);
            Assert.Equal("a", Read("a.txt"));
            Write("src/b.txt", "b2");
            Assert.Equal(0, Cm("unc", "-R", "src").Code);
            Assert.Equal("b", Read("src/b.txt"));

            // fc tells checked-out (4), added (3) and changed (5) items; without -R not those in subfolders.
            Assert.Equal(0, Cm("co", "a.txt").Code);
            Assert.Equal(0, Cm("add", "c.txt").Code);
            Write("src/b.txt", "b2");
            // Without -R only the root items a.txt and c.txt are listed, in that order, each
            // followed by its code.
            Assert.Equal($"{Path.Combine(mWk, "a.txt")} 4\n{Path.Combine(mWk, "c.txt")} 3",
                Cm("fc", "--format={0} {1}").Out.Trim());
            Assert.EndsWith("b.txt 5", Cm("fc", "--format={0} {1}", "-R").Out.Trim());
            // Undoing the whole workspace returns it to changeset 1 before the checkout tests.
            Assert.Equal(0, Cm("undo", ".", "-r").Code);

            Assert.Equal(0, Cm("co", "src/b.txt").Code);
            Assert.Contains("src/b.txt", Cm("fco").Out);
            // Format field 1 of fco is the user holding the checkout, which here is the current OS
            // user.
            Assert.Equal(Environment.UserName, Cm("fco", "--format={1}").Out.Trim());
            // unuc undoes the checkout of the unchanged file and prints its path, so fco lists
            // nothing afterwards.
            Assert.Contains("src/b.txt", Cm("unuc", "src/b.txt").Out);
            Assert.Empty(Cm("fco").Out.Trim());

            File.Delete(Path.Combine(mWk, "a.txt"));
            // After a.txt is deleted on disk, al makes status report it as DE, and unco then puts
            // the file back with its content.
            Assert.Equal(0, Cm("al").Code);
            Assert.Contains(" DE a.txt", Cm("status").Out);
            Assert.Equal(0, Cm("unco", "a.txt").Code);
            Assert.Equal("a", Read("a.txt"));

            // The rule is attached to the workspace named here; status shows c.txt as IG only when
            // --ignored is given.
            Assert.Equal(0, Cm("addignorepattern", "--workspace=wk", "c.txt").Code);
            Assert.Contains(" IG c.txt", Cm("status", "--ignored").Out);
            // Without --workspace the current one; a rooted rule with a wildcard.
            Write("src/x.o", "o");
            Write("x.o", "o");
            Assert.Equal(0, Cm("addignorepattern", "/src/*.o").Code);
            Assert.Contains(" IG src/x.o", Cm("status", "--ignored").Out);
            // Only src/x.o matches the rooted rule, so x.o at the root remains PR.
            Assert.Contains(" PR x.o", Cm("status", "--private").Out);

            Write("src/b.txt", "b2");
            (code, output, _) = Cm("autoci", "-c=auto");
            Assert.Equal(0, code);
            Assert.Contains("Created cs:2", output);
        }

        [Fact]
        public async Task RestListsUndoesAndChecksInChanges()
        {
            using Process api = mCm.StartApi(out int port);
            // StartApi returns the process and its port; the finally block kills the process
            // however the test ends.
            try
            {
                using HttpClient http = new HttpClient();
                // Workspace endpoints are addressed by the workspace name.
                string url = $"http://127.0.0.1:{port}/api/v1/wkspaces/wk/";
                CheckInFirstFiles();
                Write("a.txt", "a2");
                Cm("add", "c.txt");

                // Retry waits until the server accepts connections; the types filter keeps only
                // added items, so the edited a.txt is absent.
                string changes = await Retry(() => http.GetStringAsync(url + "changes?types=added"));
                Assert.Contains("\"changes\":[\"AD\"]", changes);
                Assert.DoesNotContain("a.txt", changes);

                // A DELETE with a JSON list of paths undoes those changes, and the response lists
                // the undone paths.
                var undo = new HttpRequestMessage(HttpMethod.Delete, url + "changes")
                {
                    Content = new StringContent("{\"paths\":[\"c.txt\"]}", Encoding.UTF8, "application/json"),
                };
                Assert.Contains("c.txt", await (await http.SendAsync(undo)).Content.ReadAsStringAsync());

                Cm("co", "a.txt");
                // The POST only starts the check-in; the loop polls GET checkin up to 50 times,
                // 100 ms apart (about 5 seconds), for Finished before status is read.
                await http.PostAsync(url + "checkin", new StringContent("{\"comment\":\"rest\"}", Encoding.UTF8, "application/json"));
                for (int i = 0; i < 50 && !(await http.GetStringAsync(url + "checkin")).Contains("Finished"); i++)
                    await Task.Delay(100);
                Assert.Contains("cs:2", Cm("status", "--header").Out);
            }
            finally
            {
                api.Kill();
            }
        }

        /// <summary>
        /// Retries only connection failures, 100 ms apart; once i reaches 100 the filter stops
        /// matching and the exception propagates, so the wait lasts about 10 seconds at most, and
        /// any other exception propagates at once.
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
