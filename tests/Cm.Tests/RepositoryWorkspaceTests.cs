/*
 * Tests client setup and the administration of repositories and workspaces. Configuration is done
 * both from arguments and from answers piped to standard input, and connection profiles are
 * created and removed. Repositories and workspaces are created, renamed, deleted and listed under
 * their long and short command names. The client.conf under the home directory is read back to see
 * what configure saved. A second config file passed with --clientconf lets other credentials be
 * tried without touching the main one. The REST test starts the API process and stops it through
 * its standard input.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;

namespace Cm.Tests
{
    /// <summary>Configuration, profiles, repositories and workspaces.</summary>
    public class RepositoryWorkspaceTests : IDisposable
    {
        readonly CmProcess mCm = new CmProcess();

        public void Dispose() => mCm.Dispose();

        /// <summary>
        /// Read from disk on each use, so it reflects the latest configure.
        /// </summary>
        string ClientConf => File.ReadAllText(Path.Combine(mCm.Home, ".cmclient", "client.conf"));

        [Fact]
        public void ConfigureWithArgumentsThenWhoAmIAndCheckConnection()
        {
            // The working mode is checked ignoring case, and so must be saved.
            var (code, _, _) = mCm.Run("configure", "--language=en", "--workingmode=upworkingmode",
                "--user=alice", "--password=secret", "--server=build:9090");
            Assert.Equal(0, code);
            Assert.Contains("<WorkspaceServer>build:9090</WorkspaceServer>", ClientConf);
            // The server is saved, but the plain password must not appear in the file.
            Assert.DoesNotContain("secret", ClientConf);

            Assert.Equal("alice", mCm.Run("whoami").Out.Trim());
            Assert.Equal(0, mCm.Run("checkconnection").Code);

            // The server checks the credentials: a wrong password, an unknown user, a deactivated one.
            string other = "--clientconf=" + Path.Combine(mCm.Home, "other.conf");
            // A wrong password is written to the other config only, and checking against it
            // produces an error about that user's password.
            mCm.Run("configure", "--language=en", "--workingmode=UPWorkingMode", "--user=alice", "--password=bad", "--server=build:9090", other);
            Assert.Contains("password of alice", mCm.Run("checkconnection", other).Err);
            // An unknown user written there makes the short form cc fail with exit code 1.
            mCm.Run("configure", "--language=en", "--workingmode=UPWorkingMode", "--user=eve", "--password=secret", "--server=build:9090", other);
            Assert.Equal(1, mCm.Run("cc", other).Code);
            // Once the user is deactivated, the check against the main config fails as well.
            mCm.Run("deactivateuser", "alice");
            Assert.Contains("deactivated", mCm.Run("cc").Err);
            // getconfig location reports the main client.conf path.
            Assert.Equal(Path.Combine(mCm.Home, ".cmclient", "client.conf"), mCm.Run("getconfig", "location").Out.Trim());
        }

        [Fact]
        public void ConfigureInteractively()
        {
            // The piped answers give, in order, language, server, user and password, followed by a
            // final n.
            var (code, _, _) = mCm.RunIn(mCm.Home, "en\nlocalhost:9000\nbob\npw\nn\n", "configure");
            Assert.Equal(0, code);
            Assert.Contains("<WorkspaceServer>localhost:9000</WorkspaceServer>", ClientConf);
            Assert.Equal("bob", mCm.Run("whoami").Out.Trim());
        }

        [Fact]
        public void ProfilesAreCreatedListedAndDeleted()
        {
            Assert.Equal(0, mCm.Run("profile", "create", "--server=other:9000", "--username=bob",
                "--password=x", "--workingmode=LDAPWorkingMode").Code);

            // The placeholders expand for each profile, and {newline} splits the output, so a
            // single profile gives two lines.
            var (code, output, _) = mCm.Run("profile", "list", "--format={index}|{server}{newline}{user}");
            Assert.Equal(0, code);
            Assert.Equal(new[] { "1|other:9000", "bob" }, output.Trim().Split(Environment.NewLine));

            // Profiles are deleted by their listed index, which starts at 1.
            Assert.Equal(0, mCm.Run("profile", "delete", "1").Code);
            Assert.DoesNotContain("other:9000", mCm.Run("profile").Out);

            // Asked interactively, a server whose state makes it an LDAP one gets a profile.
            string ldap = Path.Combine(mCm.Home, ".cmclient", "servers", "ldap_9000");
            Directory.CreateDirectory(ldap);
            File.WriteAllText(Path.Combine(ldap, "server.json"), "{\"WorkingMode\":\"LDAPWorkingMode\"}");
            Assert.Contains("ldap:9000_LDAPWorkingMode created", mCm.RunIn(mCm.Home, "ldap:9000\ndan\npw\n", "profile", "create").Out);
            Assert.DoesNotContain("UPWorkingMode", mCm.Run("help", "profile", "create").Out);
        }

        [Fact]
        public void RepositoriesAreCreatedRenamedDeletedAndAddedBack()
        {
            Assert.Equal(0, mCm.Run("repository", "create", "quake").Code);
            Assert.Equal(0, mCm.Run("mkrep", "localhost:8087", "doom").Code);
            // The first line and the mkrep form both create repositories; creating a name that
            // already exists fails with 1.
            Assert.Equal(1, mCm.Run("repo", "mk", "doom").Code);

            Assert.Equal(0, mCm.Run("repo", "rename", "quake", "quake2").Code);
            // A repository can be referred to with or without its server.
            Assert.Equal(0, mCm.Run("rnrep", "doom@localhost:8087", "doom3").Code);
            // Ids follow creation order and stay the same after a rename.
            Assert.Equal(
                new[] { "1 quake2 localhost:8087", "2 doom3 localhost:8087" },
                mCm.Run("lrep", "--format={repid} {repname} {repserver}").Out.Trim().Split(Environment.NewLine));

            Assert.Equal(0, mCm.Run("repo", "delete", "doom3").Code);
            // Deleting a repository that is already deleted fails, and the error names it.
            var (code, _, error) = mCm.Run("rmrep", "doom3");
            Assert.Equal(1, code);
            Assert.Contains("doom3", error);
            Assert.Equal("quake2@localhost:8087", mCm.Run("repo").Out.Trim());

            // A deleted repository's database can be plugged in again, once.
            Assert.Equal(0, mCm.Run("repository", "add", "rep_2", "doom4").Code);
            Assert.Equal(1, mCm.Run("addrep", "rep_2", "doom5").Code);
            Assert.Contains("doom4@localhost:8087", mCm.Run("repo", "list").Out);
        }

        [Fact]
        public void WorkspacesAreCreatedRenamedMovedAndDeleted()
        {
            string w1 = Path.Combine(mCm.Home, "w1");
            string w2 = Path.Combine(mCm.Home, "w2");
            string moved = Path.Combine(mCm.Home, "moved", "w2");
            mCm.Run("repo", "create", "quake");
            mCm.Run("repo", "create", "doom");

            Assert.Equal(0, mCm.Run("workspace", "create", "first", w1, "quake").Code);
            Assert.Equal(0, mCm.Run("mkwk", "second", w2, "doom@localhost:8087").Code);
            // Creating a workspace makes a .cmwk metadata folder at its root.
            Assert.True(Directory.Exists(Path.Combine(w1, ".cmwk")));

            // A workspace nested inside another is refused, and the error names the path.
            var (code, _, error) = mCm.Run("wk", "create", "third", Path.Combine(w1, "sub"), "quake");
            Assert.Equal(1, code);
            Assert.Contains("sub", error);
            (code, _, error) = mCm.Run("wk", "mk", "third", Path.Combine(mCm.Home, "w3"), "nope");
            Assert.Equal(1, code);
            Assert.Contains("nope", error);

            // wi run inside the workspace shows its branch and repository.
            Assert.Equal("Branch /main@quake@localhost:8087", mCm.RunIn(w1, null, "wi").Out.Trim());
            Assert.Equal(0, mCm.RunIn(w1, null, "rnwk", "one").Code);
            Assert.Equal(0, mCm.Run("repo", "rename", "doom", "doom3").Code);
            Assert.Equal(0, mCm.Run("wk", "rename", "wk:second", "two").Code);
            // cwk moves the workspace to a new directory; gwp then finds it by the new path, and
            // workspace info shows the renamed repository.
            Assert.Equal(0, mCm.Run("cwk", "wk:two", moved).Code);
            // Workspaces are referred to by wk: followed by the name.
            Assert.Contains("wk:nosuch was not found", mCm.Run("rnwk", "wk:nosuch", "x").Err);
            Assert.Equal("two " + moved, mCm.Run("gwp", moved).Out.Trim());
            Assert.Equal("Branch /main@doom3@localhost:8087", mCm.Run("workspaceinfo", moved).Out.Trim());
            Assert.Equal(
                new[] { "one|" + w1, "two|" + moved },
                mCm.Run("lwk", "--format={wkname}|{path}").Out.Trim().Split(Environment.NewLine));

            // Deleting by path removes the .cmwk folder, while --keepmetadata leaves it at the
            // moved location; gwp then fails for the deleted path.
            Assert.Equal(0, mCm.Run("wk", "delete", w1).Code);
            Assert.Equal(0, mCm.Run("rmwk", "wk:two", "--keepmetadata").Code);
            Assert.Equal(string.Empty, mCm.Run("wk").Out.Trim());
            Assert.False(Directory.Exists(Path.Combine(w1, ".cmwk")));
            Assert.True(Directory.Exists(Path.Combine(moved, ".cmwk")));
            Assert.Equal(1, mCm.Run("gwp", w1).Code);
        }

        [Fact]
        public async Task RestServiceManagesRepositories()
        {
            using Process api = mCm.StartApi(out int port);

            try
            {
                using HttpClient http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + port + "/api/v1/") };

                HttpResponseMessage response = await http.PostAsync("repos", Json("{\"name\":\"quake\"}"));
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Contains("\"quake\"", await http.GetStringAsync("repos"));

                // PUT with a new name renames the repository, which can then be read under that
                // name.
                response = await http.PutAsync("repos/quake", Json("{\"name\":\"quake2\"}"));
                Assert.Contains("\"quake2\"", await response.Content.ReadAsStringAsync());
                Assert.Contains("\"quake2\"", await http.GetStringAsync("repos/quake2"));

                Assert.True((await http.DeleteAsync("repos/quake2")).IsSuccessStatusCode);
                // After deletion the API answers 404 and the command line lists nothing.
                Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync("repos/quake2")).StatusCode);
                Assert.Equal(string.Empty, mCm.Run("repo", "list").Out.Trim());
            }
            finally
            {
                // The API is first sent a blank line on standard input and given 10 seconds to
                // exit; it is killed only if it is still running.
                api.StandardInput.WriteLine();
                if (!api.WaitForExit(10000))
                    api.Kill();
            }
        }

        /// <summary>
        /// Wraps JSON text as a UTF-8 application/json body.
        /// </summary>
        internal static StringContent Json(string text) => new StringContent(text, Encoding.UTF8, "application/json");
    }
}
