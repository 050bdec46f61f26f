namespace Codice.Client.Cm.Commands.Ls
{
    /// <summary>
    /// How an item of an ls listing stands in the workspace.
    /// </summary>
    internal enum LsDisplayItemStatus
    {
        Private,
        Controlled,
        NotLoaded
    }
}
