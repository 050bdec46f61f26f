/*
 * Hands out a new SpecResolver on every call through ISpecResolverFactory.
 */
using Codice.Client.Common;

namespace Codice.Client.Api
{
    public class SpecResolverFactory : ISpecResolverFactory
    {
        public IObjectSpecResolver GetSpecResolver()
        {
            return new SpecResolver();
        }
    }
}
