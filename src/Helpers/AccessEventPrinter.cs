using System;
using System.Collections.Generic;
using Ixdalin.Ace.ManagedDialogs.EventViewer.Models;

namespace Ixdalin.Ace.ManagedDialogs.Helpers
{
    // SHELL: replaced by the real printer.
    public class AccessEventPrinter : IDisposable
    {
        public AccessEventPrinter(IEnumerable<AccessEventViewModel> events)
        {
        }

        public void Print()
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
        }
    }
}
