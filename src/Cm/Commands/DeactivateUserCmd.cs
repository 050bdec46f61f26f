/*
 * Deactivates each user named as a positional argument on the server from --server or its default.
 * Names are resolved to SEIDs through the server's security handler unless --nosolveuser is given,
 * in which case each name is wrapped as is. A failed name does not stop the rest. The exit code is
 * 1 if any name failed or no name was given.
 */
using System;
using Codice.Client.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class DeactivateUserCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_DEACTIVATEUSER");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_DEACTIVATEUSER");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_DEACTIVATEUSER");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string[] requiredParams =
            {
                "--nosolveuser", "--server"
            };

            string error;

            // The option check runs before any name is read; an error here ends the command with
            // 1.
            if (!CheckCommandOptions.Check(cla, requiredParams, out error))
            {
                notifier.NotifyError(error);
                return 1;
            }

            string server = GetServerNameOrDefault(cla["--server"], UnityOrgResolver);

            bool solveUser = (cla["--nosolveuser"] == null); // nosolveuser parameter
                                                             // prevents user resolving

            int result = 0;
            string arg;
            // Every remaining argument is processed even after a failure, which only sets the
            // result to 1.
            while ((arg = cla.ReadArgument()) != null)
            {
                if (!(DeactivateUser(notifier, arg, solveUser, server)))
                {
                    result = 1;
                }
            }

            // With no names given, the usage text is shown as an error.
            if (cla.ArgumentReadCount() <= 0)
            {
                notifier.NotifyError(GetUsage(cla));
                result = 1;
            }

            return result;
        }

        static bool DeactivateUser(
            ICmdNotifier notifier, string userName, bool solveUser, string server)
        {
            try
            {
                SEID resolvedSeid = null;
                if (solveUser)
                {
                    // Resolution goes through the server's security handler. A null result means
                    // the name is unknown, and the message then suggests --nosolveuser.
                    resolvedSeid = CmConnection.Get().GetSecurityHandler(server).GetSEIDFromName(userName, false);
                }
                else
                {
                    resolvedSeid = new SEID(userName, false);
                }

                if (resolvedSeid == null)
                {
                    notifier.NotifyError(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.UnknownUserOrGroup, userName));
                    notifier.NotifyError(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.TryWithNoSolveUser));
                    return false;
                }

                CmConnection.Get().GetSecurityHandler(server).DeactivateUser(resolvedSeid);

                notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.UserDeactivated, userName));
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, from resolving or deactivating, is reported and counted as a
                // failure for this name only.
                notifier.NotifyError(Localization.GetCorrectExceptionMessage(ex.Message));
                return false;
            }
        }
    }
}
