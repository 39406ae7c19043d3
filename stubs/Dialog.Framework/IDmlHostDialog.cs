// Stand-in for the host program's dialog framework: what the host offers a page.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixdalin.DialogManager.Client;

namespace Ixdalin.Ace.Dialog.Framework.Interfaces
{
    public interface IDmlHostDialog
    {
        /// <summary>Enables or disables one of the host's buttons, by its DialogButtons value.</summary>
        void EnableButton(int button, bool enable);

        /// <summary>The host's clients: client id to display name.</summary>
        Dictionary<string, string> GetClients();

        Task<IDialogManagerClient> CreateClientAsync(Action<DialogManagerClientOptions> configure);

        /// <summary>The Dialog Manager BFF URL, without a trailing slash.</summary>
        string GetDlgMgrBFFUrl();
    }
}
