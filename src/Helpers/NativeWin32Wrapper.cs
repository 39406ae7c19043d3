using Ixdalin.Ace.Dialog.Framework.Common;

namespace Ixdalin.Ace.ManagedDialogs.Helpers
{
    public static class NativeWin32Wrapper
    {
        /// <summary>
        /// The host button ids that IDmlHostDialog.EnableButton takes: the DialogButtons values.
        /// </summary>
        public static class WindowButtons
        {
            public const int PRINT = (int)DialogButtons.Print;
            public const int REFRESH = (int)DialogButtons.Refresh;
            public const int SAVE = (int)DialogButtons.Save;
            public const int EMPTY = (int)DialogButtons.EmptyCur;
        }
    }
}
