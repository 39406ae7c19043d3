/*
 * Hosts an event list and a collapsible filter panel inside a host dialog, and keeps the dialog's
 * Print, Refresh, Save and Empty buttons in step with the list. Initialize builds the view model
 * and hands it the filter control. It waits for the view model's setup to finish, then listens for
 * changes in the refresh command's availability so the buttons are updated. Refresh, Print, Save
 * and EmptyCur all act on whatever view model is the current DataContext. Terminate cancels
 * running work, disposes the view model and clears the DataContext. The collapse button animates
 * the filter area between its loaded height and a height just tall enough for the button.
 */
namespace Ixdalin.Ace.ManagedDialogs.EventViewer.Views
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using Ixdalin.Ace.Dialog.Framework.Interfaces;
    using Ixdalin.Ace.ManagedDialogs.Common;
    using Ixdalin.Ace.ManagedDialogs.EventViewer.ViewModels;
    using Ixdalin.Ace.ManagedDialogs.Helpers;
    using log4net;

    public partial class EventViewerControl : UserControl
    {
        /// <summary>
        /// Shared by every instance; Print and Save log only the exception message through it.
        /// </summary>
        private static readonly DialogLogger _dialogLogger = new DialogLogger(LogManager.GetLogger(typeof(EventViewerControl)));

        /// <summary>
        /// Expanded height of the filter area, taken when it loads; it is the start or end value of
        /// the height animation.
        /// </summary>
        private double _unexpandedHeight;
        /// <summary>
        /// Set by Initialize; EnableCommandButtons and Refresh read it, so they rely on Initialize
        /// having run.
        /// </summary>
        private IDmlHostDialog _hostDialog;

        public EventViewerControl()
        {
            this.InitializeComponent();

            // Any view model that later becomes the DataContext, not only the one built in
            // Initialize, gets the filter control as its filter provider.
            this.DataContextChanged += this.OnDataContextChanged;
        }

        /// <summary>
        /// Returns null when the DataContext is empty or of another type; setting it raises
        /// DataContextChanged.
        /// </summary>
        private EventViewerViewModel ViewModel
        {
            get { return this.DataContext as EventViewerViewModel; }
            set { this.DataContext = value; }
        }

        public async void Initialize(IDmlHostDialog hostDialog)
        {
            if (hostDialog == null)
            {
                throw new ArgumentNullException(nameof(hostDialog));
            }

            this._hostDialog = hostDialog;

            var viewModel = new EventViewerViewModel(hostDialog) { FilterProvider = this._simpleFilterControl };
            this.ViewModel = viewModel;
            // The CanExecuteChanged subscription below is made only after initialization
            // completes, so button updates start from that point.
            await this.ViewModel.InitializationTask;

            viewModel.RefreshCommand.CanExecuteChanged += this.RefreshCommand_CanExecuteChanged;
        }

        public void Terminate()
        {
            // Running work is cancelled before the view model is disposed, and only if the cancel
            // command currently allows it.
            if (this.ViewModel != null && this.ViewModel.CancelCommand.CanExecute(null))
            {
                this.ViewModel.CancelCommand.Execute(null);
            }

            this.ViewModel?.Dispose();
            // With the DataContext null, later Refresh, Print and Save calls return without doing
            // anything.
            this.ViewModel = null;
        }

        public async void Activate()
        {
            // Reads ViewModel directly, so Activate must follow Initialize; button states are
            // computed only after setup finishes.
            await this.ViewModel.InitializationTask;
            this.EnableCommandButtons();
        }

        public void Deactivate()
        {
        }

        public void Refresh()
        {
            if (this.DataContext is EventViewerViewModel viewModel && viewModel.RefreshCommand.CanExecute(null))
            {
                // The host's current client list is the refresh command's parameter.
                viewModel.RefreshCommand.Execute(this._hostDialog.GetClients());
            }
        }

        public void Print()
        {
            if (!(this.DataContext is EventViewerViewModel viewmodel))
            {
                return;
            }

            // Nothing is printed while a refresh runs or when the list is empty.
            if (!viewmodel.IsRefreshing && viewmodel.Events.Count() > 0)
            {
                try
                {
                    // The using block disposes the printer even if Print throws; the error is only
                    // logged.
                    using (AccessEventPrinter printer = new AccessEventPrinter(viewmodel.Events))
                    {
                        printer.Print();
                    }
                }
                catch (Exception ex)
                {
                    _dialogLogger.LogError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns false only when there is no view model or writing fails; a cancelled dialog, a
        /// running refresh or an empty list still yields true.
        /// </summary>
        public bool Save()
        {
            if (!(this.DataContext is EventViewerViewModel viewmodel))
            {
                return false;
            }

            if (!viewmodel.IsRefreshing && viewmodel.Events.Count() > 0)
            {
                try
                {
                    var savefiledialog = new System.Windows.Forms.SaveFileDialog()
                    {
                        Filter = "CSV Files(*.csv)|*.csv|All(*.*)|*",
                    };
                    var result = savefiledialog.ShowDialog();
                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        var append = false;  // override an existing file
                        // Passing false for append overwrites any existing file; Encoding.Unicode
                        // writes UTF-16 little-endian text.
                        using (StreamWriter output = new StreamWriter(savefiledialog.FileName, append, encoding: Encoding.Unicode))
                        {
                            var csvLine = new StringBuilder();
                            // Fields are separated by ';'. A header resource that spans several
                            // lines becomes one column per line, so the header lines up with the
                            // separate Host and Application values and the name, personnel and
                            // card number values written for each row.
                            csvLine.Append(EventViewerResources.EventList_HeaderEventType + ";");
                            (string creationTimeHeader, string logTimeHeader) = this.GetTimeHeaders();
                            csvLine.Append(creationTimeHeader + ";");
                            csvLine.Append(logTimeHeader + ";");
                            csvLine.Append(EventViewerResources.EventList_HeaderHostApplication.Replace("\r\n", ";") + ";");
                            csvLine.Append(EventViewerResources.EventList_HeaderMessage + ";");
                            csvLine.Append(EventViewerResources.EventList_HeaderNamePersCardNo.Replace("\r\n", ";") + ";");
                            csvLine.Append(EventViewerResources.EventList_HeaderTriggeringDeviceEntrance.Replace("\r\n", ";"));

                            output.WriteLine(csvLine.ToString());

                            foreach (Models.AccessEventViewModel accessEvent in viewmodel.Events)
                            {
                                csvLine.Clear();
                                csvLine.Append(accessEvent.Type + ";");
                                // Both times are converted to local time before they are
                                // formatted.
                                var formattedCreationTime = ACELanguageInformation.GetFormattedFullDateTime(accessEvent.CreationTime.ToLocalTime());
                                var formattedLogTime = ACELanguageInformation.GetFormattedFullDateTime(accessEvent.LogTime.ToLocalTime());
                                csvLine.Append(formattedCreationTime + ";");
                                csvLine.Append(formattedLogTime + ";");
                                csvLine.Append(accessEvent.Host + ";");
                                csvLine.Append(accessEvent.Application + ";");
                                csvLine.Append(accessEvent.Message + ";");
                                csvLine.Append(accessEvent.LastName + ";");
                                csvLine.Append(accessEvent.PersNo + ";");
                                csvLine.Append(accessEvent.CardNo + ";");
                                (string device, string entrance) = this.ExtractDeviceEntrance(accessEvent.TriggeringDevice);
                                csvLine.Append(device + ";");
                                csvLine.Append(entrance);
                                // Line breaks inside field values become " - ", so each event
                                // stays on one line of the file; the header needs no such step
                                // because its breaks were already turned into separators.
                                output.WriteLine(this.ReplaceCRLF(csvLine.ToString()));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _dialogLogger.LogError(ex.Message);
                    return false;
                }
            }

            return true;
        }

        public void EmptyCur()
        {
            // Clears the filter inputs and the results, then recomputes the button states for the
            // now empty list.
            this._simpleFilterControl.ResetInputs();
            (this.DataContext as EventViewerViewModel)?.ResetResults();
            this.EnableCommandButtons();
        }

        public void SelectFilterMode(FilterMode mode)
        {
        }

        private void EnableCommandButtons()
        {
            // Print and Refresh follow the refresh command's availability.
            var enable = this.ViewModel != null && this.ViewModel.RefreshCommand.CanExecute(null);
            this._hostDialog.EnableButton(NativeWin32Wrapper.WindowButtons.PRINT, enable);
            this._hostDialog.EnableButton(NativeWin32Wrapper.WindowButtons.REFRESH, enable);

            // With zero events the comparison is true and Save and Empty are disabled; if Events
            // is null the lifted comparison yields false, so only a missing view model or a
            // running refresh disables them.
            var disableEmptyAndSave = this.ViewModel == null || this.ViewModel.IsRefreshing || this.ViewModel.Events?.Count() <= 0;
            this._hostDialog.EnableButton(NativeWin32Wrapper.WindowButtons.SAVE, !disableEmptyAndSave);
            this._hostDialog.EnableButton(NativeWin32Wrapper.WindowButtons.EMPTY, !disableEmptyAndSave);
        }

        private (string, string) GetTimeHeaders()
        {
            var creationTimeHeader = "";
            var logTimeHeader = "";
            // The resource is expected to hold both headers on two lines. "A\r\nB" gives ("A",
            // "B"). Text without a break, or "A\r\n" with an empty second part, falls back to the
            // separate creation and log time resources. Any lines after the second are ignored.
            if (EventViewerResources.EventList_HeaderTime.Contains("\r\n"))
            {
                creationTimeHeader = EventViewerResources.EventList_HeaderTime.Split(new string[] { "\r\n" }, StringSplitOptions.None)[0];
                logTimeHeader = EventViewerResources.EventList_HeaderTime.Split(new string[] { "\r\n" }, StringSplitOptions.None)[1];
            }

            if (string.IsNullOrEmpty(creationTimeHeader) || string.IsNullOrEmpty(logTimeHeader))
            {
                creationTimeHeader = EventViewerResources.EventList_CreationTime;
                logTimeHeader = EventViewerResources.EventList_LogTime;
            }

            return (creationTimeHeader, logTimeHeader);
        }

        private (string, string) ExtractDeviceEntrance(string deviceEntrance)
        {
            // Text without a line break stays whole as the device, with an empty entrance; null
            // input gives (null, ""), and appending null adds nothing.
            var device = deviceEntrance;
            var entrance = "";
            if (!string.IsNullOrEmpty(deviceEntrance))
            {
                var crlf = "";
                // CRLF is checked before LF so that "\r\n" text is not split at the LF, which
                // would leave a stray "\r" at the end of the device part.
                if (deviceEntrance.Contains("\r\n"))
                {
                    crlf = "\r\n";
                }
                else if (deviceEntrance.Contains("\n"))
                {
                    crlf = "\n";
                }

                if (!string.IsNullOrEmpty(crlf))
                {
                    // Only the first two lines are used; for example "Door 1\nMain" gives ("Door
                    // 1", "Main").
                    device = deviceEntrance.Split(new string[] { crlf }, StringSplitOptions.None)[0];
                    entrance = deviceEntrance.Split(new string[] { crlf }, StringSplitOptions.None)[1];
                }

                // An em dash placeholder becomes an empty field, so "—\r\nMain" gives ("",
                // "Main").
                if (device == "—")
                {
                    device = "";
                }

                if (entrance == "—")
                {
                    entrance = "";
                }
            }

            return (device, entrance);
        }

        private string ReplaceCRLF(string stringToReplace, string replacement = " - ")
        {
            // A replacement that contains a break would leave line breaks in the output.
            if (replacement.Contains("\n") || replacement.Contains("\r"))
            {
                throw new ArgumentException("Invalid replacement string");
            }

            // CRLF is replaced first so the pair becomes one separator: "a\r\nb" gives "a - b" and
            // not two separators in a row.
            return stringToReplace.Replace("\r\n", replacement).Replace("\n", replacement).Replace("\r", replacement);
        }

        private void RefreshCommand_CanExecuteChanged(object sender, EventArgs e)
        {
            // Runs whenever the refresh command's availability changes.
            this.EnableCommandButtons();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext is EventViewerViewModel vm)
            {
                vm.FilterProvider = this._simpleFilterControl;
            }
        }

        #region Animation
        /// <summary>
        /// True while the filter is expanded, meaning the next click collapses it.
        /// </summary>
        private bool _collapse = true;

        private void _btn_Collapse_OnClick(object sender, RoutedEventArgs e)
        {
            // The collapsed height leaves room for the collapse button plus two units.
            double nextHeight = this._btnCollapse.ActualHeight + 2;
            DoubleAnimation daCollapse = new DoubleAnimation()
            {
                From = this._collapse ? this._unexpandedHeight : nextHeight,
                To = this._collapse ? nextHeight : this._unexpandedHeight,
                Duration = new Duration(TimeSpan.FromMilliseconds(100))
            };
            DoubleAnimation daFade = new DoubleAnimation()
            {
                From = this._collapse ? 1 : 0,
                To = this._collapse ? 0 : 1,
                Duration = new Duration(TimeSpan.FromMilliseconds(this._collapse ? 100 : 200))
            };

            // By the time this runs, the last line of the click handler has already flipped
            // _collapse, so the branch sees the new state: true after expanding, which shows the
            // hide glyph and label. The filter inputs are enabled only while the panel is
            // expanded.
            daCollapse.Completed += (s, ea) =>
            {
                if (this._collapse)
                {
                    this._btnToggleFilter.Content = "\uE70E";
                    this._lblToggleFilter.Content = EventViewerResources.SimpleFilter_HideFilters;
                }
                else
                {
                    this._btnToggleFilter.Content = "\uE70D";
                    this._lblToggleFilter.Content = EventViewerResources.SimpleFilter_ShowFilters;
                }

                this._simpleFilterControl.IsEnabled = this._collapse;
            };

            // Collapsing fades the filter out over 100 ms and then shrinks the area; expanding
            // grows the area first and then fades the filter in over 200 ms.
            if (this._collapse)
            {
                daFade.Completed += (s, ea) => this._filterArea.BeginAnimation(HeightProperty, daCollapse);
                this._simpleFilterControl.BeginAnimation(OpacityProperty, daFade);
            }
            else
            {
                daCollapse.Completed += (s, ea) => this._simpleFilterControl.BeginAnimation(OpacityProperty, daFade);
                this._filterArea.BeginAnimation(HeightProperty, daCollapse);
            }

            // Evaluated before the flip, so the second collapse button is disabled when collapsing
            // and enabled when expanding.
            this._btnCollapse2.IsEnabled = !this._collapse;
            this._collapse = !this._collapse;
        }

        private void _filterArea_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Taken when the area loads, before any collapse, so it records the expanded height.
            this._unexpandedHeight = this._filterArea.ActualHeight;
        }
        #endregion
    }
}
