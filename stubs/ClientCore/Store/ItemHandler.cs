// Stand-in for the vendor's client library: the item handler of a server, answered from its store.
using System.Data;
using Codice.CM.Interfaces;

namespace Codice.Client.Common.Store
{
    /// <summary>Each area writes its members in its own file; these are not written yet.</summary>
    public partial class ItemHandler : IItemHandler
    {
        public ItemHandler(string server)
        {
            mStore = ServerStore.For(server);
        }

        public ChangesetInfo GetParentChangesetForBranch(long repId, long branchId) { throw new NotImplementedException(); }
        public Guid[] GetObjectGuids(long repId, Codice.CM.Common.Serialization.LongArray objectIds) { throw new NotImplementedException(); }
        public void ResolveRevSpec(long repId, RevSpec revSpec) { throw new NotImplementedException(); }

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
