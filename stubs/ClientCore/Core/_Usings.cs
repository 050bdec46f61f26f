// Stand-in for the vendor's client library: namespaces of the core stand-ins made visible to the whole stand-in.
global using Codice.CM.Common.Tree;
global using Codice.CM.Common.Purge;
global using Codice.CM.Common.Info;
global using Codice.Client.Commands.Tree;
global using Codice.Client.Commands.WkTree;
global using Codice.Client.BaseCommands.Acl;
global using Codice.Client.BaseCommands.Download;
global using Codice.Client.BaseCommands.Log;
global using Codice.Client.Common.Specs.Generators;
