/*
 * Implements a console command that registers a purge request for a repository and prints the new
 * purge id. TryValidateArguments reads the positional arguments as extension and date pairs,
 * checks them with TryValidateRequests, and takes the repository from --repository or the current
 * one. DoExecute sends the requests to RegisterPurgeRequest on the repository's server. The
 * printed id is what the other purge commands take as their positional argument. Any argument
 * error prints one message and returns 1.
 */
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Purge;

namespace Codice.Client.Cm.Commands
{
    class PurgeRegisterCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PURGE_REGISTER");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_PURGE_REGISTER");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_PURGE_REGISTER");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier cmdNotifier = this;

            if (!TryValidateArguments(cla, 
                    UnityOrgResolver,
                    out Arguments arguments,
                    out string errorMessage))
            {
                cmdNotifier.NotifyError(errorMessage);
                return 1;
            }
 
            return DoExecute(arguments, cmdNotifier);
        }

        bool TryValidateArguments(
            CommandLineArguments cla,
            IUnityOrgResolver unityOrgResolver,
            out Arguments validatedArguments,
            out string errorMessage)
        {
            validatedArguments = null;

            // Only --repository is accepted. The server comes from the repository, so this command
            // has no --server option.
            var options = new List<string>() {
                "--repository"
            };

            if (!CheckCommandOptions.Check(cla, options, out errorMessage))
            {
                return false;
            }

            List<PurgeFileTypeRequest> requests = new List<PurgeFileTypeRequest>();

            // Arguments are consumed two at a time until none remain, and one malformed pair makes
            // the usage text the error. For example, ".psd <date> .fbx <date>" gives two requests.
            while (cla.PeekArgument() != null)
            {
                if (!TryReadRequestFromArguments(
                    cla, out PurgeFileTypeRequest request))
                {
                    errorMessage = DoGetUsage();
                    return false;
                }

                requests.Add(request);
            }

            // At least one pair is required.
            if (requests.Count == 0)
            {
                errorMessage = DoGetUsage();
                return false;
            }

            // The requests are checked before any repository is resolved.
            if (!TryValidateRequests(requests, out errorMessage))
                return false;

            RepositoryInfo repInfo = null;

            if (cla.TryGetOption("--repository", out string repository))
            {
                // An explicit spec that cannot be resolved gives the usage text, not the
                // invalid-repository error.
                repInfo = GetRepositoryInfoFromSpec(repository, unityOrgResolver);
                if (repInfo == null)
                {
                    errorMessage = DoGetUsage();
                    return false;
                }
            }

            // Without --repository the current repository is used, and if there is none the
            // invalid-repository error is returned.
            if (repInfo == null)
            {
                repInfo = GetCurrentRepository();
                if (repInfo == null)
                {
                    errorMessage = BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.ERROR_PURGE_INVALID_REP);
                    return false;
                }
            }
            
            validatedArguments = new Arguments()
            {
                RepInfo = repInfo,
                PurgeRequests = requests
            };

            return true;
        }

        /// <summary>
        /// Only the returned id is printed, so the output can be passed straight to the show,
        /// execute or unregister commands.
        /// </summary>
        static int DoExecute(Arguments arguments, ICmdNotifier notifier)
        {
            Guid purgeId = CmConnection.Get()
                .GetItemHandler(arguments.RepInfo.Server)
                .RegisterPurgeRequest(arguments.RepInfo.Id, arguments.PurgeRequests);

            notifier.NotifyMessage(purgeId.ToString());
            return 0;
        }

        /// <summary>
        /// An empty spec yields null. Otherwise GenRepositorySpec builds a spec, and SpecResolver
        /// turns it into a RepositoryInfo.
        /// </summary>
        static RepositoryInfo GetRepositoryInfoFromSpec(
            string repository, 
            IUnityOrgResolver unityOrgResolver)
        {
            if (string.IsNullOrEmpty(repository))
                return null;

            SpecGenerator specGenerator = new SpecGenerator();
            RepositorySpec repSpec = specGenerator.GenRepositorySpec(
                false, repository, unityOrgResolver);
            return new SpecResolver().GetRepInfo(repSpec);
        }

        /// <summary>
        /// Reads two arguments before checking either one. The date goes through DateTime.TryParse
        /// and is converted to UTC. With an odd number of arguments the last date is null, which
        /// fails to parse.
        /// </summary>
        static bool TryReadRequestFromArguments(
            CommandLineArguments cla, out PurgeFileTypeRequest request)
        {
            string extension = cla.ReadArgument();
            string dateOlderThanArgument = cla.ReadArgument();

            if (!string.IsNullOrEmpty(extension)
                && DateTime.TryParse(dateOlderThanArgument, out DateTime dateOlderThan))
            {
                request = new PurgeFileTypeRequest(
                    extension, dateOlderThan.ToUniversalTime());
                return true;
            }

            // The caller discards the default request returned on failure.
            request = new PurgeFileTypeRequest();
            return false;
        }

        /// <summary>
        /// Stops at the first bad request, so only one error is reported.
        /// </summary>
        static bool TryValidateRequests(
            List<PurgeFileTypeRequest> requests, out string errorMessage)
        {
            foreach (PurgeFileTypeRequest request in requests)
            {
                // An extension must begin with a dot: ".psd" passes and "psd" fails.
                if (!request.Extension.StartsWith("."))
                {
                    errorMessage = BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.ERROR_PURGE_INVALID_EXTENSION,
                        request.Extension);
                    return false;
                }

                // A date later than the current UTC time is rejected, and the message shows it
                // back in local time.
                if (request.BeforeDateUtc > DateTime.UtcNow)
                {
                    errorMessage = BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.ERROR_PURGE_BEFORE_DATE,
                        request.BeforeDateUtc.ToLocalTime(),
                        request.Extension);
                    return false;
                }
            }

            errorMessage = null;
            return true;
        }

        class Arguments
        {
            internal RepositoryInfo RepInfo;
            internal List<PurgeFileTypeRequest> PurgeRequests;
        }
    }
}
