/*
 * Fetches a single file revision to its path. The one argument must parse to a path-based revision
 * spec, which is resolved to revision info and handed to BaseCommandsImpl.GetRevision.
 */
using System;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    internal class GetRevisionCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_GETREVISION");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_GETREVISION");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_GETREVISION");
        }

        /// <summary>
        /// Takes no options; the first positional argument is the spec, and any further arguments
        /// are not read.
        /// </summary>
        public override int Execute(Codice.Client.Common.CommandLineArguments cla)
        {
            ICmdNotifier cmdNotifier = this;

            string message;
            if (!CheckCommandOptions.Check(cla, null, out message))
            {
                cmdNotifier.NotifyError(message);
                return 1;
            }

            String rawSpec = cla.ReadArgument();

            // Usage is reported only if no argument was read at all.
            if (cla.ArgumentReadCount() == 0)
            {
                cmdNotifier.NotifyError(GetUsage(cla));
                return 1;
            }

            SpecGenerator specGen = new SpecGenerator();
            BaseRevSpec revSpec = specGen.GenRevSpec(false, rawSpec, UnityOrgResolver);

            // Only PathUserRevSpec specs are accepted, because their path is used later as the
            // destination; other spec kinds go to ExceptIncorrectSpec.
            if (!(revSpec is PathUserRevSpec))
            {
                specGen.ExceptIncorrectSpec(rawSpec);
            }

            SpecResolver resolver = new SpecResolver(BaseConsoleCmd.GetCurrentRepository());

            ObjectInfo objInfo = resolver.GetObjectInfoFromSpec(revSpec);
            if (objInfo == null)
            {
                if (revSpec.repSpec == null)
                {
                    BaseConsoleCmd.GetCurrentWorkspace(true);
                }

                specGen.ExceptIncorrectSpec(rawSpec);
            }

            // The object must be a revision; a directory revision then raises
            // GET_REVISION_DIRECTORY_NOT_SUPPORTED below.
            if (!(objInfo is RevisionInfo))
            {
                specGen.ExceptIncorrectSpec(rawSpec);
            }

            RevisionInfo revInfo = objInfo as RevisionInfo;

            if (revInfo.Type == EnumRevisionType.Directory)
            {
                throw new CmClientException("GET_REVISION_DIRECTORY_NOT_SUPPORTED");
            }

            // The spec's path is converted with Platform.GetPath before it is used as the
            // destination.
            string pathToRev = Codice.Client.Common.Platform
                .GetPath(((PathBasedRevSpec)revSpec).path);

            RepositorySpec repSpec = revSpec.repSpec;

            BaseCommandsImpl wrapper = new BaseCommandsImpl();
            // The repository comes from the spec and is null when the spec named none.
            wrapper.GetRevision(repSpec, pathToRev, revInfo);

            return 0;
        }
    }
}
