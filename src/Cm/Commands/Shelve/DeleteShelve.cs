using System;

using Codice.CM.Common;
using Codice.Client.Common;

namespace Codice.Client.Cm.Commands.Shelve
{
    /// <summary>
    /// Deletes a shelve of a repository. Shelves are stored as changesets with negative numbers.
    /// </summary>
    internal static class DeleteShelve
    {
        internal static void Delete(RepositoryInfo repInfo, long shelveNumber)
        {
            CM.Interfaces.IItemHandler itemHandler =
                CmConnection.Get().GetItemHandler(repInfo.Server);

            itemHandler.DeleteChangeset(repInfo.Id, -Math.Abs(shelveNumber));
        }
    }
}
