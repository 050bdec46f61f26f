// Stand-in for the vendor's client library: namespaces of the status stand-ins made visible to the whole stand-in.
global using Codice.CM.Common.Selectors;
global using Codice.CM.WorkspaceServer;
global using Codice.CM.WorkspaceServer.DataStore.ChangeList;
global using Codice.Client.Commands.CheckIn;
global using Codice.Client.Commands.WkTree;
global using Codice.Client.BaseCommands.Changelist;
global using Codice.Client.BaseCommands.SearchChanges;
global using Codice.Client.BaseCommands.WkStatus.Printers;
global using Codice.Client.BaseCommands.UndoCmdImpl;
global using Codice.Client.GameUI.Checkin;
global using Codice.Client.GameUI.Update;
global using Codice.Client.Commands.Filter;
global using Codice.Client.BaseCommands.Update;
global using Codice.Client.BaseCommands.Check;
global using Codice.CM.Common.Checkin.Partial;
