// Stand-in for MaterialDesign's TimePicker (not served by NuGet): a text box that reads and
// writes the time of day of SelectedTime, in 24-hour or AM/PM form, with or without seconds.
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    public class TimePicker : TextBox
    {
        public bool Is24Hours { get; set; } = true;

        public bool WithSeconds { get; set; }

        private string Format => (Is24Hours ? "HH:mm" : "hh:mm") + (WithSeconds ? ":ss" : "") + (Is24Hours ? "" : " tt");

        /// <summary>Today at the time typed in; null when the text is no time.</summary>
        public DateTime? SelectedTime
        {
            get => DateTime.TryParse(Text, CultureInfo.CurrentCulture, DateTimeStyles.NoCurrentDateDefault, out var time)
                ? DateTime.Today + time.TimeOfDay
                : (DateTime?)null;
            set => Text = value?.ToString(Format, CultureInfo.CurrentCulture) ?? string.Empty;
        }
    }
}
