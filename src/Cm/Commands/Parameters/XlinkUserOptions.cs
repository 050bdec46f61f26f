/*
 * Turns the xlink command line into an options object, or returns null when the arguments don't
 * form a valid request. GetUserOptions picks a single action from the mode flags and reads the
 * xlink path as the first positional argument. It then reads the positional arguments and flags
 * that the action needs, and collects every remaining positional argument as an expansion rule.
 * Positional arguments come off the shared CommandLineArguments one after another, so the helpers
 * have to run in the order shown.
 */
using System.Collections.Generic;

using Codice.Client.Common;

namespace Codice.Client.Cm.Commands.Parameters
{
    internal class XlinkParameters
    {
        internal XlinkUserOptions GetUserOptions(CommandLineArguments cla)
        {
            XlinkUserOptions options = new XlinkUserOptions();

            // Invalid means two mode flags were combined; the null returned here leaves the caller
            // with no specific reason.
            options.Action = GetActionToPerfom(cla);

            if (options.Action == XlinkAction.Invalid)
            {
                return null;
            }

            // The first positional argument is always the xlink path. Show needs nothing more and
            // returns before any rules are read.
            options.Path = cla.ReadArgument();

            if (string.IsNullOrEmpty(options.Path))
            {
                return null;
            }

            if (options.Action == XlinkAction.Show)
            {
                return options;
            }

            if (options.Action == XlinkAction.Create)
            {
                // Create takes the root path and then the branch, changeset or label, in that
                // order. For example, the arguments lib, /, main give Path lib, RootPath / and
                // BranchOrCsetOrLabel main.
                options.RootPath = cla.ReadArgument();
                options.BranchOrCsetOrLabel = cla.ReadArgument();

                FillFlagsUserOptions(cla, options);

                if (AreAnyMandatoryParametersEmpty(options))
                {
                    return null;
                }
            }

            if (options.Action == XlinkAction.Edit)
            {
                if (!ProcessEditParameters(cla, options))
                {
                    return null;
                }
            }

            // Whatever positional arguments are left become expansion rules, read until
            // ReadArgument returns null.
            options.Rules = new List<string>();
            string expansionRule;

            while ((expansionRule = cla.ReadArgument()) != null)
            {
                options.Rules.Add(expansionRule);
            }

            if (options.Rules.Count > 0)
            {
                return options;
            }

            // No rules is stored as null rather than as an empty list. Create and Edit accept
            // that, but AddRules and DeleteRules need at least one rule, so they fail here.
            options.Rules = null;

            if (options.Action == XlinkAction.AddRules
                || options.Action == XlinkAction.DeleteRules)
            {
                return null;
            }

            return options;
        }

        /// <summary>
        /// Either spelling of a flag sets it, and absent flags stay false.
        /// </summary>
        void FillFlagsUserOptions(
            CommandLineArguments cla,
            XlinkUserOptions options)
        {
            options.bWritable =
                cla["-w"] != null
                || cla["--writable"] != null;

            options.bRelativeRepository =
                cla["--relativerepository"] != null
                || cla["-rr"] != null;

            options.bRelativeServer =
                cla["--relativeserver"] != null
                || cla["-rs"] != null;
        }

        bool HasBeenAnyFlagSpecified(XlinkUserOptions options)
        {
            return options.bWritable
                || options.bRelativeRepository
                || options.bRelativeServer;
        }

        /// <summary>
        /// Defaults to Create when no mode flag is present. A later mode flag is only accepted
        /// while the result is still Create, so any two of -e, -s, -ar and -dr yield Invalid. For
        /// example, with -e and -ar, Edit is set first, then the -ar check sees Edit and returns
        /// Invalid.
        /// </summary>
        XlinkAction GetActionToPerfom(CommandLineArguments cla)
        {
            XlinkAction result = XlinkAction.Create;

            if (cla["-e"] != null
                || cla["--edit"] != null)
            {
                result = XlinkAction.Edit;
            }

            if (cla["-s"] != null
                || cla["--show"] != null)
            {
                if (result != XlinkAction.Create)
                {
                    return XlinkAction.Invalid;
                }

                result = XlinkAction.Show;
            }

            if (cla["-ar"] != null
                || cla["--addrules"] != null)
            {
                if (result != XlinkAction.Create)
                {
                    return XlinkAction.Invalid;
                }

                result = XlinkAction.AddRules;
            }

            if (cla["-dr"] != null
                || cla["--deleterules"] != null)
            {
                if (result != XlinkAction.Create)
                {
                    return XlinkAction.Invalid;
                }

                result = XlinkAction.DeleteRules;
            }

            return result;
        }

        /// <summary>
        /// Chooses between a full edit and a changeset-only edit by how many positional arguments
        /// follow the path. One argument and no flags gives CsetEdit, with that argument as the new
        /// branch, changeset or label. Two arguments give Edit with a root path and a target. For
        /// example, lib main gives CsetEdit, while -w lib / main gives Edit with RootPath /. A flag
        /// with only one argument leaves BranchOrCsetOrLabel null and fails the mandatory check.
        /// </summary>
        bool ProcessEditParameters(
            CommandLineArguments cla,
            XlinkUserOptions options)
        {
            // Flags must be filled in before the check below, which uses them to tell CsetEdit
            // apart from Edit.
            FillFlagsUserOptions(cla, options);

            string rootPathOrBranchOrCsetOrLabel = cla.ReadArgument();
            if (rootPathOrBranchOrCsetOrLabel == null)
            {
                return false;
            }

            string branchOrCsetOrLabel = cla.ReadArgument();

            if (branchOrCsetOrLabel == null
                && !HasBeenAnyFlagSpecified(options))
            {
                options.Action = XlinkAction.CsetEdit;
                options.BranchOrCsetOrLabel = rootPathOrBranchOrCsetOrLabel;

                return true;
            }

            options.RootPath = rootPathOrBranchOrCsetOrLabel;
            options.BranchOrCsetOrLabel = branchOrCsetOrLabel;

            return !AreAnyMandatoryParametersEmpty(options);
        }

        bool AreAnyMandatoryParametersEmpty(XlinkUserOptions options)
        {
            return string.IsNullOrEmpty(options.RootPath)
                || string.IsNullOrEmpty(options.BranchOrCsetOrLabel);
        }
    }

    /// <summary>
    /// Parsed result of the xlink command line. Rules is null when no expansion rules were given.
    /// RootPath stays null for Show, AddRules, DeleteRules and CsetEdit.
    /// </summary>
    internal class XlinkUserOptions
    {
        internal XlinkAction Action;
        internal string Path;
        internal string RootPath;
        internal string BranchOrCsetOrLabel;
        internal bool bWritable;
        internal bool bRelativeRepository;
        internal bool bRelativeServer;
        internal IList<string> Rules;
    }
}
