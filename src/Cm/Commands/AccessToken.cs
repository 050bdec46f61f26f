/*
 * Lists, reveals and revokes access tokens through the security handler of one server, named by an
 * optional positional argument or resolved to a default. Each command checks its options before
 * doing anything else; a rejected option is reported and the command returns 1. Reveal and revoke
 * need a token GUID as the first positional argument, and the server name comes after it. Listing
 * resolves the owner name once and then renders every token either as a table or through a user
 * format string.
 */
using System;

using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Utils;

namespace Codice.Client.Cm.Commands
{
    public sealed class AccessTokenListCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_ACCESS_TOKEN_LIST");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_ACCESS_TOKEN_LIST");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_ACCESS_TOKEN_LIST");
        }

        /// <summary>
        /// The only positional argument read here is the server name, so a token list always comes
        /// from a single server.
        /// </summary>
        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string[] commandOptions = new string[]
            {
                "--format", "--dateformat"
            };

            string illegalOption;
            if (!CheckCommandOptions.Check(cla, commandOptions, out illegalOption))
            {
                notifier.NotifyError(illegalOption);
                return 1;
            }

            string serverName = GetServerNameOrDefault(
                cla.ReadArgument(), UnityOrgResolver);

            var tokens = CmConnection.Get().GetSecurityHandler(
                serverName).GetAccessTokens();

            // An empty token list ends the command with 0 before any rendering, so not even a
            // table header is printed.
            if (tokens.Count == 0)
                return 0;

            // An explicit --dateformat wins over the client configuration's output date format,
            // and the chosen format feeds both the table and the translated format string.
            string dateFormat = cla.ContainsOption("--dateformat") ?
                cla["--dateformat"] :
                ClientConfig.Get().GetClientConfigData().OutputDateFormat;

            string format = cla["--format"];
            string ownerName = string.Empty;
            // The owner is looked up only when the table is shown or the format string refers to
            // the owner. It is taken from tokens[0] and passed for every token. If the server
            // lookup fails, the raw Data of the owner SEID is shown instead.
            if (format == null || RenderAccessTokenInfo.NeedsToSolveOwner(format))
            {
                if (!UserInfo.Get().TryGetNameFromSeidOnServer(
                        serverName, tokens[0].Owner, out ownerName))
                {
                    ownerName = tokens[0].Owner.Data;
                }
            }

            if (format == null)
            {
                RenderAccessTokenInfo.MultipleAsTable(
                    tokens,
                    ownerName,
                    dateFormat);

                return 0;
            }

            // The user format string is translated together with the date format before any token
            // is rendered. Output then goes through the notifier rather than straight to the
            // console.
            string formatString =
                RenderAccessTokenInfo.TranslateAccessTokenFormatString(
                    format,
                    dateFormat);

            RenderAccessTokenInfo.MultipleWithFormatString(
                tokens,
                ownerName,
                formatString,
                notifier);

            return 0;
        }
    }

    public sealed class AccessTokenRevealCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString(
                "CMD_DESCRIPTION_ACCESS_TOKEN_REVEAL");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString(
                "CMD_USAGE_ACCESS_TOKEN_REVEAL");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString(
                "CMD_HELP_ACCESS_TOKEN_REVEAL");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string illegalOption;
            if (!CheckCommandOptions.Check(cla, null, out illegalOption))
            {
                notifier.NotifyError(illegalOption);
                return 1;
            }

            // The token id must come first: a missing argument or one that does not parse as a
            // GUID prints the usage and returns 1 before any server call.
            string tokenIdStr = cla.ReadArgument();
            Guid tokenId;
            if (string.IsNullOrEmpty(tokenIdStr)
                || !GuidNet35.TryParse(tokenIdStr, out tokenId))
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            string serverName = GetServerNameOrDefault(
                cla.ReadArgument(), UnityOrgResolver);

            // The server returns a SEID for the token, and its Password field is the only thing
            // printed.
            SEID seid = CmConnection.Get().GetSecurityHandler(
                serverName).RevealAccessToken(tokenId);

            notifier.NotifyMessage(seid.Password);

            return 0;
        }
    }

    public sealed class AccessTokenRevokeCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString(
                "CMD_DESCRIPTION_ACCESS_TOKEN_REVOKE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString(
                "CMD_USAGE_ACCESS_TOKEN_REVOKE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString(
                "CMD_HELP_ACCESS_TOKEN_REVOKE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string illegalOption;
            if (!CheckCommandOptions.Check(cla, null, out illegalOption))
            {
                notifier.NotifyError(illegalOption);
                return 1;
            }

            string tokenIdStr = cla.ReadArgument();
            Guid tokenId;
            if (string.IsNullOrEmpty(tokenIdStr)
                || !GuidNet35.TryParse(tokenIdStr, out tokenId))
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            string serverName = GetServerNameOrDefault(
                cla.ReadArgument(), UnityOrgResolver);

            // A successful revoke prints nothing and returns 0.
            CmConnection.Get().GetSecurityHandler(
                serverName).RevokeAccessToken(tokenId);

            return 0;
        }
    }
}
