// Stand-in for the vendor's client library: the triggers of a server, kept in its folder, and running them with /bin/sh.
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Codice.Client.Common.Store
{
    public partial class ServerStore
    {
        public List<TriggerInfo> LoadTriggers()
        {
            return JsonStore.Read<List<TriggerInfo>>(Path.Combine(mFolder, "triggers.json")) ?? new List<TriggerInfo>();
        }

        public void SaveTriggers(List<TriggerInfo> triggers)
        {
            JsonStore.Write(Path.Combine(mFolder, "triggers.json"),
                triggers.OrderBy(t => t.Type).ThenBy(t => t.EventType).ThenBy(t => t.Position).ToList());
        }
    }

    public class TriggerHandler : ITriggerHandler
    {
        public TriggerHandler(string server)
        {
            mServer = server;
        }

        public TriggerInfo GetTrigger(EnumTriggerType type, EnumTriggerEventType eventType, int position)
        {
            TriggerInfo stored = ServerStore.For(mServer).LoadTriggers().FirstOrDefault(
                t => t.Type == type && t.EventType == eventType && t.Position == position);

            if (stored == null)
                return null;

            return new ReadTrigger
            {
                ReadPosition = position,
                Position = position,
                Name = stored.Name,
                Path = stored.Path,
                Owner = stored.Owner,
                Filter = stored.Filter,
                Type = type,
                EventType = eventType,
            };
        }

        /// <summary>A trigger as read, remembering the position it was stored at.</summary>
        internal class ReadTrigger : TriggerInfo
        {
            internal int ReadPosition;
        }

        readonly string mServer;
    }

    /// <summary>
    /// Runs the triggers of a type and event in position order, each as "/bin/sh -c script" with
    /// the given environment added to its own. A before-trigger that exits with a non-zero code
    /// stops the operation (RunBefore throws); an after-trigger failure is returned for the caller
    /// to report (e.g. as AfterTriggerException), once every after-trigger has run.
    /// </summary>
    public static class TriggerRunner
    {
        public static void RunBefore(string server, EnumTriggerType type, IDictionary<string, string> environment)
        {
            Exception failure = Run(server, type, EnumTriggerEventType.before, environment, true);

            if (failure != null)
                throw failure;
        }

        public static Exception RunAfter(string server, EnumTriggerType type, IDictionary<string, string> environment)
        {
            return Run(server, type, EnumTriggerEventType.after, environment, false);
        }

        /// <summary>
        /// Runs the operation between the before- and after-triggers of type, which get the environment given
        /// as name, value pairs; an after-trigger failure is reported to the notifier, or to standard error.
        /// </summary>
        public static T Around<T>(string server, EnumTriggerType type, Func<T> operation, ICmdNotifier notifier,
            params string[] environment)
        {
            Dictionary<string, string> variables = new Dictionary<string, string>();
            for (int i = 0; i < environment.Length; i += 2)
                variables[environment[i]] = environment[i + 1];

            RunBefore(server, type, variables);
            T result = operation();
            Report(RunAfter(server, type, variables), notifier);
            return result;
        }

        /// <summary>The server of the workspace holding the first path; null outside a workspace (no triggers run).</summary>
        public static string ServerOf(string[] paths)
        {
            WorkspaceInfo wkInfo = paths.Length == 0 ? null : WorkspaceStore.FindByPath(paths[0]);
            return wkInfo == null ? null : WorkspaceStore.Load(wkInfo).Server;
        }

        /// <summary>CM_ITEMS: the paths, one a line.</summary>
        public static Dictionary<string, string> Items(IEnumerable<string> paths)
        {
            return new Dictionary<string, string> { { "CM_ITEMS", string.Join("\n", paths) } };
        }

        public static void Report(Exception failure, ICmdNotifier notifier)
        {
            if (failure == null)
                return;

            if (notifier != null)
                notifier.NotifyError(Localization.GetCorrectExceptionMessage(failure.Message));
            else
                Console.Error.WriteLine(Localization.GetCorrectExceptionMessage(failure.Message));
        }

        /// <summary>
        /// A trigger with a filter runs only when one of its objects matches it (* and ? as wildcards): the
        /// items (CM_ITEMS), else the branch, label, repository or workspace name.
        /// </summary>
        static bool Matches(string filter, IDictionary<string, string> environment)
        {
            string key = new[] { "CM_ITEMS", "CM_BRANCH_NAME", "CM_LABEL_NAME", "CM_REPOSITORY_NAME", "CM_WORKSPACE_NAME" }
                .FirstOrDefault(environment.ContainsKey);
            if (string.IsNullOrEmpty(filter) || key == null)
                return true;

            Regex pattern = CommandLineArguments.WildcardToRegex(filter);
            return environment[key].Split('\n').Any(o => pattern.IsMatch(o));
        }

        static Exception Run(string server, EnumTriggerType type, EnumTriggerEventType eventType,
            IDictionary<string, string> environment, bool bStopOnFailure)
        {
            Exception result = null;
            if (server == null)
                return result;

            foreach (TriggerInfo trigger in ServerStore.For(server).LoadTriggers()
                .Where(t => t.Type == type && t.EventType == eventType && Matches(t.Filter, environment)).OrderBy(t => t.Position))
            {
                ProcessStartInfo info = new ProcessStartInfo("/bin/sh")
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                info.ArgumentList.Add("-c");
                info.ArgumentList.Add(trigger.Path);
                info.Environment["CM_SERVER"] = server;
                info.Environment["CM_USER"] = UserInfo.Get().GetCurrentUserName();
                info.Environment["CM_TRIGGER_TYPE"] = TriggerTypeParser.ToString(type, eventType);
                foreach (KeyValuePair<string, string> variable in environment)
                    info.Environment[variable.Key] = variable.Value;

                using (Process process = Process.Start(info))
                {
                    Task<string> error = process.StandardError.ReadToEndAsync();
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();

                    if (process.ExitCode == 0)
                        continue;

                    result = new CmException("TRIGGER_FAILED", trigger.Name,
                        TriggerTypeParser.ToString(type, eventType), (output + error.Result).Trim());
                }

                if (bStopOnFailure)
                    break;
            }

            return result;
        }
    }
}

namespace Codice.Client.Common
{
    public partial class CmConnection
    {
        public ITriggerHandler GetTriggerHandler(string server)
        {
            return new TriggerHandler(server);
        }
    }

    /// <summary>Changes to the triggers of a server.</summary>
    public static class Trigger
    {
        /// <summary>Adds the trigger; with no position (0) it goes after the others of its type.</summary>
        public static void Create(TriggerInfo trigger, string server)
        {
            ServerStore store = ServerStore.For(server);
            List<TriggerInfo> triggers = store.LoadTriggers();
            List<TriggerInfo> sameType = triggers
                .Where(t => t.Type == trigger.Type && t.EventType == trigger.EventType).ToList();

            if (trigger.Position == 0)
                trigger.Position = sameType.Select(t => t.Position).DefaultIfEmpty(0).Max() + 1;
            else
                CheckFreePosition(sameType, trigger.Position);

            trigger.Owner = UserInfo.Get().GetCurrentSEID();
            triggers.Add(trigger);
            store.SaveTriggers(triggers);
        }

        /// <summary>Stores the changed fields of a trigger read through the trigger handler.</summary>
        public static void Edit(TriggerInfo trigger, string server)
        {
            ServerStore store = ServerStore.For(server);
            List<TriggerInfo> triggers = store.LoadTriggers();
            TriggerInfo stored = triggers.First(t => t.Type == trigger.Type && t.EventType == trigger.EventType
                && t.Position == ((TriggerHandler.ReadTrigger)trigger).ReadPosition);

            triggers.Remove(stored);
            CheckFreePosition(triggers.Where(t => t.Type == trigger.Type && t.EventType == trigger.EventType),
                trigger.Position);
            stored.Name = trigger.Name;
            stored.Path = trigger.Path;
            stored.Filter = trigger.Filter;
            stored.Position = trigger.Position;
            triggers.Add(stored);
            store.SaveTriggers(triggers);
        }

        public static void Delete(EnumTriggerType type, EnumTriggerEventType eventType, int position, string server)
        {
            ServerStore store = ServerStore.For(server);
            List<TriggerInfo> triggers = store.LoadTriggers();

            if (triggers.RemoveAll(t => t.Type == type && t.EventType == eventType && t.Position == position) == 0)
                throw new CmException("TRIGGER_NOT_EXISTS");

            store.SaveTriggers(triggers);
        }

        static void CheckFreePosition(IEnumerable<TriggerInfo> sameType, int position)
        {
            if (sameType.Any(t => t.Position == position))
                throw new CmException("TRIGGER_POSITION_IN_USE", position);
        }
    }
}

namespace Codice.Client.BaseCommands
{
    public partial class BaseCommandsImpl
    {
        public TriggerInfo[] QueryTrigger(string server)
        {
            return ServerStore.For(server).LoadTriggers().ToArray();
        }

        public TriggerInfo[] QueryTrigger(EnumTriggerType type, EnumTriggerEventType eventType, string server)
        {
            return ServerStore.For(server).LoadTriggers()
                .Where(t => t.Type == type && t.EventType == eventType).ToArray();
        }
    }
}
