// Stand-in for the vendor's client library: the localization tables (plain-text KEY=text files beside the program).
using System.Collections.Concurrent;
using System.IO;
using Codice.Client.Common;

namespace Codice.Client.Common
{
    /// <summary>
    /// Reads "localization/&lt;fileName&gt;.&lt;culture&gt;.txt" beside the running program (falling
    /// back to the language part of the culture, then to "en"): lines "KEY=text", where "\n" in the
    /// text is a new line; '#' starts a comment line. A missing file or key translates to null.
    /// </summary>
    public class LocalizationTranslator<T>
    {
        public static LocalizationTranslator<T> BuildFromLocalizationFile(string fileName, string culture)
        {
            return new LocalizationTranslator<T>(LocalizationFiles.Load(fileName, culture));
        }

        LocalizationTranslator(Dictionary<string, string> table)
        {
            mTable = table;
        }

        public string Translate(T key)
        {
            return Translate(key == null ? null : key.ToString());
        }

        public string Translate(string key)
        {
            string value;
            if (key != null && mTable.TryGetValue(key, out value))
                return value;
            return null;
        }

        readonly Dictionary<string, string> mTable;
    }

    public static class LocalizationFiles
    {
        public const string DEFAULT_CULTURE = "en";

        public static string GetLocalizationDirectory()
        {
            string overrideDir = Environment.GetEnvironmentVariable("CM_LOCALIZATION_DIR");
            if (!string.IsNullOrEmpty(overrideDir))
                return overrideDir;
            return Path.Combine(AppContext.BaseDirectory, "localization");
        }

        public static Dictionary<string, string> Load(string fileName, string culture)
        {
            foreach (string candidate in GetCultureCandidates(culture))
            {
                string path = Path.Combine(
                    GetLocalizationDirectory(), string.Format("{0}.{1}.txt", fileName, candidate));
                Dictionary<string, string> table = mCache.GetOrAdd(path, ReadFile);
                if (table != null)
                    return table;
            }
            return new Dictionary<string, string>();
        }

        static IEnumerable<string> GetCultureCandidates(string culture)
        {
            if (!string.IsNullOrEmpty(culture))
            {
                yield return culture;
                int dash = culture.IndexOfAny(new char[] { '-', '_' });
                if (dash > 0)
                    yield return culture.Substring(0, dash);
            }
            yield return DEFAULT_CULTURE;
        }

        static Dictionary<string, string> ReadFile(string path)
        {
            try
            {
                if (!File.Exists(path))
                    return null;

                Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.Ordinal);
                foreach (string rawLine in File.ReadAllLines(path, Encoding.UTF8))
                {
                    string line = rawLine.TrimEnd('\r');
                    if (line.Length == 0 || line.TrimStart().StartsWith("#"))
                        continue;
                    int eq = line.IndexOf('=');
                    if (eq <= 0)
                        continue;
                    string key = line.Substring(0, eq).Trim();
                    string text = line.Substring(eq + 1).Replace("\\n", "\n");
                    result[key] = text;
                }
                return result;
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }

        static readonly ConcurrentDictionary<string, Dictionary<string, string>> mCache =
            new ConcurrentDictionary<string, Dictionary<string, string>>();
    }

    /// <summary>A table of one localization file in the current language; the key name is the fallback.</summary>
    public class LocalizedTable<T>
    {
        public LocalizedTable(string fileName)
        {
            mFileName = fileName;
        }

        public void SetLanguage(string language)
        {
            mLanguage = language;
            mTranslator = null;
        }

        public string Language { get { return mLanguage; } }

        public string TryGet(string key)
        {
            LocalizationTranslator<T> translator = mTranslator;
            if (translator == null)
            {
                translator = LocalizationTranslator<T>.BuildFromLocalizationFile(mFileName, mLanguage);
                mTranslator = translator;
            }
            string text = translator.Translate(key);
            return string.IsNullOrEmpty(text) ? null : text;
        }

        public string Get(string key)
        {
            return TryGet(key) ?? key;
        }

        public string Get(string key, object[] args)
        {
            string text = Get(key);
            if (args == null || args.Length == 0)
                return text;
            try
            {
                return string.Format(text, args);
            }
            catch (FormatException)
            {
                return text + " " + string.Join(" ", args);
            }
        }

        readonly string mFileName;
        string mLanguage = GetClientLanguage.ToUse();
        volatile LocalizationTranslator<T> mTranslator;
    }
}

namespace Codice.Client.BaseCommands
{
    public static class BaseCommandsLocalization
    {
        public enum Name
        {
            ApplyLocalDependenciesFound,
            ApplyShelveOption,
            ApplyShelveWithConflictsQuestion,
            ContinueWithPendingChangesQuestion,
            PrintConflictsOption,
            ShelveBeforeSwitchComment,
            ShelveDeleted,
            UndoDependenciesFound,
            AddedItemInfoMsg,
            AddedPrivateObjectStatus,
            AncestorContributor,
            AutomaticRename,
            BRANCH_HISTORY_HEADER,
            BadCredentials,
            BaseCmd_CheckOut_Ok,
            BinaryFsNodeType,
            BranchResultHeader,
            BringChangesOption,
            CHANGESET_CREATED,
            CLEARTEXT_ALLOWED,
            CLEARTEXT_DENIED,
            CLEARTEXT_FROM,
            CLEARTEXT_PERMISSION,
            CLEARTEXT_SI,
            CLEARTEXT_USER,
            CalculatingChangesMsg,
            CalculatingTotalSize,
            CannotSetSilentAndMachineReadableMessage,
            CannotUndoChangesetChanges,
            CannotUndoDeletedChangesetMessageBatchMode,
            ChangeResultAdded,
            ChangeResultCheckedOut,
            ChangeResultDeleted,
            ChangeResultMovedCheckedout,
            ChangeResultMovedHijacked,
            ChangeResultReplaceCopied,
            CheckConnectionOk,
            ChangeResultSimpleCopied,
            ChangedObjectStatus,
            ClientConfigurationSaved,
            CmExtended_GetStatus_PendingMergeLinksToResolve,
            CommentResultHeader,
            ConfigureClientInteractive,
            ConfigureTryAnotherServer,
            CouldntParseArguments,
            CouldntSaveClientConfig,
            CreateProfileConfirmation,
            CreateProfileInvalidWorkingMode,
            CreateProfileNotSupportedWorkingMode,
            CreateProfilePasswordOrToken,
            CsetidResultHeader,
            DATA_FILE_MISSING,
            DATA_STATUS_ARCHIVED,
            DATA_STATUS_AVAILABLE,
            DATA_STATUS_PURGED,
            DATA_STATUS_UNKNOWN,
            DataResultHeader,
            DefaultFileReadOnlyMessage,
            DefaultGetFileErrorMessage,
            DefaultGetStatusString,
            DeleteDeleteWarning,
            DeleteProfileByNameConfirmation,
            DeleteProfileConfirmation,
            DeleteProfileDoesNotExist,
            DeleteProfileInvalidIndex,
            DeletedAndLocallyDeletedPath,
            DeletedPath,
            Destination,
            DestinationContributor,
            DestinationIsNotAPlasticServer,
            DiffExecutableNotFound,
            DirFsNodeType,
            DiscardAllChangesConfirmation,
            DiscardedChangedWiningMessageEnhanced,
            DiscardedDeleteWiningMessageEnhanced,
            DiscardedFSProtectionWiningMessageEnhanced,
            DiscardedMoveWarningMessageEnhanced,
            DuplicatedObjectStatus,
            ERROR_INVALID_VALUE_FOR_OPTION,
            ERROR_PURGE_BEFORE_DATE,
            ERROR_PURGE_EXECUTE,
            ERROR_PURGE_INVALID_EXTENSION,
            ERROR_PURGE_INVALID_ID,
            ERROR_PURGE_INVALID_REP,
            ERROR_PURGE_NOT_OWNER,
            ERROR_PURGE_UNREGISTER,
            ERROR_WORKSPACE_CHANGES_MERGE,
            ERRPortWithInvalidNumber,
            EXT_EDITOR_NOT_FOUND,
            EnterCacheServerAddress,
            EnterCacheServerPort,
            EnterServerPathHelp,
            EnterServerWithSuggestedPath,
            ErrorCreatingResource,
            ErrorDefaultWorkspaceRequired,
            ErrorUpdateIntermediatePath,
            ErrorUpdateIntermediatePathIsWk,
            ExcludedRuleByCmStatus,
            FORMAT_ITEM_AS_MERGE,
            FileConflictDescrEnhanced,
            FileModifiedOnSource,
            FirstAddMergeReported,
            FirstDeleteMergeReported,
            FirstMoveMergeReported,
            FirstPermissionsMergeReported,
            GuiCheckout_StartCheckout,
            HashResultHeader,
            HijackedObjectStatus,
            IMPORT_REP_NOT_FOUND,
            INFO_COUNTERPART_BEFORE_AFTER_EQUAL,
            INVALID_PURGE_REQUEST_NOT_EXIST,
            ITEM_NOT_ON_CUR_WK,
            IgnoringErrorAdding,
            InvalidCommandOption,
            InvalidMergeInterval,
            InvalidServer,
            InvalidServerString,
            ItemIdResolved,
            ItemIdResultHeader,
            ItemPathResultHeader,
            KEYWORD_KEEP_DESTINATION,
            KEYWORD_KEEP_SOURCE,
            KEYWORD_RENAME_TO,
            KEYWORD_SKIP,
            KeepChangesNotSupported,
            LABEL_ACL_SET,
            LABEL_CONFLICT_MSG,
            LABEL_SOLVE_CONFLICT_MSG,
            LABEL_SOLVE_CONFLICT_RENAME_MSG,
            ListProfilesZeroCount,
            LocallyChangedObjectStatus,
            LogAncestorsDefaultCsFormat,
            LogDefaultCsFormat,
            LogDefaultItemFormat,
            LogTypeAdded,
            LogTypeChanged,
            LogTypeDeleted,
            LogTypeModified,
            MERGE_ERROR_PENDING,
            MERGE_NEEDED,
            MOVED_FROM_TO,
            MSG_CHECKIN_RESULTS,
            MSG_CONFLICT_SOLVED,
            MSG_PURGE_EXECUTED,
            MSG_PURGE_EXECUTE_CONFIRMATION,
            MSG_PURGE_UNREGISTERED,
            MergeHistoryPrinter_BaseChangeset,
            MergeHistoryPrinter_DestinationChangeset,
            MergeHistoryPrinter_MergeTitle,
            MergeHistoryPrinter_MergeType,
            MergeHistoryPrinter_SourceChangeset,
            MergeHistoryPrinter_WhenMerge,
            MergeHistoryPrinter_Who,
            MergeNotConnected,
            MsgValidNoAnswers,
            MsgValidYesAnswers,
            MultipleFiles,
            NoChangesOrNotFound,
            NoMergeNeeded,
            NoMsg,
            NoOption,
            NotAvailableForGameUISelectiveWorkspace,
            NotBackedUpLinkObjectStatus,
            NotLoadedFile,
            NotUniqueDiffs,
            NotUpdated,
            OperationAllowedOnlyOnWorkspace,
            OwnerResultHeader,
            UNCOUNCHANGED_RESULT,
            PatchExecutableNotFound,
            PathInConflictWarning,
            PendingChangesBringToDesinationQuestion,
            PendingChangesOnShelveQuestion,
            Private,
            PrivateFile,
            PromptDefaultAnswer,
            PromptWithDefaultAnswer,
            PromptWithForceAnswer,
            PurgeAborting,
            PurgeInProgress,
            PurgeNotReadyError,
            PurgeNotRegistered,
            PurgeUnExecutable,
            PurgeUnRegisterExecutionError,
            PurgeUnRegistered,
            QUERY_RECORDS,
            REMOVED,
            REPEAT_ACCESS_CREDENTIALS,
            RemotelyChangedObject,
            RenameBranch_RenameWithRoute,
            RepSpecResultHeader,
            RepositoryResultHeader,
            RevisionSpecResultHeader,
            SELECTOR_NOTFOUND,
            SHELVE_CREATED,
            STR_UNLIMITED,
            ServerResultHeader,
            SetCommentAsEditor,
            SeverityError,
            SeverityWarning,
            ShelveCheckinSuccessful,
            ShelveNotApplied,
            ShelvePendingChangesOption,
            ShelvePendingChangesReplaceOption,
            ShelvingChangedStarted,
            SingleFile,
            SizeResultHeader,
            Source,
            SourceContributor,
            StageFileComparison,
            StatusCMApiRunning,
            SwitchToPartialToDifferentRepositoryError,
            SymlinkFsNodeType,
            TOKEN_CREATION_DATE,
            TOKEN_DESCRIPTION,
            TOKEN_EXPIRATION_DATE,
            TOKEN_ID,
            TOKEN_LAST_USE_DATE,
            TOKEN_OWNER,
            TextFsNodeType,
            TimeResultHeader,
            TriggerNotValid,
            TriggerTypes,
            TryWithNoSolveUser,
            TypeResultHeader,
            UnassignedItemType,
            UndelegableLockedObject,
            UnknownUserOrGroup,
            UnmovablePrivateObjectStatus,
            UpdateFinished,
            UpdateProcessing,
            UpdateReportCsv,
            UserActivatedMessage,
            UserDeactivated,
            UserNotFoundMessage,
            WantToConfigureCacheServer,
            WorkspaceChangesetWasDeleted,
            XmlCannotBeUsedWithShortFormat,
            YesMsg,
            ChooseFileContributor
        }

        public static void SetLanguage(string language)
        {
            mTable.SetLanguage(language);
        }

        public static string GetString(Name name)
        {
            return mTable.Get(name.ToString());
        }

        public static string GetString(Name name, params object[] args)
        {
            return mTable.Get(name.ToString(), args);
        }

        public static string GetString(string key)
        {
            return mTable.Get(key);
        }

        public static string GetString(string key, params object[] args)
        {
            return mTable.Get(key, args);
        }

        /// <summary>The translated text, or defaultText when the key has none, formatted with args.</summary>
        public static string GetStringOrDefault(Name name, string defaultText, params object[] args)
        {
            string text = mTable.TryGet(name.ToString()) ?? defaultText;
            return args == null || args.Length == 0 ? text : string.Format(text, args);
        }

        static readonly LocalizedTable<Name> mTable = new LocalizedTable<Name>("basecommands");
    }
}

namespace Codice.CM.Common
{
    /// <summary>Help texts of the commands (file "cmhelp"); a missing key gives the key name.</summary>
    public static class CmHelpLocalization
    {
        public enum Name
        {
            CMD_DESCRIPTION_TRIGGER_EDIT,
            CMD_DESCRIPTION_TRIGGER_LIST,
            CMD_DESCRIPTION_TRIGGER_SHOWTYPES,
            CMD_DESCRIPTION_UNDELETE,
            CMD_DESCRIPTION_UNDOCHANGE,
            CMD_DESCRIPTION_UNDOCHECKOUT,
            CMD_DESCRIPTION_UNDOCHECKOUTUNCHANGED,
            CMD_HELP_TRIGGER_EDIT,
            CMD_HELP_TRIGGER_LIST,
            CMD_HELP_TRIGGER_SHOWTYPES,
            CMD_HELP_UNDELETE,
            CMD_HELP_UNDOCHANGE,
            CMD_HELP_UNDOCHECKOUT,
            CMD_HELP_UNDOCHECKOUTUNCHANGED,
            CMD_USAGE_TRIGGER_EDIT,
            CMD_USAGE_TRIGGER_LIST,
            CMD_USAGE_TRIGGER_SHOWTYPES,
            CMD_USAGE_UNDELETE,
            CMD_USAGE_UNDOCHANGE,
            CMD_USAGE_UNDOCHECKOUT,
            CMD_USAGE_UNDOCHECKOUTUNCHANGED
        }

        public static void SetLanguage(string language)
        {
            mTable.SetLanguage(language);
        }

        public static string GetString(string key)
        {
            return mTable.Get(key);
        }

        public static string GetString(string key, params object[] args)
        {
            return mTable.Get(key, args);
        }

        public static string GetString(Name name)
        {
            return mTable.Get(name.ToString());
        }

        public static string GetString(Name name, params object[] args)
        {
            return mTable.Get(name.ToString(), args);
        }

        static readonly LocalizedTable<Name> mTable = new LocalizedTable<Name>("cmhelp");
    }

    public static class CommonTypesLocalization
    {
        public enum Name
        {
            NotInWorkspaceSummary,
        }

        public static void SetLanguage(string language)
        {
            mTable.SetLanguage(language);
        }

        public static string GetString(Name name)
        {
            return mTable.Get(name.ToString());
        }

        public static string GetString(Name name, params object[] args)
        {
            return mTable.Get(name.ToString(), args);
        }

        static readonly LocalizedTable<Name> mTable = new LocalizedTable<Name>("commontypes");
    }

    /// <summary>Language set-up and exception messages.</summary>
    public static class Localization
    {
        public static readonly string[] AVAILABLE_CULTURES = new string[] { "en", "es" };

        /// <summary>Sets the language of every localization table.</summary>
        public static void Init(string language)
        {
            string lang = string.IsNullOrEmpty(language) ? GetClientLanguage.ToUse() : language;
            mLanguage = lang;
            Codice.Client.BaseCommands.BaseCommandsLocalization.SetLanguage(lang);
            CmHelpLocalization.SetLanguage(lang);
            CommonTypesLocalization.SetLanguage(lang);
            Codice.CM.ConfigureHelper.ConfigureHelperLocalization.SetLanguage(lang);
            mTable.SetLanguage(lang);
        }

        public static string GetLanguage()
        {
            return mLanguage ?? GetClientLanguage.ToUse();
        }

        public static string[] GetAvailableCultures()
        {
            return (string[])AVAILABLE_CULTURES.Clone();
        }

        /// <summary>The culture id of a culture name ("en-US" gives "en").</summary>
        public static string GetCultureId(string culture)
        {
            if (string.IsNullOrEmpty(culture))
                return LocalizationFiles.DEFAULT_CULTURE;
            int dash = culture.IndexOfAny(new char[] { '-', '_' });
            return dash > 0 ? culture.Substring(0, dash) : culture;
        }

        /// <summary>
        /// A message that is an exception key ("ISNOT_WK" or "KEY|arg1|arg2") is looked up in the
        /// "exceptions" table; any other text comes back unchanged.
        /// </summary>
        public static string GetCorrectExceptionMessage(string message)
        {
            if (string.IsNullOrEmpty(message))
                return message;

            string[] parts = message.Split('|');
            string text = mTable.TryGet(parts[0]);
            if (text == null)
                return message;

            object[] args = parts.Skip(1).Cast<object>().ToArray();
            try
            {
                return args.Length == 0 ? text : string.Format(text, args);
            }
            catch (FormatException)
            {
                return text;
            }
        }

        static string mLanguage;
        static readonly LocalizedTable<string> mTable = new LocalizedTable<string>("exceptions");
    }
}

namespace Codice.CM.ConfigureHelper
{
    public static class ConfigureHelperLocalization
    {
        public enum Name
        {
            LanguageParamIsInvalid,
            ParameterIsMandatory,
            ServerParamIsInvalid,
            WorkingModeParamIsInvalid,
            SelectLanguage,
            InvalidLanguage,
        }

        public static void SetLanguage(string language)
        {
            mTable.SetLanguage(language);
        }

        public static string GetString(Name name)
        {
            return mTable.Get(name.ToString());
        }

        public static string GetString(Name name, params object[] args)
        {
            return mTable.Get(name.ToString(), args);
        }

        static readonly LocalizedTable<Name> mTable = new LocalizedTable<Name>("configurehelper");
    }
}
