// Stand-in for the vendor's client library: namespaces of this folder that every stand-in file sees.
global using Codice.CM.Interfaces;
global using Codice.LogWrapper;
global using Codice.Utils;
global using PlasticPipe;
