// Stand-in for the vendor's client library: synchronization of a repository with a Git repository through the git program.
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Codice.Client.BaseCommands.FastExport;
using Codice.Client.BaseCommands.FastImport;

namespace Codice.Client.Common.Store
{
    public partial class RepositoryState
    {
        /// <summary>The Git commits synchronized with this repository: commit id to changeset GUID.</summary>
        public Dictionary<string, Guid> GitCommits = new Dictionary<string, Guid>();
    }
}

namespace Codice.Client.BaseCommands.Sync
{
    /// <summary>
    /// Synchronizes a repository with a Git repository on this machine: the commits of its
    /// branches not synchronized yet are imported (git fast-export, then fast-import here), and
    /// the changesets not synchronized yet are exported to it (fast-export here, then git
    /// fast-import). Synchronized commits are remembered by commit id and changeset GUID, and
    /// given to both sides as marks, so each commit crosses once.
    /// </summary>
    public class GitSyncCmdImpl
    {
        public class Result
        {
            public int Pulled;
            public int Pushed;
        }

        public GitSyncCmdImpl(ICmdNotifier notifier)
        {
            mNotifier = notifier;
        }

        public Result Sync(RepositoryInfo repInfo, string gitRepository, string branchSeparator)
        {
            mGit = FindGit();
            mGitRepository = gitRepository;
            // This stub accepts only a Git repository in a local directory, checked with git
            // rev-parse, and throws GIT_REPOSITORY_NOT_FOUND for anything else. The vendor's sync
            // also takes a remote Git URL.
            if (!Directory.Exists(gitRepository) || Git(null, null, false, "rev-parse", "--git-dir") != 0)
                throw new CmException("GIT_REPOSITORY_NOT_FOUND", gitRepository);

            ServerStore store = ServerStore.For(repInfo.Server);
            DirectoryInfo temp = Directory.CreateTempSubdirectory("cmsync");
            try
            {
                Result result = new Result();
                string Temp(string name) => Path.Combine(temp.FullName, name);

                Dictionary<string, ChangesetState> synced = GetSynced(store.LoadRepository(repInfo), Temp("known"));
                List<string> shas = synced.Keys.ToList();
                File.WriteAllLines(Temp("git.marks"), shas.Select((sha, i) => ":" + (i + 1) + " " + sha));
                File.WriteAllLines(Temp("cm.marks"), shas.Select((sha, i) => ":" + (i + 1) + " " + synced[sha].ChangesetId));

                Git(null, Temp("pull.dat"), true, "fast-export", "--branches", "--reencode=yes", "--signed-tags=strip",
                    "--import-marks=" + Temp("git.marks"), "--export-marks=" + Temp("git.marks"));
                new FastImportCmdImpl(mNotifier).Run(repInfo, Temp("pull.dat"), branchSeparator,
                    Temp("cm.marks"), Temp("cm.marks"), FastImportCmdImpl.Options.None);

                RepositoryState state = store.LoadRepository(repInfo);
                Dictionary<string, string> gitMarks = ReadMarks(Temp("git.marks"));
                foreach (KeyValuePair<string, string> mark in ReadMarks(Temp("cm.marks"))
                    .Where(m => !synced.ContainsKey(gitMarks[m.Key])).ToList())
                {
                    ChangesetState cset = state.FindChangeset(long.Parse(mark.Value));
                    state.GitCommits[gitMarks[mark.Key]] = cset.GUID;
                    synced[gitMarks[mark.Key]] = cset;
                    result.Pulled++;
                }
                store.SaveRepository(repInfo, state);

                HashSet<Guid> syncedGuids = new HashSet<Guid>(synced.Values.Select(c => c.GUID));
                if (state.Changesets.Any(c => c.ChangesetId > 0 && !syncedGuids.Contains(c.GUID)))
                {
                    File.WriteAllLines(Temp("push.marks"), synced.Select(s => ":" + s.Value.ChangesetId + " " + s.Key));
                    new FastExportCmdImpl(mNotifier, repInfo, false).Export(Temp("push.dat"), branchSeparator,
                        c => !syncedGuids.Contains(c.GUID), c => c.ChangesetId > 0);
                    Git(Temp("push.dat"), null, true, "fast-import", "--quiet",
                        "--import-marks=" + Temp("push.marks"), "--export-marks=" + Temp("push.marks"));

                    foreach (KeyValuePair<string, string> mark in ReadMarks(Temp("push.marks")))
                    {
                        ChangesetState cset = state.FindChangeset(long.Parse(mark.Key.Substring(1)));
                        if (syncedGuids.Add(cset.GUID))
                        {
                            state.GitCommits[mark.Value] = cset.GUID;
                            result.Pushed++;
                        }
                    }
                }

                store.SaveRepository(repInfo, state);
                return result;
            }
            finally
            {
                temp.Delete(true);
            }
        }

        /// <summary>The synchronized commits that the Git repository has, with their changesets here.</summary>
        Dictionary<string, ChangesetState> GetSynced(RepositoryState state, string listFile)
        {
            Dictionary<string, ChangesetState> result = new Dictionary<string, ChangesetState>();
            File.WriteAllLines(listFile, state.GitCommits.Keys);
            string found = listFile + ".found";
            Git(listFile, found, true, "cat-file", "--batch-check");

            foreach (string sha in File.ReadAllLines(found).Select(l => l.Split(' ')).Where(l => l[1] == "commit").Select(l => l[0]))
            {
                ChangesetState cset = state.Changesets.FirstOrDefault(c => c.GUID == state.GitCommits[sha]);
                if (cset != null)
                    result[sha] = cset;
            }
            return result;
        }

        static Dictionary<string, string> ReadMarks(string file)
        {
            return File.ReadAllLines(file).Select(l => l.Split(' ')).Where(m => m.Length == 2).ToDictionary(m => m[0], m => m[1]);
        }

        static string FindGit()
        {
            string name = OperatingSystem.IsWindows() ? "git.exe" : "git";
            string result = (Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(Path.PathSeparator)
                .Where(d => d.Length > 0).Select(d => Path.Combine(d, name)).FirstOrDefault(File.Exists);
            if (result == null)
                throw new CmException("GIT_NOT_FOUND");
            return result;
        }

        /// <summary>Runs git in the Git repository, its input and output from and to files; a failure throws when bCheck.</summary>
        int Git(string input, string output, bool bCheck, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo(mGit)
            {
                WorkingDirectory = mGitRepository,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            foreach (string arg in args)
                info.ArgumentList.Add(arg);

            using (Process process = Process.Start(info))
            using (Stream outStream = output == null ? Stream.Null : File.Create(output))
            {
                Task<string> error = process.StandardError.ReadToEndAsync();
                Task read = process.StandardOutput.BaseStream.CopyToAsync(outStream);
                if (input != null)
                    using (Stream inStream = File.OpenRead(input))
                        inStream.CopyTo(process.StandardInput.BaseStream);
                process.StandardInput.Close();
                read.Wait();
                process.WaitForExit();

                if (bCheck && process.ExitCode != 0)
                    throw new CmException("GIT_COMMAND_FAILED", "git " + args[0], error.Result.Trim());
                return process.ExitCode;
            }
        }

        string mGit;
        string mGitRepository;
        readonly ICmdNotifier mNotifier;
    }
}
