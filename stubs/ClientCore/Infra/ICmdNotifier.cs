// Stand-in for the vendor's client library: the notifier through which commands and their implementations report.
using System.Text;

namespace Codice.Client.Commands
{
    public interface ICmdNotifier
    {
        void NotifyMessage(string message);
        void NotifyError(string message);
        void NotifyMessageWrite(string message);
        void NotifyRawMessage(string message, params object[] rawFields);
        void NotifyRawError(string message, params object[] rawFields);
        void NotifyException(Exception exception, object obj);
        void DisplayObject(object obj);
        void SetEncoding(Encoding encoding);
    }
}
