using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using Ixdalin.Ace.ManagedDialogs.EventViewer;
using Ixdalin.Ace.ManagedDialogs.EventViewer.Models;

namespace Ixdalin.Ace.ManagedDialogs.Helpers
{
    /// <summary>
    /// Prints events in the six columns of the event list: a header row of the column titles, then
    /// one block per event whose parts stand on separate lines.
    /// </summary>
    public class AccessEventPrinter : IDisposable
    {
        private static readonly string[] _headers =
        {
            EventViewerResources.EventList_HeaderEventType,
            EventViewerResources.EventList_HeaderTime,
            EventViewerResources.EventList_HeaderHostApplication,
            EventViewerResources.EventList_HeaderMessage,
            EventViewerResources.EventList_HeaderNamePersCardNo,
            EventViewerResources.EventList_HeaderTriggeringDeviceEntrance,
        };

        private readonly List<string[]> _rows;
        private readonly PrintDocument _document = new PrintDocument();
        private readonly Font _headerFont = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Bold);
        private readonly Font _font = new Font(FontFamily.GenericSansSerif, 8f);
        private int _nextRow;

        public AccessEventPrinter(IEnumerable<AccessEventViewModel> events)
        {
            if (events == null)
            {
                throw new ArgumentNullException(nameof(events));
            }

            // The rows are taken now, so later changes of the list do not reach the printout.
            this._rows = events.Select(x => new[]
            {
                x.Type,
                ACELanguageInformation.GetFormattedFullDateTime(x.CreationTime.ToLocalTime()) + Environment.NewLine + ACELanguageInformation.GetFormattedFullDateTime(x.LogTime.ToLocalTime()),
                x.Host + Environment.NewLine + x.Application,
                x.Message,
                x.LastName + Environment.NewLine + x.PersNo + Environment.NewLine + x.CardNo,
                x.TriggeringDevice,
            }).ToList();
            this._document.DocumentName = EventViewerResources.Msg_Title;
            this._document.PrintPage += this.Document_PrintPage;
        }

        /// <summary>
        /// Prints only when the user confirms the print dialog.
        /// </summary>
        public void Print()
        {
            // Without the extended dialog, ShowDialog fails to open on 64-bit Windows.
            using (var dialog = new PrintDialog() { Document = this._document, UseEXDialog = true })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    this._nextRow = 0;
                    this._document.Print();
                }
            }
        }

        public void Dispose()
        {
            this._document.Dispose();
            this._headerFont.Dispose();
            this._font.Dispose();
        }

        /// <summary>
        /// Each page starts with the header row and takes as many whole events as fit; an event
        /// taller than the page is printed on a page of its own and cut off.
        /// </summary>
        private void Document_PrintPage(object sender, PrintPageEventArgs e)
        {
            Rectangle bounds = e.MarginBounds;
            float columnWidth = bounds.Width / (float)_headers.Length;
            float y = bounds.Top + this.DrawRow(e.Graphics, _headers, this._headerFont, bounds.Left, bounds.Top, columnWidth);
            bool pageEmpty = true;

            while (this._nextRow < this._rows.Count)
            {
                string[] row = this._rows[this._nextRow];
                float height = row.Max(cell => e.Graphics.MeasureString(cell, this._font, (int)columnWidth).Height);
                if (!pageEmpty && y + height > bounds.Bottom)
                {
                    e.HasMorePages = true;
                    return;
                }

                y += this.DrawRow(e.Graphics, row, this._font, bounds.Left, y, columnWidth);
                pageEmpty = false;
                this._nextRow++;
            }

            e.HasMorePages = false;
        }

        /// <summary>
        /// Draws the cells side by side and returns the height of the row, with a small gap below.
        /// </summary>
        private float DrawRow(Graphics graphics, string[] cells, Font font, float left, float top, float columnWidth)
        {
            float height = 0;
            for (int i = 0; i < cells.Length; i++)
            {
                SizeF size = graphics.MeasureString(cells[i], font, (int)columnWidth);
                graphics.DrawString(cells[i], font, Brushes.Black, new RectangleF(left + (i * columnWidth), top, columnWidth, size.Height));
                height = Math.Max(height, size.Height);
            }

            return height + (font.GetHeight(graphics) / 2);
        }
    }
}
