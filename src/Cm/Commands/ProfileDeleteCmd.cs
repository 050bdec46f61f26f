/*
 * Deletes one saved server profile, chosen either by a positional argument or by exactly one of
 * --index and --name. A positional value that parses as an integer is taken as a 1-based index
 * into GetPersistentProfiles, and any other value is taken as a profile name. Each deletion is
 * followed by Save on the same ProfileManager.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Cm.Commands
{
    internal class ProfileDeleteCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PROFILE_DELETE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_PROFILE_DELETE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_PROFILE_DELETE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;
            string[] supportedOptions = { "--index", "--name" };

            if (!CheckCommandOptions.Check(cla, supportedOptions, out string notSupportedOption))
            {
                notifier.NotifyError(notSupportedOption);
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            string profileNameOrIndex = cla.ReadArgument();
            string profileIndex = cla["--index"];
            string profileName = cla["--name"];

            if (profileNameOrIndex != null)
            {
                // Mixing a positional value with either option prints usage and exits with 1.
                if (profileIndex != null || profileName != null)
                {
                    notifier.NotifyError(GetUsage(cla));
                    return 1;
                }

                // Any integer-parsable value is treated as an index, so "3" removes the third
                // listed profile; a profile literally named "3" has to be removed with --name.
                if (int.TryParse(profileNameOrIndex, out int indexValue))
                    return DeleteByIndex(notifier, indexValue);

                return DeleteByName(notifier, profileNameOrIndex);
            }

            // Exactly one option must be given: both, or neither, make the two sides equal and
            // print usage.
            if ((profileIndex != null) == (profileName != null))
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            if (profileIndex != null)
            {
                // A non-numeric --index value is a usage error, not a fallback to a name lookup.
                if (!int.TryParse(profileIndex, out int indexValue))
                {
                    notifier.NotifyError(GetUsage(cla));
                    return 1;
                }

                return DeleteByIndex(notifier, indexValue);
            }

            return DeleteByName(notifier, profileName);
        }

        int DeleteByIndex(ICmdNotifier notifier, int index)
        {
            ProfileManager profileManager = CmConnection.Get().GetProfileManager();
            ServerProfile[] profiles = profileManager.GetPersistentProfiles();

            // Indexes are 1-based, as numbered by the list sub-command; 0, negatives or values
            // past the count report DeleteProfileInvalidIndex and return 1, e.g. 4 when there are
            // three profiles.
            if (index < 1 || index > profiles.Length)
            {
                notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.DeleteProfileInvalidIndex, index));
                return 1;
            }

            // Index 1 reads profiles[0]; the profile is then deleted by its name rather than by
            // position.
            ServerProfile profile = profiles[index - MINUS_ONE_FOR_PROFILE_INDEX];
            profileManager.DeleteProfile(profile.Name);
            // Save runs after DeleteProfile so the removal is persisted.
            profileManager.Save();

            notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.DeleteProfileConfirmation, profile.Name));

            return 0;
        }

        static int DeleteByName(ICmdNotifier notifier, string name)
        {
            ProfileManager profileManager = CmConnection.Get().GetProfileManager();

            // An unknown name reports DeleteProfileDoesNotExist and returns 1 without touching the
            // profiles.
            if (!profileManager.ExistsProfileWithName(name))
            {
                notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.DeleteProfileDoesNotExist, name));
                return 1;
            }

            profileManager.DeleteProfile(name);
            profileManager.Save();

            notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.DeleteProfileByNameConfirmation, name));
            return 0;
        }

        const int MINUS_ONE_FOR_PROFILE_INDEX = 1;
    }
}
