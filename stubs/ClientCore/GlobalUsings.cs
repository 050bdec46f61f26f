// Stand-in for the vendor's client libraries: every stand-in file sees the stand-in's main namespaces.
global using System;
global using System.Collections;
global using System.Collections.Generic;
global using System.Linq;
global using System.Text;
global using Codice.CM.Common;
global using Codice.Client.Common;
global using Codice.Client.Commands;
global using Codice.Client.BaseCommands;
global using Codice.CM.Common.FileSystem;
global using Codice.Client.BaseCommands.Find;
global using Codice.CM.Common.AttributeChecker;
global using Codice.Client.BaseCommands.Unix;
global using Codice.Client.Common.Mount;
global using Codice.Client.BaseCommands.CheckIn.Progress;
global using Codice.Client.BaseCommands.Irep;
global using Codice.Client.BaseCommands.BranchExplorer;
