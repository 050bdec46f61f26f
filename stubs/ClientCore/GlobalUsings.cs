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
