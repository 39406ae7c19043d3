using System;
using System.Globalization;

namespace Ixdalin.Ace.ManagedDialogs.Helpers
{
    public static class ACELanguageInformation
    {
        /// <summary>The date and the long time in the current culture, for example "13.12.2026 14:05:09".</summary>
        public static string GetFormattedFullDateTime(DateTime dateTime)
        {
            var format = CultureInfo.CurrentCulture.DateTimeFormat;
            return dateTime.ToString(format.ShortDatePattern + " " + format.LongTimePattern, CultureInfo.CurrentCulture);
        }
    }
}
