// Stand-in for the vendor's client library: the keyed exceptions (CmException, CmClientException).
namespace Codice.CM.Common
{
    /// <summary>
    /// An error named by a localization key, built as "KEY" or "KEY|arg1|arg2"; Message gives its
    /// text (Localization.GetCorrectExceptionMessage), and the key and its arguments stay
    /// available as ExceptionKey and ExceptionArgs.
    /// </summary>
    public class CmException : Exception
    {
        public enum ExceptionType
        {
            ISNOT_WK,
            INCORRECTSPEC,
            REVISION_CANT_BE_FOUND,
            LABEL_DOESNTEXIST,
            BRANCH_DOESNOTEXIST,
            CHANGESET_DOESNTEXIST,
            REPOSITORY_DOESNTEXIST,
            OBJECT_NOT_FOUND,
            PERMISSION_DENIED,
        }

        public string ExceptionKey { get; private set; }
        /// <summary>The localization key (same as ExceptionKey).</summary>
        public string KeyMessage { get { return ExceptionKey; } }
        public object[] ExceptionArgs { get; private set; }

        public CmException() : this(string.Empty) { }

        public CmException(string key)
            : base(BuildMessage(key, null))
        {
            ExceptionKey = key;
            ExceptionArgs = new object[0];
        }

        public CmException(string key, params object[] args)
            : base(BuildMessage(key, args), FindInner(args))
        {
            ExceptionKey = key;
            ExceptionArgs = args ?? new object[0];
        }

        public CmException(ExceptionType type, params object[] args)
            : this(type.ToString(), args)
        {
        }

        public CmException(string key, Exception innerException)
            : base(BuildMessage(key, null), innerException)
        {
            ExceptionKey = key;
            ExceptionArgs = new object[0];
        }

        /// <summary>The text of the key, for the callers that print Message as it is.</summary>
        public override string Message
        {
            get { return Localization.GetCorrectExceptionMessage(base.Message); }
        }

        /// <summary>"KEY" or "KEY|arg1|arg2" (inner exceptions among the args are left out).</summary>
        public static string BuildMessage(string key, object[] args)
        {
            if (args == null || args.Length == 0)
                return key ?? string.Empty;
            StringBuilder sb = new StringBuilder(key ?? string.Empty);
            foreach (object arg in args)
            {
                if (arg is Exception)
                    continue;
                sb.Append('|');
                sb.Append(arg == null ? string.Empty : arg.ToString());
            }
            return sb.ToString();
        }

        static Exception FindInner(object[] args)
        {
            if (args == null)
                return null;
            foreach (object arg in args)
            {
                if (arg is Exception)
                    return (Exception)arg;
            }
            return null;
        }
    }
}

namespace Codice.Client.Commands
{
    using Codice.CM.Common;

    /// <summary>A keyed error raised on the client side; see CmException for the message form.</summary>
    public class CmClientException : CmException
    {
        public new enum ExceptionType
        {
            MUST_BE_ON_SAME_REP,
            INCORRECTSPEC,
            INVALID_MERGESPEC,
            SWITCH_OPERATION_NOT_SUPPORTED,
            PARTIAL_SWITCH_TO_LABEL_ERROR_NOT_SUPPORTED,
            BRANCH_DOESNOTEXIST,
            ISNOT_WK,
        }

        public CmClientException() : base() { }

        public CmClientException(string key) : base(key) { }

        public CmClientException(string key, params object[] args) : base(key, args) { }

        public CmClientException(ExceptionType type, params object[] args) : base(type.ToString(), args) { }

        public CmClientException(string key, Exception innerException) : base(key, innerException) { }
    }
}
