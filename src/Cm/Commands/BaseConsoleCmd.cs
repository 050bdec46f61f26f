/*
 * Holds what the console commands share. Help text is built from three abstract strings. Messages
 * go through a replaceable console printer, and errors go to standard error. Raw fields are framed
 * by configurable separators in machine-readable mode, and comments are read from options, a file
 * or an editor. Workspaces, repositories and servers are found from paths, specs and options. Set
 * separators before calling ReadMachineReadableOptions, and read the options before printing, or
 * output stays in plain form.
 */
using System;
using System.IO;
using System.Text;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands
{
    /// <summary>
    /// Base of every console command: help texts, console output and input, machine-readable
    /// output, and the lookups of workspaces, repositories and servers the commands share.
    /// </summary>
    public abstract class BaseConsoleCmd : ICommand, ICmdNotifier
    {
        /// <summary>
        /// Subclasses supply only these three strings. GetDescription, GetUsage and GetHelp join
        /// them in that order with new lines, so usage repeats the description and help repeats
        /// both.
        /// </summary>
        protected abstract string DoGetDescription();

        protected abstract string DoGetUsage();

        protected abstract string DoGetHelp();

        public abstract int Execute(CommandLineArguments cla);

        public virtual string GetDescription(CommandLineArguments cla)
        {
            return DoGetDescription();
        }

        public virtual string GetUsage(CommandLineArguments cla)
        {
            return DoGetDescription() + Environment.NewLine + DoGetUsage();
        }

        public virtual string GetHelp(CommandLineArguments cla)
        {
            return DoGetDescription() + Environment.NewLine +
                DoGetUsage() + Environment.NewLine +
                DoGetHelp();
        }

        /// <summary>
        /// Input counts as redirected when it does not come from a person at a console; the file
        /// shell sets it because its commands must never wait for an answer.
        /// </summary>
        public static bool IsInputRedirected
        {
            // The value is static, so setting it affects every command in the process, not just
            // this instance.
            get { return mbIsInputRedirected; }
            set { mbIsInputRedirected = value; }
        }

        public static bool IsOutputRedirected
        {
            get { return Console.IsOutputRedirected; }
        }

        public IUnityOrgResolver UnityOrgResolver
        {
            // Each read fetches the resolver from the CmConnection singleton again. Nothing is
            // cached here.
            get { return CmConnection.Get().UnityOrgResolver; }
        }

        #region Notifications

        public void NotifyMessage(string message)
        {
            // mbMachineReadable stays false until ReadMachineReadableOptions sees
            // --machinereadable, so commands that never read it always print plain text.
            NotifyMessage(message, mbMachineReadable);
        }

        public void NotifyError(string message)
        {
            NotifyError(message, mbMachineReadable);
        }

        public virtual void NotifyMessage(string message, bool isMachineReadable)
        {
            // Messages pass through the console printer, so a printer that was set or copied in
            // receives them. Errors, below, bypass it and write straight to standard error.
            GetConsolePrinter().WriteLine(message);
        }

        public virtual void NotifyError(string message, bool isMachineReadable)
        {
            Console.Error.WriteLine(message);
        }

        public void NotifyMessageWrite(string message)
        {
            GetConsolePrinter().Write(message);
        }

        /// <summary>
        /// Prints the message, or in machine-readable mode its raw fields between the line and
        /// field separators.
        /// </summary>
        public virtual void NotifyRawMessage(string message, params object[] rawFields)
        {
            // With machine-readable mode on but no raw fields, the plain message is printed
            // instead.
            if (mbMachineReadable && rawFields != null && rawFields.Length > 0)
            {
                NotifyMessage(FormatRawFields(rawFields), true);
                return;
            }

            NotifyMessage(message, false);
        }

        public void NotifyRawError(string message, params object[] rawFields)
        {
            if (mbMachineReadable && rawFields != null && rawFields.Length > 0)
            {
                NotifyError(FormatRawFields(rawFields), true);
                return;
            }

            NotifyError(message, false);
        }

        public virtual void NotifyException(Exception exception, object obj)
        {
            // Both branches go through the one-argument NotifyError, so the machine-readable flag
            // still applies.
            string message = Localization.GetCorrectExceptionMessage(exception.Message);

            if (obj == null)
            {
                NotifyError(message);
                return;
            }

            // For example, obj "main" and the message "not found" give "main: not found". The text
            // comes from obj.ToString.
            NotifyError(string.Format("{0}: {1}", obj, message));
        }

        public void DisplayObject(object obj)
        {
            DoDisplayObject(obj);
        }

        public void SetEncoding(Encoding encoding)
        {
            // A null encoding leaves the console's current output encoding unchanged.
            if (encoding == null)
                return;

            Console.OutputEncoding = encoding;
        }

        protected virtual void DoDisplayObject(object obj)
        {
            // A null object prints nothing at all, not even an empty line.
            if (obj == null)
                return;

            NotifyMessage(obj.ToString());
        }

        /// <summary>
        /// With start "&lt;", field "|" and end "&gt;", the fields {12, "main"} become
        /// "&lt;12|main&gt;". With the defaults ("", " ", "") they become "12 main". A null field
        /// appends nothing but still gets its separator.
        /// </summary>
        string FormatRawFields(object[] rawFields)
        {
            StringBuilder result = new StringBuilder();
            result.Append(mStartLineSeparator);

            for (int i = 0; i < rawFields.Length; i++)
            {
                if (i > 0)
                    result.Append(mFieldSeparator);

                result.Append(rawFields[i]);
            }

            result.Append(mEndLineSeparator);
            return result.ToString();
        }

        #endregion

        #region Console

        public IConsolePrinter GetConsolePrinter()
        {
            // The printer is created on first use unless SetConsolePrinter or CopyConsolePrinter
            // supplied one earlier.
            if (mConsolePrinter == null)
                mConsolePrinter = new ConsolePrinter();

            return mConsolePrinter;
        }

        public IConsoleReader GetConsoleReader()
        {
            if (mConsoleReader == null)
                mConsoleReader = new ConsoleReader();

            return mConsoleReader;
        }

        public void SetConsolePrinter(IConsolePrinter printer)
        {
            mConsolePrinter = printer;
        }

        public void SetConsoleReader(IConsoleReader reader)
        {
            mConsoleReader = reader;
        }

        /// <summary>
        /// Makes this command write through the console of another one, as a command that delegates
        /// its work to another must.
        /// </summary>
        public void CopyConsolePrinter(BaseConsoleCmd other)
        {
            // The other command's printer instance is shared rather than copied. If it had none
            // yet, one is created on it first, so both commands then write through the same
            // object.
            mConsolePrinter = other.GetConsolePrinter();
        }

        public void CopyConsoleReader(BaseConsoleCmd other)
        {
            mConsoleReader = other.GetConsoleReader();
        }

        #endregion

        #region Machine-readable output

        /// <summary>
        /// Sets the separators a command uses unless the user gives others; call it before
        /// ReadMachineReadableOptions.
        /// </summary>
        public void SetMachineReadableSeparators(
            string startLineSeparator, string fieldSeparator, string endLineSeparator)
        {
            // These act as defaults only because ReadMachineReadableOptions overwrites just the
            // separators the user passes.
            mStartLineSeparator = startLineSeparator;
            mFieldSeparator = fieldSeparator;
            mEndLineSeparator = endLineSeparator;
        }

        public void ReadMachineReadableOptions(CommandLineArguments cla)
        {
            // The separator options are read only when --machinereadable is present. Without it,
            // any separators given are ignored.
            mbMachineReadable = cla.ContainsOption(MACHINE_READABLE_OPTION);

            if (!mbMachineReadable)
                return;

            string value;
            if (cla.TryGetOption(START_LINE_SEPARATOR_OPTION, out value))
                mStartLineSeparator = UnescapeSeparator(value);

            if (cla.TryGetOption(END_LINE_SEPARATOR_OPTION, out value))
                mEndLineSeparator = UnescapeSeparator(value);

            if (cla.TryGetOption(FIELD_SEPARATOR_OPTION, out value))
                mFieldSeparator = UnescapeSeparator(value);
        }

        /// <summary>
        /// Separators given on the command line may spell a tab or a line break as \t, \n or \r.
        /// </summary>
        static string UnescapeSeparator(string value)
        {
            // A string with no backslash, as well as a null or empty one, is returned as it is.
            if (string.IsNullOrEmpty(value) || value.IndexOf('\\') < 0)
                return value;

            StringBuilder result = new StringBuilder();

            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];

                // A backslash at the very end has nothing to escape, so it is kept literally.
                if (c != '\\' || i == value.Length - 1)
                {
                    result.Append(c);
                    continue;
                }

                char next = value[i + 1];
                switch (next)
                {
                    case 't':
                        result.Append('\t');
                        break;
                    case 'n':
                        result.Append('\n');
                        break;
                    case 'r':
                        result.Append('\r');
                        break;
                    case '\\':
                        result.Append('\\');
                        break;
                    // An unknown escape keeps both characters, so "\x" stays "\x". "\\" becomes
                    // one backslash.
                    default:
                        result.Append(c);
                        result.Append(next);
                        break;
                }

                // This skips the character just handled. For example, "\t;" gives a tab followed
                // by ";".
                i++;
            }

            return result.ToString();
        }

        /// <summary>
        /// Null unless --xml is given; --xml=file writes to that file, and --encoding chooses the
        /// encoding of the output.
        /// </summary>
        public XmlOutputConfig GetXmlOutputConfig(CommandLineArguments cla)
        {
            if (!cla.ContainsOption("--xml"))
                return null;

            // A missing or empty --encoding leaves the encoding null for XmlOutputConfig. Any
            // other name goes to XmlOutputSerializer.GetEncoding.
            string encodingName = cla["--encoding"];

            Encoding encoding = string.IsNullOrEmpty(encodingName) ?
                null :
                XmlOutputSerializer.GetEncoding(encodingName);

            return new XmlOutputConfig(cla["--xml"], encoding);
        }

        #endregion

        public IBaseCommands BuildBaseCommands()
        {
            // The notifier is set to this command, so the base commands report through its printer
            // and error output.
            IBaseCommands result = new BaseCommandsImpl();
            result.SetNotifier(this);
            return result;
        }

        /// <summary>
        /// The comment comes from -c/--comment, or from the file --commentsfile names; with none of
        /// them an interactive command lets the user write it in the editor PLASTICEDITOR names.
        /// </summary>
        public string GetComment(CommandLineArguments cla)
        {
            // -c is looked at before --comment. Any non-null value returns at once, even an empty
            // one, so --commentsfile is then not read.
            string comment = cla["-c"];

            if (comment == null)
                comment = cla["--comment"];

            if (comment != null)
                return comment;

            string commentsFile = cla["--commentsfile"];

            if (!string.IsNullOrEmpty(commentsFile))
            {
                // A named file that does not exist is an error, not a reason to fall back to the
                // editor.
                if (!File.Exists(commentsFile))
                    throw new CmClientException("FILE_NOT_FOUND", commentsFile);

                return File.ReadAllText(commentsFile);
            }

            // With redirected input the result is null instead of opening the editor, so a command
            // run without a console never waits.
            if (IsInputRedirected)
                return null;

            return new CommentEditor(this).CreateComment();
        }

        #region Workspaces, repositories and servers

        public static WorkspaceInfo GetCurrentWorkspace(bool bThrowIfNotFound = true)
        {
            // By default a current directory outside any workspace throws ISNOT_WK. Pass false to
            // get null instead.
            return FindWorkspaceFromPath(CurrentDirectory.Get(), bThrowIfNotFound);
        }

        /// <summary>
        /// The repository the current directory is loaded from; null outside a workspace.
        /// </summary>
        public static RepositoryInfo GetCurrentRepository()
        {
            return GetRepositoryFromPath(CurrentDirectory.Get());
        }

        public WorkspaceInfo GetWorkspaceFromPath(string path)
        {
            return GetWorkspaceFromPath(path, true);
        }

        public WorkspaceInfo GetWorkspaceFromPath(string path, bool bThrowIfNotFound)
        {
            return FindWorkspaceFromPath(path, bThrowIfNotFound);
        }

        /// <summary>
        /// The repository a path is loaded from; null when the path is not in a workspace.
        /// </summary>
        public static RepositoryInfo GetRepositoryFromPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;

            string fullPath = Path.GetFullPath(path);

            // The workspace is checked first without throwing, so a path outside a workspace gives
            // null rather than reaching the tree handler.
            if (FindWorkspaceFromPath(fullPath, false) == null)
                return null;

            return CmConnection.Get().GetWorkspaceTreeHandler().GetRepositoryFromPath(fullPath);
        }

        /// <summary>
        /// The argument is a workspace spec (wk:name or wk:name@machine) or a path inside a
        /// workspace; null, after telling the user, when it names no workspace.
        /// </summary>
        public WorkspaceInfo GetWorkspaceFromArgument(
            IWorkspaceHandler wkHandler, string pathOrWkSpec)
        {
            // An empty argument falls back to the current directory and is then treated as a path.
            if (string.IsNullOrEmpty(pathOrWkSpec))
                pathOrWkSpec = CurrentDirectory.Get();

            WorkspaceInfo result;

            // Only an argument starting with the exact text "wk:" is taken as a spec, and the
            // match is case-sensitive. Anything else is resolved to a full path.
            if (pathOrWkSpec.StartsWith(WORKSPACE_SPEC_PREFIX))
                result = GetWorkspaceFromSpec(wkHandler, pathOrWkSpec);
            else
                result = wkHandler.GetWorkspaceFromPath(Path.GetFullPath(pathOrWkSpec));

            if (result == null)
            {
                // On failure the user is told and null is returned; nothing is thrown. The key and
                // the argument are joined with "|" before localization.
                NotifyError(Localization.GetCorrectExceptionMessage(
                    (pathOrWkSpec.StartsWith(WORKSPACE_SPEC_PREFIX) ? "WK_NOT_FOUND|" : "ISNOT_WK|") + pathOrWkSpec));
            }

            return result;
        }

        /// <summary>
        /// The workspace named by --workspace (-wk, --wk), or the current directory.
        /// </summary>
        public string GetWorkspacePath(CommandLineArguments cla)
        {
            // Options are tried in the order of WORKSPACE_OPTIONS, and the first non-empty one
            // wins. Its value is made absolute.
            foreach (string option in WORKSPACE_OPTIONS)
            {
                string value = cla[option];

                if (!string.IsNullOrEmpty(value))
                    return Path.GetFullPath(value);
            }

            return CurrentDirectory.Get();
        }

        /// <summary>
        /// The server the user gave, resolved; without one, the server of the current workspace's
        /// repository, or else the one in the client configuration.
        /// </summary>
        public string GetServerNameOrDefault(string server, IUnityOrgResolver unityOrgResolver)
        {
            // Precedence: a server the user gave, resolved; then the server of the current
            // repository; then the workspace server from the client configuration.
            if (!string.IsNullOrEmpty(server))
                return ResolveServer.FromUserInput(server, unityOrgResolver);

            string workspaceServer;
            if (TryGetRepServerFromWorkspace(out workspaceServer))
                return workspaceServer;

            return ClientConfig.Get().GetWorkspaceServer();
        }

        public static bool TryGetRepServerFromWorkspace(out string server)
        {
            server = null;

            RepositoryInfo repInfo = GetCurrentRepository();

            // A repository whose Server is empty counts the same as no repository.
            if (repInfo == null || string.IsNullOrEmpty(repInfo.Server))
                return false;

            server = repInfo.Server;
            return true;
        }

        static WorkspaceInfo FindWorkspaceFromPath(string path, bool bThrowIfNotFound)
        {
            WorkspaceInfo result = null;

            if (!string.IsNullOrEmpty(path))
            {
                result = CmConnection.Get().GetWorkspaceHandler().
                    GetWorkspaceFromPath(Path.GetFullPath(path));
            }

            // A null or empty path never finds a workspace, so it throws too when bThrowIfNotFound
            // is set.
            if (result == null && bThrowIfNotFound)
                throw new CmException("ISNOT_WK", path);

            return result;
        }

        static WorkspaceInfo GetWorkspaceFromSpec(IWorkspaceHandler wkHandler, string wkSpec)
        {
            // For "wk:dev@host1" the name is "dev" and the machine is "host1". The last "@"
            // splits, so "wk:a@b@c" gives name "a@b" and machine "c". Without "@" no machine is
            // checked.
            string name = wkSpec.Substring(WORKSPACE_SPEC_PREFIX.Length);
            string machine = null;

            int atIndex = name.LastIndexOf('@');
            if (atIndex >= 0)
            {
                machine = name.Substring(atIndex + 1);
                name = name.Substring(0, atIndex);
            }

            WorkspaceInfo result = wkHandler.GetWorkspaceFromName(name);

            if (result == null || string.IsNullOrEmpty(machine))
                return result;

            // The machine name is compared ignoring case. A workspace found by name on another
            // machine counts as not found.
            if (!string.Equals(result.ClientMachine, machine, StringComparison.OrdinalIgnoreCase))
                return null;

            return result;
        }

        #endregion

        /// <summary>
        /// Defaults: no start or end separator, and one space between fields.
        /// </summary>
        protected bool mbMachineReadable;
        protected string mStartLineSeparator = string.Empty;
        protected string mEndLineSeparator = string.Empty;
        protected string mFieldSeparator = " ";

        IConsolePrinter mConsolePrinter;
        IConsoleReader mConsoleReader;

        /// <summary>
        /// Read once, when the class is first used. It then changes only through the
        /// IsInputRedirected setter.
        /// </summary>
        static bool mbIsInputRedirected = Console.IsInputRedirected;

        const string MACHINE_READABLE_OPTION = "--machinereadable";
        const string START_LINE_SEPARATOR_OPTION = "--startlineseparator";
        const string END_LINE_SEPARATOR_OPTION = "--endlineseparator";
        const string FIELD_SEPARATOR_OPTION = "--fieldseparator";

        const string WORKSPACE_SPEC_PREFIX = "wk:";

        /// <summary>
        /// The order sets the precedence used by GetWorkspacePath.
        /// </summary>
        static readonly string[] WORKSPACE_OPTIONS = { "--workspace", "-wk", "--wk" };
    }
}
