namespace Cm.Tests
{
    /// <summary>Administration: triggers, purge, code reviews, replication, fast-export/import and the server commands.</summary>
    public class AdminTests : IDisposable
    {
        readonly CmProcess mCm = new CmProcess();

        public void Dispose() => mCm.Dispose();

        [Fact]
        public void TriggersAreStoredAndRunAroundRepositoryCreation()
        {
            string made = Path.Combine(mCm.Home, "made.txt");
            Assert.Equal(0, mCm.Run("tr", "create", "after-mkrep", "log", "echo \"$CM_REPOSITORY_NAME\" >> " + made).Code);
            Assert.Equal(0, mCm.Run("mktr", "before-mkrep", "guard",
                "case \"$CM_REPOSITORY_NAME\" in bad*) echo no bad names; exit 1;; esac").Code);

            var (code, _, err) = mCm.Run("mkrep", "badone");
            Assert.Equal(1, code);
            Assert.Contains("guard (before-mkrep) failed: no bad names", err);
            Assert.Equal(0, mCm.Run("mkrep", "good").Code);
            Assert.Equal("good", File.ReadAllText(made).Trim());

            Assert.Equal(0, mCm.Run("chtr", "before-mkrep", "1", "--name=guard2", "--position=3").Code);
            Assert.Equal("3 guard2", mCm.Run("tr", "list", "before-mkrep", "--format={0} {1}").Out.Trim());
            Assert.Contains("'after-foo' is not valid", mCm.Run("ltr", "after-foo").Err);
            Assert.Equal(0, mCm.Run("rmtr", "before-mkrep", "3").Code);
            Assert.Contains("does not exist", mCm.Run("tr", "delete", "before-mkrep", "3").Err);
            Assert.Equal(0, mCm.Run("mkrep", "badtwo").Code);
            Assert.Contains("\tbefore-checkin", mCm.Run("stt").Out);
        }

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
            Assert.Equal(1, mCm.Run("purge", "register", ".png", "2020-01-01", "--repository=r1").Code);
            EnablePurge();

            string id = mCm.Run("purge", "register", ".png", "2020-01-01", "--repository=r1").Out.Trim();
            Assert.Contains("Status: Ready", mCm.Run("purge", "show", id).Out);
            Assert.Contains("'png' is not valid", mCm.Run("purge", "register", "png", "2020-01-01", "--repository=r1").Err);
            Assert.Equal("", mCm.Run("purge", "history").Out.Trim());

            Assert.Equal(0, mCm.RunIn(mCm.Home, "y\n", "purge", "execute", id).Code);
            Assert.Equal(id + " Completed", mCm.Run("purge", "history").Out.Trim());
            Assert.Contains("cannot be deleted in its current state", mCm.Run("purge", "unregister", id).Err);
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
            string[] second = mCm.RunIn(wk, null, "codereview", "cs:0", "review zero", "--status=Reviewed",
                "--format={id} {guid}").Out.Trim().Split(' ');

            // A status-only edit of a review without assignee is stored, and an edit without
            // --status keeps the status.
            Assert.Equal(0, mCm.RunIn(wk, null, "cr", "-e", id, "--status=rework required").Code);
            Assert.Equal(0, mCm.RunIn(wk, null, "cr", "-e", second[1], "--assignee=alice").Code);
            Assert.Equal(new[] { id + " ReworkRequired  br:/main", second[0] + " Reviewed alice cs:0" },
                mCm.RunIn(wk, null, "find", "review", "--format={id} {status} {assignee} {target}", "--nototal")
                    .Out.Trim().Split(Environment.NewLine));

            Assert.Contains("'bad' does not exist", mCm.RunIn(wk, null, "cr", "br:/main", "t", "--status=bad").Err);
            Assert.Equal(0, mCm.RunIn(wk, null, "cr", "-d", id, second[0]).Code);
            Assert.Contains("code review " + id + " does not exist", mCm.RunIn(wk, null, "cr", "-e", id).Err);
        }
    }
}
