using System;

using Codice.CM.Common;
using Codice.Client.BaseCommands;

namespace Codice.Client.Cm.Commands.Ls
{
    internal partial class LsDisplay
    {
        void FillControlled(
            LsDisplayObject displayObject,
            LsDisplayGenericObject lsResult)
        {
            throw new NotImplementedException();
        }
    }
}
