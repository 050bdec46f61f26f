/*
 * Hands out a new BranchResolver on every call through IBranchResolverFactory.
 */
using Codice.Client.Common;

namespace Codice.Client.Api
{
    internal class BranchResolverFactory : IBranchResolverFactory
    {
        public IBranchResolver GetBranchResolver()
        {
            return new BranchResolver();
        }
    }
}
