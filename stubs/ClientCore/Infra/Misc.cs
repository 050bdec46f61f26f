// Stand-in for the vendor's client library: small helpers (console reader/printer, XML output, threading, parsing, edition, attributes).
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Codice.Client.BaseCommands.Config;

namespace Codice.Client.Common
{
    public interface IConsolePrinter
    {
        void Write(string text);
        void WriteLine(string text);
    }

    public interface IConsoleReader
    {
        string ReadLine();
    }

    public class ConsolePrinter : IConsolePrinter
    {
        public void Write(string text) { Console.Write(text); }
        public void WriteLine(string text) { Console.WriteLine(text); }
    }

    public class ConsoleReader : IConsoleReader
    {
        public string ReadLine() { return Console.ReadLine(); }
    }

    /// <summary>Runs work on a worker thread, calling progress every interval until it ends, then finished.</summary>
    public class CmThreadWaiter
    {
        public CmThreadWaiter() : this(500) { }

        public CmThreadWaiter(int progressIntervalMs)
        {
            mInterval = progressIntervalMs;
        }

        public Exception Exception { get { return mException; } }

        public void Execute(Action work, Action finished, Action progress)
        {
            mException = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    work();
                }
                catch (Exception ex)
                {
                    mException = ex;
                }
            });
            thread.IsBackground = true;
            thread.Start();

            while (!thread.Join(mInterval))
            {
                if (progress != null)
                    progress();
            }

            if (finished != null)
                finished();
            else if (mException != null)
                throw mException;
        }

        readonly int mInterval;
        volatile Exception mException;
    }

    public static class CmAssert
    {
        public static void AssertTrue(bool condition)
        {
            AssertTrue(condition, "Assertion failed");
        }

        public static void AssertTrue(bool condition, string message)
        {
            if (!condition)
                throw new InvalidOperationException(message);
        }

        public static void AssertAreEqual(object expected, object actual, string message)
        {
            if (!object.Equals(expected, actual))
                throw new InvalidOperationException(
                    string.Format("{0}: expected {1}, got {2}", message, expected, actual));
        }
    }

    public static class EnumNet35
    {
        public static bool TryParse<T>(string value, bool ignoreCase, out T result) where T : struct
        {
            result = default(T);
            if (string.IsNullOrEmpty(value))
                return false;
            T parsed;
            if (!Enum.TryParse(value, ignoreCase, out parsed) || !Enum.IsDefined(typeof(T), parsed))
                return false;
            result = parsed;
            return true;
        }
    }

    public static class GuidNet35
    {
        public static bool TryParse(string value, out Guid result)
        {
            return Guid.TryParse(value, out result);
        }
    }

    public static class EncodingManager
    {
        /// <summary>The encoding named by text ("utf-8", "ascii", a code page number...); null for none or unknown.</summary>
        public static Encoding GetEncodingFromType(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            try
            {
                int codePage;
                if (int.TryParse(text, out codePage))
                    return Encoding.GetEncoding(codePage);
                string name = text.ToLowerInvariant().Replace("_", "-");
                if (name == "utf8") name = "utf-8";
                if (name == "unicode" || name == "utf16") name = "utf-16";
                if (name == "utf32") name = "utf-32";
                if (name == "none") return null;
                return Encoding.GetEncoding(name);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }

    /// <summary>Server names: "host:port", "ssl://host:port", "local".</summary>
    public static class ResolveServer
    {
        /// <summary>The server string for what the user typed (trimmed; organization aliases are resolved by resolver).</summary>
        public static string FromUserInput(string userInput, IUnityOrgResolver resolver)
        {
            if (userInput == null)
                return null;
            string input = userInput.Trim();
            string resolved;
            if (resolver != null && resolver.TryResolve(input, out resolved) && !string.IsNullOrEmpty(resolved))
                return resolved;
            return input;
        }

        public static string ToDisplayString(string server)
        {
            return server ?? string.Empty;
        }
    }

    /// <summary>Compares server names.</summary>
    public class ServerLocator
    {
        public static ServerLocator Get()
        {
            return mInstance;
        }

        public bool AreSameServer(string server1, string server2)
        {
            return string.Equals(Normalize(server1), Normalize(server2), StringComparison.OrdinalIgnoreCase);
        }

        static string Normalize(string server)
        {
            if (server == null)
                return null;
            string s = server.Trim();
            int proto = s.IndexOf("://", StringComparison.Ordinal);
            if (proto >= 0)
                s = s.Substring(proto + 3);
            if (s.StartsWith("127.0.0.1:") || s.StartsWith("localhost:"))
                s = "localhost" + s.Substring(s.IndexOf(':'));
            return s;
        }

        static readonly ServerLocator mInstance = new ServerLocator();
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class TestFriendlyClassAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class CommandClassAttribute : Attribute { }

    public class AssemblyResolver
    {
        public static void Enabled() { }
    }
}

namespace Codice.Client.Commands
{
    /// <summary>Where a command's XML output goes: a file, or the console when FileName is null.</summary>
    public class XmlOutputConfig
    {
        public XmlOutputConfig() { }

        public XmlOutputConfig(string fileName, Encoding encoding)
        {
            FileName = string.IsNullOrEmpty(fileName) ? null : fileName;
            Encoding = encoding;
        }

        public string FileName { get; set; }
        public Encoding Encoding { get; set; }
    }
}

namespace Codice.Client.BaseCommands
{
    public enum CommandStatus
    {
        CommandSuccess = 0,
        CommandFailed = 1,
    }

    public static class XmlOutputSerializer
    {
        public static bool IsXmlOutput(Codice.Client.Commands.XmlOutputConfig config)
        {
            return config != null;
        }

        public static void Serialize(Codice.Client.Commands.XmlOutputConfig config, object obj)
        {
            Serialize(config, obj, null);
        }

        /// <summary>Writes obj as XML (root element rootName when given) to the configured file or to stdout.</summary>
        public static void Serialize(Codice.Client.Commands.XmlOutputConfig config, object obj, string rootName)
        {
            if (obj == null)
                return;

            Encoding encoding = (config != null ? config.Encoding : null) ?? new UTF8Encoding(false);
            XmlSerializer serializer = string.IsNullOrEmpty(rootName)
                ? new XmlSerializer(obj.GetType())
                : new XmlSerializer(obj.GetType(), new XmlRootAttribute(rootName));
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add(string.Empty, string.Empty);
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true, Encoding = encoding };

            if (config != null && config.FileName != null)
            {
                using (XmlWriter writer = XmlWriter.Create(config.FileName, settings))
                    serializer.Serialize(writer, obj, ns);
                return;
            }

            using (MemoryStream ms = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(ms, settings))
                    serializer.Serialize(writer, obj, ns);
                Console.WriteLine(encoding.GetString(ms.ToArray()).TrimStart('\uFEFF'));
            }
        }

        public static string DateToString(DateTime date)
        {
            return date.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss", System.Globalization.CultureInfo.InvariantCulture);
        }

        public static Encoding GetEncoding(string name)
        {
            return Codice.Client.Common.EncodingManager.GetEncodingFromType(name) ?? new UTF8Encoding(false);
        }
    }

    /// <summary>Thresholds of workspace-status work past which a hint is printed.</summary>
    public static class PerformanceThreshold
    {
        public enum StatusThreshold
        {
            None,
            TooManyChanges,
            TooSlow,
        }

        /// <summary>
        /// This stub ignores statusResult and always returns None, so it never reports
        /// TooManyChanges or TooSlow.
        /// </summary>
        public static StatusThreshold GetPerformanceThresholdForStatus(object statusResult)
        {
            return StatusThreshold.None;
        }
    }

    /// <summary>The edition of the stand-in: no optional capability.</summary>
    public enum EnumEditionCapabilities
    {
        None = 0,
        SetSelector,
        Gluon,
        Replication,
    }

    public class EditionManager
    {
        public static EditionManager Get()
        {
            return mInstance;
        }

        /// <summary>
        /// This stub ignores the capability it is asked about and always answers false.
        /// </summary>
        public bool CheckCapability(EnumEditionCapabilities capability)
        {
            return false;
        }

        static readonly EditionManager mInstance = new EditionManager();
    }
}

namespace Codice.Client.IssueTracker
{
    public enum ExtensionWorkingMode
    {
        Off,
        TaskOnBranch,
        TaskOnChangeset,
    }

    /// <summary>An issue-tracker link of a workspace.</summary>
    public class IssueTrackerExtension
    {
        public string AttributePrefix { get; set; }
        public ExtensionWorkingMode WorkingMode { get; set; }

        public ExtensionWorkingMode GetWorkingMode()
        {
            return WorkingMode;
        }
    }

    public static class IssueTrackerExtensionCache
    {
        /// <summary>
        /// The issue tracker configured in "issuetracker.conf" ("mode=TaskOnBranch", "prefix=task"
        /// lines), in the workspace or else in the config folder; null when there is none.
        /// </summary>
        public static IssueTrackerExtension GetIssueTracker(GlobalConfig globalConfig, string wkPath)
        {
            string path = System.IO.Path.Combine(wkPath, CONF_FILE);

            if (!System.IO.File.Exists(path))
                path = globalConfig.GetConfigFilePath(CONF_FILE);

            if (path == null)
                return null;

            Dictionary<string, string> values = System.IO.File.ReadAllLines(path)
                .Select(line => line.Split('=', 2))
                .Where(parts => parts.Length == 2)
                .ToDictionary(parts => parts[0].Trim(), parts => parts[1].Trim());

            string mode;
            string prefix;
            values.TryGetValue("mode", out mode);
            values.TryGetValue("prefix", out prefix);

            return new IssueTrackerExtension
            {
                WorkingMode = (ExtensionWorkingMode)Enum.Parse(typeof(ExtensionWorkingMode), mode ?? "Off", true),
                AttributePrefix = prefix ?? string.Empty,
            };
        }

        const string CONF_FILE = "issuetracker.conf";
    }
}

namespace Codice.CM.Common
{
    public static class StringResources
    {
        public const string Restore_ShelveIsInDifferentRepository = "Restore_ShelveIsInDifferentRepository";
    }
}
