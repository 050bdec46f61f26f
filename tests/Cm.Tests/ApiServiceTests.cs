/*
 * Runs `cm api` as a separate process and checks its HTTP answers on a loopback port: routing, the
 * JSON error bodies for bad input, unknown objects and other failures, shelving, blob download and
 * several read routes. Each test that talks to the service first calls StartApi, which stores the
 * process and its port in fields that Url and Dispose read later. Some tests build a repository
 * and workspace with ordinary cm commands before the service starts, and one creates its
 * repository through the API itself. Error responses are checked by AssertError, which matches the
 * status code and two fragments of the body.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Cm.Tests
{
    /// <summary>`cm api` started as its users start it, answering on a free port of 127.0.0.1.</summary>
    public class ApiServiceTests : IDisposable
    {
        /// <summary>
        /// Owns the temporary HOME folder for this test object, so repositories and workspaces made
        /// here are seen by the cm commands and by the service started from it.
        /// </summary>
        readonly CmProcess mCm = new CmProcess();
        /// <summary>
        /// Stays zero until StartApi sets it, so Url is only meaningful after StartApi.
        /// </summary>
        int mPort;
        readonly HttpClient mHttp = new HttpClient();
        /// <summary>
        /// Stays null in tests that never start the service, which is why Dispose checks for null.
        /// </summary>
        Process mApi;

        public void Dispose()
        {
            // The service is stopped before the home folder it runs in is deleted; a test that
            // already stopped it by sending a line is left alone.
            if (mApi != null && !mApi.HasExited)
                mApi.Kill();
            mCm.Dispose();
        }

        [Fact]
        public async Task ServesUntilALineIsRead()
        {
            StartApi();

            // The API methods that no controller calls have no route.
            var response = await mHttp.GetAsync(Url("api/v1/wkspaces"));
            // An unmatched route gives a bare 404 with an empty body, unlike the JSON errors that
            // AssertError expects.
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
            Assert.Empty(await response.Content.ReadAsStringAsync());
            Assert.Equal(HttpStatusCode.NotFound,
                (await mHttp.PostAsync(Url("api/v1/wkspaces/wk/update"), null)).StatusCode);

            // An empty line on the redirected input is the signal that stops the service.
            mApi.StandardInput.WriteLine();
            Assert.True(mApi.WaitForExit(30000), "cm api did not stop");
            Assert.Equal(0, mApi.ExitCode);
            // Once the process has exited nothing listens on the port, so the request fails to
            // connect rather than getting a status code.
            await Assert.ThrowsAsync<HttpRequestException>(() => mHttp.GetAsync(Url("api/v1/repos")));
        }

        [Fact]
        public void RefusesAPortOutOfRange()
        {
            // 70000 is above 65535, the largest TCP port, so the command must fail with exit code
            // 1.
            var (code, output, error) = mCm.Run("api", "--port=70000");
            Assert.Equal(1, code);
            // No " at " in either stream means the failure is reported as a message and not as a
            // stack trace.
            Assert.DoesNotContain(" at ", output + error);
        }

        [Fact]
        public async Task MissingOrInvalidInputGives400Json()
        {
            StartApi();

            // With an empty message the Contains check always passes, so only the status code and
            // the "code":400 field are tested here.
            await AssertError(400, "", await mHttp.PostAsync(Url("api/v1/repos"), Json("")));
            await AssertError(400, "", await mHttp.PutAsync(Url("api/v1/wkspaces/wk/revert/a.txt"), Json("")));
            // "{}" parses as JSON but has no changeset, so the error must name the missing
            // Changeset field.
            await AssertError(400, "Changeset", await mHttp.PutAsync(Url("api/v1/wkspaces/wk/revert/a.txt"), Json("{}")));
            // The query is URL-encoded: %20 is a space and %7B and %7D are braces, so the message
            // echoes the decoded text "find {x}".
            await AssertError(400, "Invalid query format: find {x}",
                await mHttp.GetAsync(Url("api/v1/repos/r/changesets?q=find%20%7Bx%7D")));
            await AssertError(400, "Invalid change type: a{b}",
                await mHttp.GetAsync(Url("api/v1/wkspaces/wk/changes?types=a%7Bb%7D")));
        }

        /// <summary>Needs the stand-in's repository store.</summary>
        [Fact]
        public async Task UnknownObjectGives404AndOtherFailures500Json()
        {
            StartApi();

            await AssertError(404, "Unknown repository: nosuch", await mHttp.GetAsync(Url("api/v1/repos/nosuch")));

            // The first creation of r succeeds, so the second identical request fails for a reason
            // that is neither bad input nor an unknown object, and must give 500.
            Assert.Equal(HttpStatusCode.OK, (await mHttp.PostAsync(Url("api/v1/repos"), Json("{\"name\":\"r\"}"))).StatusCode);
            await AssertError(500, "", await mHttp.PostAsync(Url("api/v1/repos"), Json("{\"name\":\"r\"}")));
        }

        [Fact]
        public async Task BranchItemPathsMayEndInARouteWord()
        {
            StartApi();

            // The root routes refuse a relative item before any lookup; the item routes ignore it.
            await AssertError(400, "Item path must be absolute.",
                await mHttp.GetAsync(Url("api/v1/repos/r/branches/main/history?item=x")));
            // Each path puts a route word (contents, history, changesets) inside the branch or
            // item part; only non-400 is required, so 404 or another status still passes.
            foreach (string path in new[] { "main/contents/docs/history", "main/contents/a/contents",
                "main/history/src/changesets", "main/contents/a/history/b" })
            {
                var response = await mHttp.GetAsync(Url("api/v1/repos/r/branches/" + path + "?item=x"));
                Assert.NotEqual(HttpStatusCode.BadRequest, response.StatusCode);
            }
        }

        [Fact]
        public async Task ShelvesetRouteShelvesTheWorkspaceChanges()
        {
            string wk = Path.Combine(mCm.Home, "wk");
            mCm.Run("repo", "create", "r");
            Assert.Equal(0, mCm.Run("workspace", "create", "wk", wk, "r").Code);
            File.WriteAllText(Path.Combine(wk, "a.txt"), "shelved");
            Assert.Equal(0, mCm.RunIn(wk, null, "add", "a.txt").Code);
            StartApi();

            var response = await mHttp.PostAsync(Url("api/v1/wkspaces/wk/shelvesets"), Json("{\"comment\":\"over rest\"}"));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // Polls about ten seconds, fetching then sleeping 100 ms each round, until the checkin
            // status reports a shelveset.
            string status = "";
            for (int i = 0; i < 100 && !status.Contains("sh:"); i++, Thread.Sleep(100))
                status = await mHttp.GetStringAsync(Url("api/v1/wkspaces/wk/checkin"));
            // The first shelveset of repository r is expected, spelled with its repository and
            // server.
            Assert.Contains("sh:1@r@localhost:8087", status);
            Assert.Contains("over rest", mCm.RunIn(wk, null, "find", "shelve").Out);
            await AssertError(404, "Unknown workspace: nowk",
                await mHttp.PostAsync(Url("api/v1/wkspaces/nowk/shelvesets"), Json("{}")));
        }

        [Fact]
        public async Task BlobIsSentThenItsTemporaryFileRemoved()
        {
            // This folder becomes TMPDIR for the service, so the check below can see exactly the
            // temporary files it leaves.
            string tmp = Directory.CreateDirectory(Path.Combine(mCm.Home, "tmp")).FullName;
            string wk = Directory.CreateDirectory(Path.Combine(mCm.Home, "wk")).FullName;
            StartApi(tmp);
            await mHttp.PostAsync(Url("api/v1/repos"), Json("{\"name\":\"r\"}"));
            Assert.Equal(0, mCm.Run("workspace", "create", "wk", wk, "r").Code);
            File.WriteAllText(Path.Combine(wk, "a.txt"), "hello");
            Assert.Equal(0, mCm.RunIn(wk, null, "add", "a.txt").Code);
            Assert.Equal(0, mCm.RunIn(wk, null, "checkin", "-c=one").Code);

            string content = await mHttp.GetStringAsync(Url("api/v1/repos/r/changesets/1/contents/a.txt"));
            // The revision id is taken from the content JSON and used to build the blob route.
            long revId = System.Text.Json.JsonDocument.Parse(content).RootElement.GetProperty("revisionId").GetInt64();
            Assert.Equal("hello", await mHttp.GetStringAsync(Url($"api/v1/repos/r/revisions/{revId}/blob")));
            // The file goes once the response has been sent, which the client may see first.
            for (int i = 0; i < 50 && Directory.GetFiles(tmp, "*", SearchOption.AllDirectories).Length > 0; i++)
                await Task.Delay(100);
            Assert.Empty(Directory.GetFiles(tmp, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public async Task AnswersTheReadsNoAreaTestCalls()
        {
            string wk = Directory.CreateDirectory(Path.Combine(mCm.Home, "wk")).FullName;
            mCm.Run("repo", "create", "r");
            mCm.Run("workspace", "create", "wk", wk, "r");
            File.WriteAllText(Path.Combine(wk, "a.txt"), "one");
            // Builds cs:1 on /main with a.txt, label v1 on it, cs:2 on /main/task adding t.txt,
            // and cs:3 on /main merging the task branch.
            foreach (string line in new[] { "add a.txt", "ci -c=first", "mklabel lb:v1", "mkbr br:/main/task",
                "switch br:/main/task", "add t.txt", "ci -c=onbranch", "switch br:/main", "merge br:/main/task --merge", "ci -c=merged" })
            {
                if (line == "add t.txt")
                    File.WriteAllText(Path.Combine(wk, "t.txt"), "t");
                // Splitting on spaces works only because no argument here contains a space.
                Assert.Equal(0, mCm.RunIn(wk, null, line.Split(' ')).Code);
            }
            StartApi();

            // Local helper that prefixes every path with the route of repository r.
            Task<string> Get(string path) => mHttp.GetStringAsync(Url("api/v1/repos/r/" + path));
            Assert.Contains("\"name\":\"/main/task\"", await Get("branches/main/task"));
            Assert.Contains("\"status\":\"Added\",\"path\":\"/t.txt\"", await Get("branches/main/task/diff"));
            // 3 is the byte count of "one", the only content a.txt ever had.
            Assert.Contains("\"size\":3,\"name\":\"a.txt\"", await Get("branches/main/contents/a.txt"));
            Assert.Contains("\"changesetId\":1", await Get("branches/main/history/a.txt"));
            Assert.Contains("\"changeset\":1", await Get("labels/v1"));
            Assert.Contains("\"name\":\"a.txt\"", await Get("labels/v1/contents/a.txt"));
            Assert.Contains("\"comment\":\"first\"", await Get("labels/v1/history/a.txt"));
            // %3E is ">", so changesetid>2 keeps cs:3 ("merged") and drops cs:1 ("first").
            string changesets = await Get("changesets?q=changesetid%3E2");
            Assert.Contains("\"comment\":\"merged\"", changesets);
            Assert.DoesNotContain("\"comment\":\"first\"", changesets);
            // A branch's changesets stay on the branch whatever the query joins with "or".
            string onTask = await Get("branches/main/task/changesets?q=changesetid%3D2%20or%20changesetid%3D3");
            // With changesetid=2 or changesetid=3, only cs:2 is returned, since cs:3 lies on
            // /main.
            Assert.Contains("\"comment\":\"onbranch\"", onTask);
            Assert.DoesNotContain("\"comment\":\"merged\"", onTask);
            // cs:3 merged the task branch, so its diff names cs:2 as the merge source.
            Assert.Contains("\"mergeType\":\"Merge\",\"sourceChangeset\":{\"id\":2", await Get("changesets/3/diff"));
        }

        void StartApi(string tmp = null)
        {
            mApi = mCm.StartApi(out mPort, tmp);
        }

        /// <summary>
        /// Compares the numeric status, then requires the body to hold the matching "code" field
        /// and the message fragment.
        /// </summary>
        static async Task AssertError(int code, string message, HttpResponseMessage response)
        {
            Assert.Equal(code, (int)response.StatusCode);
            string body = await response.Content.ReadAsStringAsync();
            Assert.Contains($"\"code\":{code}", body);
            Assert.Contains(message, body);
        }

        string Url(string path) => $"http://127.0.0.1:{mPort}/{path}";

        static StringContent Json(string body) => new StringContent(body, Encoding.UTF8, "application/json");
    }
}
