using System;

namespace Codice.Client.Cm
{
    /// <summary>
    /// Categories the command listing groups commands by; one bit each, so a listing can ask for
    /// several of them at once.
    /// </summary>
    [Flags]
    public enum CommandType
    {
        None = 0,
        Essential = 1,
        Additional = 2,
        Administrative = 4,
        Security = 8,
        Automation = 16,
        All = Essential | Additional | Administrative | Security | Automation
    }
}
