// The host example: does the host program's part for the three pages and no more. Each page gets
// a tab with its buttons; the Dialog Manager BFF URL is the first argument, else the environment
// variable DLGMGR_BFF_URL, else http://127.0.0.1:5080.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Ixdalin.Ace.Dialog.Framework.Common;
using Ixdalin.Ace.Dialog.Framework.Controls;
using Ixdalin.Ace.Dialog.Framework.Interfaces;
using Ixdalin.Ace.ManagedDialogs;
using Ixdalin.Ace.ManagedDialogs.Common;
using Ixdalin.DialogManager.Client;

namespace ManagedDialogsHost
{
    /// <summary>
    /// Builds one window with a tab per page and drives each page's lifecycle from the window's
    /// events: Initialize on every page at load, Deactivate and Activate around tab changes, and
    /// Terminate on every page at close.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            LogConfigurator.Initialize();
            // Trailing slashes are trimmed, so a URL ending in "/" loses it, matching the form
            // that GetDlgMgrBFFUrl promises.
            var bffUrl = (args.FirstOrDefault() ?? Environment.GetEnvironmentVariable("DLGMGR_BFF_URL") ?? "http://127.0.0.1:5080").TrimEnd('/');

            // This must run before any control is created, or visual styles do not apply to that
            // control.
            Application.EnableVisualStyles();
            var pages = new[]
            {
                new PageHost("Anomalies", new AnomaliesFormsDialog(), bffUrl),
                new PageHost("Events", new EventViewerFormsDialog(), bffUrl),
                new PageHost("Intrusion API", new RPSAPIConfigFormsDialog(), bffUrl)
            };
            var tabs = new TabControl { Dock = DockStyle.Fill };
            // Tabs follow the order of pages, so a tab's index is its page's index, which the
            // tab-change handler relies on.
            tabs.TabPages.AddRange(pages.Select(p => p.Tab).ToArray());
            var form = new Form { Text = "Managed dialogs", Width = 1100, Height = 800 };
            form.Controls.Add(tabs);

            // The three handlers share this value; the first tab is selected at start, so the
            // active page begins as pages[0].
            var current = pages[0];
            form.Load += (s, e) =>
            {
                foreach (var page in pages)
                {
                    page.Module.Initialize();
                }

                current.Module.Activate();
            };
            // Deactivating the old page before activating the new one keeps exactly one page
            // active at a time.
            tabs.SelectedIndexChanged += (s, e) =>
            {
                current.Module.Deactivate();
                current = pages[tabs.SelectedIndex];
                current.Module.Activate();
            };
            form.FormClosed += (s, e) =>
            {
                current.Module.Deactivate();
                foreach (var page in pages)
                {
                    page.Module.Terminate();
                }
            };
            Application.Run(form);
        }
    }

    /// <summary>One page in its tab, with a button for each button the page supports.</summary>
    internal sealed class PageHost : IDmlHostDialog
    {
        /// <summary>
        /// Holds only the supported kinds, so EnableButton for any other kind does nothing.
        /// </summary>
        private readonly Dictionary<DialogButtons, Button> _buttons = new Dictionary<DialogButtons, Button>();
        private readonly string _bffUrl;

        public PageHost(string title, DialogModule module, string bffUrl)
        {
            Module = module;
            _bffUrl = bffUrl;
            // The page gets its host before its buttons are read, so its calls to EnableButton or
            // CreateClientAsync reach this object.
            module.HostDialog = this;
            module.Dock = DockStyle.Fill;

            var bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            // Kinds are visited in value order; a page supporting Refresh and Print (6) passes
            // only those two HasFlag checks, so the bar shows Refresh, then Print.
            foreach (DialogButtons kind in Enum.GetValues(typeof(DialogButtons)))
            {
                if (module.GetSupportedButtons().HasFlag(kind))
                {
                    var button = new Button { Text = kind.ToString(), AutoSize = true };
                    button.Click += (s, e) => Press(kind);
                    _buttons[kind] = button;
                    bar.Controls.Add(button);
                }
            }

            Tab = new TabPage(title);
            // The filling page is added before the top bar because WinForms docks the last-added
            // control first, so the bar takes the top strip and the page fills the rest.
            Tab.Controls.Add(module);
            Tab.Controls.Add(bar);
        }

        public DialogModule Module { get; }

        public TabPage Tab { get; }

        public void EnableButton(int button, bool enable)
        {
            if (_buttons.TryGetValue((DialogButtons)button, out var control))
            {
                control.Enabled = enable;
            }
        }

        public Dictionary<string, string> GetClients() => new Dictionary<string, string>();

        /// <summary>
        /// Each call makes a new factory and client for the BFF URL; configure fills the options,
        /// such as the access-token provider.
        /// </summary>
        public Task<IDialogManagerClient> CreateClientAsync(Action<DialogManagerClientOptions> configure) =>
            new DialogManagerClientFactory(_bffUrl, configure).CreateClientForSystemAsync();

        public string GetDlgMgrBFFUrl() => _bffUrl;

        private void Press(DialogButtons kind)
        {
            switch (kind)
            {
                case DialogButtons.Save:
                    Module.Save();
                    break;
                case DialogButtons.Print:
                    Module.Print();
                    break;
                case DialogButtons.EmptyCur:
                    Module.EmptyCur();
                    break;
                // Only Refresh reaches this branch, since buttons exist only for the four kinds.
                default:
                    Module.RefreshData();
                    break;
            }
        }
    }
}
