// Stand-in for the host program's dialog framework: the buttons a page can offer.
using System;

namespace Ixdalin.Ace.Dialog.Framework.Common
{
    [Flags]
    public enum DialogButtons
    {
        Save = 1,
        Refresh = 2,
        Print = 4,
        EmptyCur = 8
    }
}
