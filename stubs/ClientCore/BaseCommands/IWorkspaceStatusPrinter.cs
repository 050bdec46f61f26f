// Stand-in for the vendor's client library: the interface of the workspace status printers.
namespace Codice.Client.BaseCommands.WkStatus.Printers
{
    /// <summary>Prints the output of a status (or merge status) computation.</summary>
    public interface IWorkspaceStatusPrinter
    {
        void PrintOutput(WorkspaceStatusOutput output);
    }
}
