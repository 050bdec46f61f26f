// Stand-in for the vendor's client library: configuration namespace used by the cloaked-item filters of this folder.
global using Codice.Client.BaseCommands.Config;
