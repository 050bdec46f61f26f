using System;

namespace Codice.Client.Cm.Commands.Ls
{
    /// <summary>
    /// What an ls listing prints; the options combine.
    /// </summary>
    [Flags]
    internal enum LsPrinterOptions
    {
        None = 0,
        ShowSymLinks = 1,
        PrintRecursive = 2,
        PrintGuids = 4,
        PrintPrivates = 8,
        PrintCmPathOnly = 16
    }
}
