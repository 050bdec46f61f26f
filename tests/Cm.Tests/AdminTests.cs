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
    }
}
