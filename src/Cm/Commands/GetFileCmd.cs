/*
 * Downloads the content of one or more file revisions named on the command line and writes each
 * one to a file or to the console. Execute parses the options and the spec arguments. WriteSpecs
 * then groups the specs by repository, resolves them to revisions, downloads them through
 * GetFileCmdImpl, and finally copies any temporary downloads into the --file target or prints
 * them. A spec may carry its own output path after a semicolon; specs without one that cannot use
 * --file directly are downloaded into temporary files, which are deleted in a finally block. The
 * repository, revision and output lists built along the way stay index-aligned because the
 * downloader receives them as parallel arrays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;
using Codice.CM.Interfaces;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Download;

namespace Codice.Client.Cm.Commands
{
    internal class GetFileCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_GETFILE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_GETFILE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_GETFILE");
        }

        /// <summary>
        /// Returns 1 on an unknown option, a read-only target file or no positional argument at
        /// all; otherwise the exit code comes from WriteSpecs.
        /// </summary>
        public override int Execute(Codice.Client.Common.CommandLineArguments cla)
        {
            ICmdNotifier cmdNotifier = this;

            string[] options = new string[]
            {
                "--file", "--raw", "--debug",
                "--symlink"
            };
            string message;
            if (!CheckCommandOptions.Check(cla, options, out message))
            {
                cmdNotifier.NotifyError(message);
                return 1;
            }

            string outputFile = cla["--file"];
            bool isRawMode = cla["--raw"] != null;
            bool hasDebug = cla["--debug"] != null;
            bool isSymlinkContent = cla["--symlink"] != null;

            // An existing read-only --file target is refused before anything is downloaded. This
            // path reports through NotifyMessage rather than NotifyError, yet still exits with 1.
            if (outputFile != null &&
                File.Exists(outputFile) &&
                BaseServices.IsReadOnly(outputFile))
            {
                cmdNotifier.NotifyMessage(string.Format(
                    BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.DefaultFileReadOnlyMessage),
                    outputFile));
                return 1;
            }

            String rawSpec;
            List<string> specs = new List<string>();
            // Every remaining positional argument is taken as a spec, e.g. "rev1 rev2;out.txt"
            // yields two specs, the second with its own output path.
            while ((rawSpec = cla.ReadArgument()) != null)
            {
                specs.Add(rawSpec);
            }

            if (specs.Count == 0 && cla.ArgumentReadCount() == 0)
            {
                cmdNotifier.NotifyError(GetUsage(cla));
                return 1;
            }

            return WriteSpecs(specs, outputFile, isRawMode, hasDebug, isSymlinkContent, cmdNotifier, UnityOrgResolver);
        }

        /// <summary>
        /// Exit codes: a download error returns 1 after the flush and cleanup; otherwise the result
        /// is 1 if any spec failed to resolve to a revision, else 0.
        /// </summary>
        private int WriteSpecs(
            IList specs,
            string defaultoutputfile,
            bool rawMode,
            bool hasDebug,
            bool isSymlinkContent,
            ICmdNotifier notifier,
            IUnityOrgResolver unityOrgResolver)
        {
            int iExitCode = 0;

            Dictionary<RepositorySpec, List<CatSpec>> indexedCatSpecs =
                IndexSpecsByRep(specs, unityOrgResolver);
            if (indexedCatSpecs == null)
            {
                return 1;
            }

            SpecResolver resolver = new SpecResolver(BaseConsoleCmd.GetCurrentRepository());
            resolver.RawMode = rawMode;

            // --file is passed as the shared output path only when there is exactly one spec. With
            // several specs, those without their own path go to temporary files that
            // FlushTemporaryFiles concatenates into --file. Example: with specs "a" and "b;x.txt"
            // and --file f, b is written to x.txt, while a goes to a temp file whose text is then
            // copied into f.
            GetFileRevisionsData dataToDownload = BuildRevisionsData(
                indexedCatSpecs,
                ((specs.Count != 1) ? null : defaultoutputfile),
                resolver, notifier);

            // The try/finally removes the temporary files even if the download or the flush
            // throws.
            try
            {
                GetFileCmdImpl wrapper = BuildGetFileImpl(hasDebug, isSymlinkContent);

                iExitCode = DownloadFiles(notifier, dataToDownload, wrapper);

                FlushTemporaryFiles(notifier, dataToDownload.TmpFiles, defaultoutputfile);
            }
            finally
            {
                BaseServices.DeleteTmpFiles(dataToDownload.TmpFiles);      
            }

            if (iExitCode != 0)
                return iExitCode;

            // A null entry means that spec did not resolve; its error was already reported in
            // BuildRevisionsData.
            foreach (RevisionInfo revision_info in dataToDownload.RevInfos)
            {
                if (revision_info == null)
                    return 1;
            }
            return 0;
        }

        /// <summary>
        /// Groups the parsed specs by repository so that each repository's revisions are resolved
        /// in one call; within a group, specs keep their argument order.
        /// </summary>
        private Dictionary<RepositorySpec, List<CatSpec>> IndexSpecsByRep(
            IList specs, IUnityOrgResolver unityOrgResolver)
        {
            Dictionary<RepositorySpec, List<CatSpec>> ret =
                new Dictionary<RepositorySpec, List<CatSpec>>();

            foreach (string spec in specs)
            {
                CatSpec catSpec = GenCatSpec(
                    spec, BaseConsoleCmd.GetCurrentRepository(), unityOrgResolver);

                RepositorySpec repSpec = catSpec.spec.repSpec;

                // Dictionary keys cannot be null, so specs without an explicit repository are
                // grouped under the mInvalidRepSpec sentinel.
                if (repSpec == null)
                    repSpec = mInvalidRepSpec;

                List<CatSpec> foundCatSpecs = null;
                if (!ret.TryGetValue(repSpec, out foundCatSpecs))
                {
                    foundCatSpecs = new List<CatSpec>();
                    ret.Add(repSpec, foundCatSpecs);
                }

                foundCatSpecs.Add(catSpec);
            }

            return ret;
        }

        private CatSpec GenCatSpec(string spec, RepositoryInfo dafaultRep, IUnityOrgResolver unityOrgResolver)
        {
            SpecGenerator specGen = new SpecGenerator(dafaultRep);

            int iSemicolon = spec.IndexOf(';');

            // A spec that starts with ';' has no revision part and is passed to
            // ExceptIncorrectSpec.
            if (iSemicolon == 0)
            {
                specGen.ExceptIncorrectSpec(spec);
            }

            CatSpec catSpec = new CatSpec();

            if (iSemicolon > 0)
            {
                // Only the first two pieces are used: "rev;out.txt" gives spec "rev" and path
                // "out.txt", and anything after a second semicolon is dropped.
                String[] sSpec = spec.Split(';');
                spec = sSpec[0];
                catSpec.path = sSpec[1];
            }

            catSpec.rawSpec = spec;

            BaseRevSpec revSpec = specGen.GenRevSpec(false, spec, unityOrgResolver);

            if (revSpec == null)
            {
                specGen.ExceptIncorrectSpec(spec);
            }

            if (revSpec.repSpec == null)
            {
                BaseConsoleCmd.GetCurrentWorkspace(true);
            }

            catSpec.spec = revSpec;

            return catSpec;
        }

        /// <summary>
        /// For each repository group, this first adds one output path per spec, then resolves the
        /// group's revisions in one call and appends them. As a result, a spec's entries share one
        /// index across RepSpecs, RevInfos and OutputFiles.
        /// </summary>
        private GetFileRevisionsData BuildRevisionsData(
            Dictionary<RepositorySpec, List<CatSpec>> indexedCatSpecs,
            string defaultOutputFile,
            SpecResolver resolver,
            ICmdNotifier notifier)
        {
            GetFileRevisionsData dataToDownload = new GetFileRevisionsData();

            foreach (RepositorySpec repSpec in indexedCatSpecs.Keys)
            {
                List<CatSpec> repCatSpecs = indexedCatSpecs[repSpec];

                // The sentinel is turned back into null, so the resolver receives null for specs
                // that named no repository.
                RepositorySpec outerRepSpec = (repSpec == mInvalidRepSpec) ? null : repSpec;

                List<BaseRevSpec> baseRevSpecs = new List<BaseRevSpec>();
                foreach (CatSpec catSpec in repCatSpecs)
                {
                    baseRevSpecs.Add(catSpec.spec);
                    // if outputfile is null - file will be written in temporary folder
                    dataToDownload.OutputFiles.Add(GetSpecOutputFilePath(
                        catSpec, defaultOutputFile, dataToDownload.TmpFiles));
                }

                // firstIndex maps the group position i to the global list. If earlier groups added
                // 2 revisions, the third spec of this group is RevInfos[2 + 2], which is
                // RevInfos[4].
                int firstIndex = dataToDownload.RevInfos.Count;

                dataToDownload.RevInfos.AddRange(
                    resolver.GetRevisionInfosFromSpec(outerRepSpec, baseRevSpecs));

                for (int i = 0; i < repCatSpecs.Count; i++)
                {
                    // The spec's own repository is stored here, which is null for specs grouped
                    // under the sentinel.
                    dataToDownload.RepSpecs.Add(repCatSpecs[i].spec.repSpec);

                    // Only RevIdUserRevSpec specs get the extra server-side resolution in
                    // CheckPathSecurity.
                    if (repCatSpecs[i].spec is RevIdUserRevSpec)
                    {
                        CheckPathSecurity(repSpec, dataToDownload.RevInfos[firstIndex + i]);
                    }

                    if (dataToDownload.RevInfos[firstIndex + i] == null)
                    {
                        notifier.NotifyError(string.Format(
                            BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.DefaultGetFileErrorMessage),
                            repCatSpecs[i].rawSpec));

                        // A failed spec's temporary path, set by GetSpecOutputFilePath, is dropped
                        // from TmpFiles so that FlushTemporaryFiles will not read it.
                        if (dataToDownload.TmpFiles.Contains(repCatSpecs[i].path))
                            dataToDownload.TmpFiles.Remove(repCatSpecs[i].path);
                    }
                }
            }

            return dataToDownload;
        }

        //returns output file path
        private string GetSpecOutputFilePath(CatSpec catSpec,
            string defaultPath, List<string> tmpFiles)
        {
            // Precedence is the spec's own ";path", then the shared default, then a fresh
            // temporary file. The temporary path is recorded in both catSpec.path and tmpFiles so
            // that later steps can find it.
            if (!string.IsNullOrEmpty(catSpec.path))
                return catSpec.path;

            if (!string.IsNullOrEmpty(defaultPath))
                return defaultPath;

            catSpec.path = BaseServices.GetTmpFilePathWithExtension(string.Empty);
            tmpFiles.Add(catSpec.path);
            return catSpec.path;
        }

        /// <summary>
        /// Resolves the revision again on its server by item id and changeset; the result is not
        /// used, so only the call's own effects matter. Returns early when the repository or the
        /// revision is unknown.
        /// </summary>
        private void CheckPathSecurity(RepositorySpec repSpec, RevisionInfo revisionInfo)
        {
            RepositoryInfo repInfo =
               RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);

            if (repInfo == null)
                return;

            if (revisionInfo == null)
                return;

            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(repSpec.Server);

            RevSpec revSpec = new RevSpec();
            revSpec.itemId = revisionInfo.ItemId;
            revSpec.changesetNumber = revisionInfo.Changeset;

            itemHandler.ResolveRevSpec(repInfo.Id, revSpec);
        }

        private GetFileCmdImpl BuildGetFileImpl(
            bool hasDebug,
            bool isSymlinkContent)
        {
            GetFileCmdImpl wrapper = new GetFileCmdImpl(this);
            wrapper.SetIsOnDebugMode(hasDebug);
            wrapper.SetSaveSymlinkContentToFile(isSymlinkContent);
            return wrapper;
        }

        private static int DownloadFiles(
            ICmdNotifier notifier,
            GetFileRevisionsData revisionsData,
            GetFileCmdImpl getFileImpl)
        {
            int iExitCode = 0;

            // The three arrays are passed in matching order, so element k of each describes the
            // same download.
            foreach (DownloadFileInfo fileInfo in
                getFileImpl.DownloadRevisionDatas(
                    revisionsData.RepSpecs.ToArray(),
                    revisionsData.RevInfos.ToArray(),
                    revisionsData.OutputFiles.ToArray()))
            {
                // A failed download does not stop the loop: the remaining files are still
                // processed, and the exit code becomes 1.
                if (!String.IsNullOrEmpty(fileInfo.error))
                {
                    notifier.NotifyError(fileInfo.error);
                    // Nothing was written for it, so nothing is printed for it.
                    revisionsData.TmpFiles.Remove(fileInfo.outputFile);
                    iExitCode = 1;
                }
            }

            return iExitCode;
        }

        private static void FlushTemporaryFiles(
            ICmdNotifier notifier,
            IList tmpFiles,
            string outputfile)
        {
            // There is nothing to flush when every spec had an explicit path or the single-spec
            // default was used.
            if (tmpFiles.Count == 0)
            {
                return;
            }

            // Creating the writer overwrites the target, and all temporary contents are written
            // into it in list order. Without --file, each content is printed to the console
            // instead.
            StreamWriter sw = outputfile != null ? new StreamWriter(outputfile) : null;

            try
            {
                foreach (string tmpFile in tmpFiles)
                {
                    using (StreamReader sr = new StreamReader(tmpFile))
                    {
                        String fileContent = sr.ReadToEnd();

                        if (sw != null)
                        {
                            sw.Write(fileContent);
                        }
                        else
                        {
                            notifier.NotifyMessageWrite(fileContent);
                        }
                    }
                }
            }
            finally
            {
                // Closing in finally releases the target even if reading a temporary file fails.
                if (sw != null)
                    sw.Close();
            }
        }

        /// <summary>
        /// Sentinel key for specs with no repository, needed because Dictionary rejects null keys.
        /// </summary>
        static readonly RepositorySpec mInvalidRepSpec = RepositorySpec.Empty;

        /// <summary>
        /// Holds three lists indexed by download position. TmpFiles is separate and lists only the
        /// temporary paths whose content is flushed and then deleted.
        /// </summary>
        class GetFileRevisionsData
        {
            internal List<RepositorySpec> RepSpecs = new List<RepositorySpec>();
            internal List<RevisionInfo> RevInfos = new List<RevisionInfo>();
            internal List<string> OutputFiles = new List<string>();
            internal List<string> TmpFiles = new List<string>();
        }

        /// <summary>
        /// One parsed command-line spec: the revision spec, the raw text used in error messages,
        /// and the output path, which may later receive a temporary path.
        /// </summary>
        class CatSpec
        {
            internal BaseRevSpec spec;
            internal string rawSpec;
            internal string path;
        }
    }
}
