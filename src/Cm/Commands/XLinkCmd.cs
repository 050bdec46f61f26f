/*
 * Runs the xlink console command, which shows, creates or edits the xlink at a workspace path, or
 * adds or deletes its expansion rules. Execute checks the flag set, parses the arguments through
 * XlinkParameters and finds the repository of the directory holding the xlink path. It then hands
 * the action to XLinkCmdImpl and prints the resulting xlink as path --> data. For create and edit,
 * the target argument is resolved to a changeset spec by trying a changeset, then a branch, then a
 * label, and that changeset must exist. Failures reported here return exit code 1, and success
 * returns 0.
 */
using System;
using System.IO;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.Client.Cm.Commands.Parameters;
using Codice.Client.Common.Xlinks;

namespace Codice.Client.Cm.Commands
{
    internal class XLinkCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_XLINK");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_XLINK");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_XLINK");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            // Any option outside this list makes Check fail and prints usage, so a new flag has to
            // be added here as well as in XlinkParameters.
            string[] expectedOptions = { "-e", "--edit",
                                         "-w", "--writable",
                                         "--relativeserver", "-rs",
                                         "--relativerepository", "-rr",
                                         "-s", "--show",
                                         "-ar", "--addrules",
                                         "-dr", "--deleterules"};

            string unexpectedOption;
            if  (!CheckCommandOptions.Check(cla, expectedOptions, out unexpectedOption))
            {
                notifier.NotifyError(unexpectedOption);
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // A null result means the arguments didn't form a valid request; only the usage is
            // printed, with no specific reason.
            XlinkUserOptions userOptions = new XlinkParameters().GetUserOptions(cla);

            if (userOptions == null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // The value from Platform.GetPath replaces the typed path, and later steps and the
            // final message all use that value.
            userOptions.Path = Platform.GetPath(userOptions.Path);

            // The repository is looked up for the directory containing the xlink path, not for the
            // path itself. A null result is reported as the path not being in a workspace.
            RepositoryInfo parentRepInfo = GetRepositoryFromPath(Path.GetDirectoryName(userOptions.Path));

            if (parentRepInfo == null)
            {
                notifier.NotifyError(CommonTypesLocalization.GetString(
                    CommonTypesLocalization.Name.NotInWorkspaceSummary, userOptions.Path));
                return 1;
            }

            ClientXlink xlink = PerformAction(notifier, userOptions, parentRepInfo, UnityOrgResolver);

            // A null xlink ends with exit code 1 and no further message from this method.
            if (xlink == null)
            {
                return 1;
            }

            PrintXlinkInfo(notifier, userOptions.Path, parentRepInfo, xlink, new BranchResolver());

            return 0;
        }

        /// <summary>
        /// Show, AddRules and DeleteRules act on the existing xlink and skip changeset resolution.
        /// Create, Edit and CsetEdit resolve the target changeset first, which throws when the
        /// branch, changeset or label can't be found.
        /// </summary>
        static ClientXlink PerformAction(
            ICmdNotifier notifier,
            XlinkUserOptions userOptions,
            RepositoryInfo parentRepInfo,
            IUnityOrgResolver unityOrgResolver)
        {
            XLinkCmdImpl impl = new XLinkCmdImpl(notifier);

            if (userOptions.Action == XlinkAction.Show)
            {
                return impl.GetXlink(userOptions.Path);
            }

            if (userOptions.Action == XlinkAction.AddRules)
            {
                return impl.AddXlinkExpansionRules(
                    userOptions.Path, userOptions.Rules, parentRepInfo);
            }

            if (userOptions.Action == XlinkAction.DeleteRules)
            {
                return impl.RemoveXlinkExpansionRules(
                    userOptions.Path, userOptions.Rules, parentRepInfo);
            }

            ChangesetSpec csetSpec = GetChangesetSpec(parentRepInfo, userOptions.Path,
                userOptions.BranchOrCsetOrLabel, unityOrgResolver);

            XLinkCmdImpl.XlinkParams xlinkParams = BuildXlinkParams(
                userOptions, csetSpec, impl, parentRepInfo, unityOrgResolver);

            if (xlinkParams == null)
                return null;

            // This check runs on the final parameters, so for CsetEdit it uses the existing
            // xlink's root and writable flag rather than anything typed.
            if (xlinkParams.bWritable && xlinkParams.rootPath != "/")
            {
                notifier.NotifyMessage("Only xlinks to root (/) are currently supported for writable Xlinks");
                return null;
            }

            if (userOptions.Action == XlinkAction.Create)
            {
                return impl.CreateXlink(xlinkParams);
            }

            if (userOptions.Action == XlinkAction.Edit
                || userOptions.Action == XlinkAction.CsetEdit)
            {
                return impl.EditXlink(xlinkParams);
            }

            return null;
        }

        static XLinkCmdImpl.XlinkParams BuildXlinkParams(
            XlinkUserOptions userOptions,
            ChangesetSpec csetSpec,
            XLinkCmdImpl impl,
            RepositoryInfo parentRepInfo,
            IUnityOrgResolver unityOrgResolver)
        {
            XLinkCmdImpl.XlinkParams result = new XLinkCmdImpl.XlinkParams();
            result.path = userOptions.Path;
            result.csetSpec = csetSpec;
            result.parentRepInfo = parentRepInfo;

            if (userOptions.Action == XlinkAction.CsetEdit)
            {
                // The existing link is read before the new parameters are filled in. A missing
                // link yields no parameters.
                ClientXlink existingXlink = impl.GetXlink(result.path);

                if (existingXlink == null)
                    return null;

                result.rootPath = existingXlink.Root;
                result.bWritable = existingXlink.Writable;
                result.bRelativeServer = existingXlink.RelativeServer;
                result.bRelativeRepository = existingXlink.RelativeRepository;

                // CsetEdit leaves expansionRules unset; its parsing never collects rules, because
                // it requires that no argument follows the target.
                return result;
            }

            result.rootPath = userOptions.RootPath;
            result.bWritable = userOptions.bWritable;
            result.bRelativeRepository = userOptions.bRelativeRepository;
            result.bRelativeServer = userOptions.bRelativeServer;

            // Rules are parsed against both the parent repository spec and the target changeset's
            // repository spec. userOptions.Rules is null here when no rules were given.
            result.expansionRules = new XlinkRulesParser().GetExpansionRules(
                userOptions.Rules,
                parentRepInfo.GetRepSpec(),
                csetSpec.repSpec, true,
                unityOrgResolver);

            return result;
        }

        static void PrintXlinkInfo(
            ICmdNotifier notifier,
            string path,
            RepositoryInfo parentRepInfo,
            ClientXlink xlink,
            BranchResolver brResolver)
        {
            HumanReadableXlinkDataGenerator xlinkDataGenerator =
                new HumanReadableXlinkDataGenerator(brResolver);

            // Prints the xlink path, an arrow, and the text HumanReadableXlinkDataGenerator builds
            // from the parent repository spec and the xlink.
            notifier.NotifyMessage(string.Format(
                "{0} --> {1}",
                path, xlinkDataGenerator.GetXlinkData(parentRepInfo.GetRepSpec(), xlink)));
        }

        /// <summary>
        /// A changeset spec is tried first, using the repository of the xlink path itself. When
        /// objSpec isn't a changeset spec, branch and then label specs are tried. Existence is
        /// checked through a resolver on the parent repository, and a missing changeset throws
        /// CHANGESET_DOESNTEXIST with its number.
        /// </summary>
        static ChangesetSpec GetChangesetSpec(
            RepositoryInfo parentRepInfo,
            string path,
            string objSpec,
            IUnityOrgResolver unityOrgResolver)
        {
            RepositoryInfo repInfo = GetRepositoryFromPath(path);
            SpecGenerator specGenerator = new SpecGenerator(repInfo);

            ChangesetSpec csetSpec = specGenerator.GenChangesetSpec(
                false, objSpec, unityOrgResolver);

            SpecResolver resolver = new SpecResolver(parentRepInfo);

            if (csetSpec == null)
            {
                return GetChangesetSpecFromBranchOrMarkerSpec(
                    specGenerator, resolver, path, objSpec, unityOrgResolver);
            }

            if (!ExistChangeset(resolver, csetSpec))
            {
                throw new CmException("CHANGESET_DOESNTEXIST", csetSpec.csNumber);
            }

            return csetSpec;
        }

        /// <summary>
        /// Tries a branch spec first and falls back to a label spec. In both cases the changeset
        /// number is the one the branch or label object records, looked up in the repository of the
        /// xlink's directory. That changeset must then exist according to the parent repository
        /// resolver; otherwise BRANCH_OR_MARKER_CHANGESET_DOESNTEXIST is thrown with the spec text
        /// and number.
        /// </summary>
        static ChangesetSpec GetChangesetSpecFromBranchOrMarkerSpec(
            SpecGenerator spg,
            SpecResolver spr,
            string path,
            string objSpec,
            IUnityOrgResolver unityOrgResolver)
        {
            ChangesetSpec result = new ChangesetSpec();
            BranchSpec brSpec = spg.GenBranchSpec(true, objSpec, unityOrgResolver);

            if (brSpec != null)
            {
                result.repSpec = brSpec.repSpec;
                result.csNumber = GetChangesetNumberFromBranchSpec(path, brSpec);

                CheckChangesetSpec(spr, result, objSpec, result.csNumber);

                return result;
            }

            MarkerSpec lbSpec = spg.GenMarkerSpec(false, objSpec, unityOrgResolver);

            if (lbSpec == null)
            {
                spg.ExceptIncorrectSpec(objSpec);
            }

            result.repSpec = lbSpec.repSpec;
            result.csNumber = GetChangesetNumberFromMarkerSpec(path, lbSpec);

            CheckChangesetSpec(spr, result, objSpec, result.csNumber);

            return result;
        }

        /// <summary>
        /// A missing label, or an object that isn't a MarkerInfo, throws LABEL_DOESNTEXIST with the
        /// label name.
        /// </summary>
        static long GetChangesetNumberFromMarkerSpec(string path, MarkerSpec lbSpec)
        {
            MarkerInfo lbInfo = GetObjectInfoFromSpec(path, lbSpec)
                as MarkerInfo;

            if (lbInfo == null)
            {
                throw new CmException("LABEL_DOESNTEXIST", lbSpec.markerName);
            }

            return lbInfo.Changeset;
        }

        /// <summary>
        /// Returns the changeset stored on the branch. A missing branch, or a result that isn't a
        /// BranchInfo, throws BRANCH_DOESNOTEXIST with the printable branch name.
        /// </summary>
        static long GetChangesetNumberFromBranchSpec(string path, BranchSpec brSpec)
        {
            BranchInfo brInfo = GetObjectInfoFromSpec(path, brSpec) as BranchInfo;

            if (brInfo == null)
            {
                throw new CmClientException(
                    "BRANCH_DOESNOTEXIST", brSpec.GetPrintableName());
            }

            return brInfo.Changeset;
        }

        /// <summary>
        /// Resolves against the repository of the xlink path's parent directory, the same lookup
        /// Execute uses to find the parent repository.
        /// </summary>
        static ObjectInfo GetObjectInfoFromSpec(string path, ObjectSpec spec)
        {
            RepositoryInfo repInfo = GetRepositoryFromPath(
                Path.GetDirectoryName(path));

            SpecResolver resolver = new SpecResolver(repInfo);

            return resolver.GetObjectInfoFromSpec(spec);
        }

        static void CheckChangesetSpec(SpecResolver spr,
                                       ChangesetSpec spec,
                                       string strSpec,
                                       long csetId)
        {
            if (ExistChangeset(spr, spec))
            {
                return;
            }

            throw new CmClientException(
                "BRANCH_OR_MARKER_CHANGESET_DOESNTEXIST", strSpec, csetId);
        }

        /// <summary>
        /// A changeset counts as existing when the resolver returns any object info for it.
        /// </summary>
        static bool ExistChangeset(SpecResolver spr, ChangesetSpec csetSpec)
        {
            return spr.GetObjectInfoFromSpec(csetSpec) != null;
        }
    }
}
