using Codice.Client.Common;

namespace Codice.Client.Cm
{
    /// <summary>
    /// A command the command line can run: its texts for help and usage, and its execution.
    /// </summary>
    public interface ICommand
    {
        int Execute(CommandLineArguments cla);

        string GetDescription(CommandLineArguments cla);

        string GetUsage(CommandLineArguments cla);

        string GetHelp(CommandLineArguments cla);
    }
}
