/*
 * Drives cm sync against a throwaway Git repository made under the helper's home folder. Commits
 * made with git are pulled into a cm repository, a cm checkin is pushed back, and a further Git
 * commit is pulled on top of it. A last sync then reports nothing to do. Git runs each git command
 * and fails the test on a non-zero exit, and GitFact skips the test when no git program lies on
 * PATH.
 */
using System.Diagnostics;

namespace Cm.Tests
{
    /// <summary>sync with a Git repository in a temp folder, through the installed git.</summary>
    public sealed class GitSyncTests : IDisposable
    {
        readonly CmProcess mCm = new CmProcess();

        public void Dispose() => mCm.Dispose();

        /// <summary>
        /// Looks for git, or git.exe on Windows, in each PATH folder when the attribute is built;
        /// setting Skip makes xUnit report the test as skipped rather than failed.
        /// </summary>
        sealed class GitFactAttribute : FactAttribute
        {
            public GitFactAttribute()
            {
                if (!(Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator)
                    .Any(d => File.Exists(Path.Combine(d, OperatingSystem.IsWindows() ? "git.exe" : "git"))))
                    Skip = "The git program is not installed; sync needs it.";
            }
        }

        /// <summary>
        /// The identity comes in through -c options, so commits work without any git configuration
        /// on the machine; standard output is read to the end before waiting, and the text is
        /// returned for callers that compare it.
        /// </summary>
        static string Git(string dir, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("git") { WorkingDirectory = dir, RedirectStandardOutput = true };
            foreach (string arg in new[] { "-c", "user.name=ann", "-c", "user.email=ann@example.org" }.Concat(args))
                info.ArgumentList.Add(arg);
            using Process process = Process.Start(info);
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            return output;
        }

        [GitFact]
        public void SyncPullsCommitsPushesChangesetsAndThenHasNothingToDo()
        {
            string g = Path.Combine(mCm.Home, "g"), wk = Path.Combine(mCm.Home, "wk");
            // git init creates g under the home folder, and the two commits give the cm repository
            // two changesets to pull.
            Git(mCm.Home, "init", "-q", "-b", "main", "g");
            File.WriteAllText(Path.Combine(g, "a.txt"), "one");
            Git(g, "add", "a.txt");
            Git(g, "commit", "-qm", "first");
            File.WriteAllText(Path.Combine(g, "a.txt"), "two");
            Git(g, "commit", "-qam", "second");

            mCm.Run("mkrep", "r");
            // The root changeset is 0, so the second pulled commit lands as changeset 2 and keeps
            // the Git author.
            Assert.Contains("Pulled 2 changesets from g.", mCm.Run("sync", "r", "git", "g").Out);
            Assert.Contains("Changeset 2 on /main, by ann", mCm.Run("log", "rep:r").Out);
            mCm.Run("wk", "create", "w", wk, "r");
            mCm.RunIn(wk, null, "update");
            Assert.Equal("two", File.ReadAllText(Path.Combine(wk, "a.txt")));

            File.WriteAllText(Path.Combine(wk, "b.txt"), "cm");
            mCm.RunIn(wk, null, "add", "b.txt");
            // The checkin becomes changeset 3; synchronize does the same work as sync.
            mCm.RunIn(wk, null, "ci", "-c=from cm");
            Assert.Contains("Pushed 1 changesets to g.", mCm.Run("synchronize", "r", "git", "g").Out);
            // git log lists the newest commit first, with a newline after each subject.
            Assert.Equal("from cm\nsecond\nfirst\n", Git(g, "log", "--format=%s"));
            Assert.Equal("cm", Git(g, "show", "main:b.txt"));

            // A Git commit on top of the pushed one is pulled onto its changeset.
            Git(g, "reset", "-q", "--hard");
            // The hard reset above put g's working tree on the pushed commit, so b.txt is tracked
            // here and commit -am takes this edit.
            File.WriteAllText(Path.Combine(g, "b.txt"), "git");
            Git(g, "commit", "-qam", "third");
            // The pulled commit sits on top of changeset 3 as changeset 4, and a sync right after
            // finds both sides equal.
            Assert.Contains("Pulled 1 changesets from g.", mCm.Run("sync", "r", "git", "g").Out);
            Assert.Contains("Changeset 4 on /main, by ann", mCm.Run("log", "cs:4@r").Out);
            Assert.Equal("Nothing to synchronize: r and g are up to date.", mCm.Run("sync", "r", "git", "g").Out.Trim());

            // The workspace folder holds no Git data, so sync refuses it as a target.
            Assert.Contains("wk is not a Git repository.", mCm.Run("sync", "r", "git", "wk").Err);
        }
    }
}
