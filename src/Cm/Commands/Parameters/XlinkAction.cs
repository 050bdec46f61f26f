namespace Codice.Client.Cm.Commands.Parameters
{
    /// <summary>
    /// What an xlink command line asks for; Invalid marks a combination of options the command
    /// does not accept.
    /// </summary>
    internal enum XlinkAction
    {
        Invalid,
        Create,
        Edit,
        CsetEdit,
        Show,
        AddRules,
        DeleteRules
    }
}
