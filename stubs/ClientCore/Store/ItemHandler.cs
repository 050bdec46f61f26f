// Stand-in for the vendor's client library: the item handler of a server, answered from its store.
using System.Data;
using Codice.CM.Interfaces;

namespace Codice.Client.Common.Store
{
    /// <summary>Each area writes its members in its own file.</summary>
    public partial class ItemHandler : IItemHandler
    {
        public ItemHandler(string server)
        {
            mStore = ServerStore.For(server);
        }


        readonly ServerStore mStore;
    }
}

namespace Codice.Client.Common
{
    public partial class CmConnection
    {
        public Codice.CM.Interfaces.IItemHandler GetItemHandler(string server)
        {
            return new ItemHandler(server);
        }
    }
}
