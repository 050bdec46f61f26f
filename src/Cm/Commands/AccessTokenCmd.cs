/*
 * Implements the "accesstoken" command, whose first argument selects a sub-command, plus
 * "accesstoken create". The parent builds the sub-command with CreateSubCommand, which consumes
 * that word, then either runs it or folds its help into the parent's help. The create sub-command
 * asks the server's security handler for a new token and prints it with its owner's name, either
 * as a table or through a format string.
 */
using System;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    /// <summary>
    /// Parent command of "accesstoken": list, reveal, revoke and create.
    /// </summary>
    internal class AccessTokenCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_ACCESSTOKEN");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_ACCESSTOKEN");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_ACCESSTOKEN");
        }

        /// <summary>
        /// With no command line or no argument left, only the parent's description and usage are
        /// shown; otherwise the named sub-command's text is combined with the parent's.
        /// </summary>
        public override string GetUsage(CommandLineArguments cla)
        {
            if (cla == null || cla.PeekArgument() == null)
                return DoGetDescription() + DoGetUsage();

            // CreateSubCommand consumes the sub-command word, so the builder receives arguments
            // positioned after it.
            BaseConsoleCmd helpCmd = SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand);

            return SubCommandHelpBuilder.GetUsage(
                helpCmd,
                cla,
                DoGetDescription(),
                DoGetUsage());
        }

        public override string GetHelp(CommandLineArguments cla)
        {
            if (cla == null || cla.PeekArgument() == null)
                return DoGetDescription() + DoGetUsage() + DoGetHelp();

            BaseConsoleCmd helpCmd = SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand);

            return SubCommandHelpBuilder.GetHelp(
                helpCmd,
                cla,
                DoGetDescription(),
                DoGetUsage(),
                DoGetHelp());
        }

        public override int Execute(CommandLineArguments cla)
        {
            // No word or an unknown word yields null here.
            BaseConsoleCmd subCmd = SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand);

            if (subCmd == null)
            {
                // Passing null forces the parent's own usage text whatever was typed, and the exit
                // code is 1.
                NotifyError(GetUsage(null));
                return 1;
            }

            return subCmd.Execute(cla);
        }

        static BaseConsoleCmd CreateSubCommand(CommandLineArguments cla)
        {
            // A null argument matches no case, so a bare "accesstoken" returns null just like an
            // unknown word.
            switch (cla.ReadArgument())
            {
                case "list":
                    return new AccessTokenListCmd();
                case "reveal":
                    return new AccessTokenRevealCmd();
                case "revoke":
                    return new AccessTokenRevokeCmd();
                case "create":
                    return new AccessTokenCreateCmd();
            }

            return null;
        }
    }

    /// <summary>
    /// "accesstoken create [description] [server]": prints the new token as a table, or with
    /// --format.
    /// </summary>
    internal sealed class AccessTokenCreateCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_ACCESS_TOKEN_CREATE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_ACCESS_TOKEN_CREATE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_ACCESS_TOKEN_CREATE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string illegalOption;
            // Only --format and --dateformat are accepted; any other option is reported and ends
            // with exit code 1.
            if (!CheckCommandOptions.Check(cla, new string[] { "--format", "--dateformat" }, out illegalOption))
            {
                notifier.NotifyError(illegalOption);
                return 1;
            }

            // Both positional arguments are optional: a missing description becomes an empty
            // string.
            string description = cla.ReadArgument() ?? string.Empty;
            // The second argument names the server; GetServerNameOrDefault receives null when it
            // is absent.
            string serverName = GetServerNameOrDefault(cla.ReadArgument(), UnityOrgResolver);

            AccessTokenInfo token = CmConnection.Get().GetSecurityHandler(
                serverName).CreateAccessToken(description);

            // An explicit --dateformat wins over the OutputDateFormat of the client configuration.
            string dateFormat = cla.ContainsOption("--dateformat") ?
                cla["--dateformat"] :
                ClientConfig.Get().GetClientConfigData().OutputDateFormat;

            // The token only stores its owner's id, so the name is looked up on the same server
            // that created it.
            string ownerName = UserInfo.Get().GetNameFromSeidOnServer(serverName, token.Owner);

            string format = cla["--format"];
            if (format == null)
            {
                // Without --format the token is printed as a table and the command succeeds.
                RenderAccessTokenInfo.SingleAsTable(token, ownerName, dateFormat);
                return 0;
            }

            // The format string is translated with the chosen date format before the token is
            // rendered through the notifier.
            RenderAccessTokenInfo.SingleWithFormatString(
                token,
                ownerName,
                RenderAccessTokenInfo.TranslateAccessTokenFormatString(format, dateFormat),
                notifier);
            return 0;
        }
    }
}
