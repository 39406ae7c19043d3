/*
 * WPF view for editing the RPS API endpoint (address, user name, password) that is stored through
 * the DialogManager backend. Initialize must be called with the host dialog first, because every
 * backend call reads its BFF URL. Activate checks that the BFF host accepts a TCP connection and
 * then loads the stored endpoint into the three fields. Save and the Test Connection button
 * validate the fields and send them as a Models.RpsApiEndpoint to PostAsync or ValidateAsync.
 * Every backend call goes through CreateClient, and the IsActive flag, set by Activate and
 * Deactivate, stops a finished connection test from showing its result after deactivation.
 */
using System;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PelroVia.Certificates.Helpers;
using Ixdalin.Ace.Dialog.Framework.Interfaces;
using Ixdalin.Ace.ManagedDialogs.Common;
using Ixdalin.Ace.ManagedDialogs.Extensions;
using Ixdalin.DialogManager.Client;
using log4net;
using Ixdalin.Ace.ManagedDialogs.Helpers;
using Models = Ixdalin.DialogManager.Client.Models;


namespace Ixdalin.Ace.ManagedDialogs.RPSAPIConfig.Views
{
    /// <summary>
    /// Interaction logic for RPSAPIConfigControl.xaml
    /// </summary>
    public partial class RPSAPIConfigControl : UserControl
    {
        private static readonly DialogLogger _logger = new DialogLogger(LogManager.GetLogger(typeof(RPSAPIConfigControl)));
        private IDmlHostDialog _hostDialog;
        private AssemblySearcher _searcher = new AssemblySearcher();
        private string _msgBoxTitle = string.Empty;

        public RPSAPIConfigControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null is rejected here because Activate, Save and CreateClient all use _hostDialog
        /// without checking it.
        /// </summary>
        public void Initialize(IDmlHostDialog hostDialog)
        {
            if (hostDialog == null)
            {
                throw new ArgumentNullException(nameof(hostDialog));
            }
            _hostDialog = hostDialog;
        }

        /// <summary>
        /// Read only by TestConnectionButton_Click after its awaited validation, to skip the result
        /// box once Deactivate has run.
        /// </summary>
        private bool IsActive { get; set; }
        internal async void Activate()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            IsActive = true;
            // When called off the UI thread, Activate runs itself again on the UI thread through
            // the Dispatcher and this call ends, since the fields and IsEnabled belong to the UI
            // thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(Activate);
                Mouse.OverrideCursor = null;
                return;
            }
            // reEnabled becomes true only after the stored settings have been read, so the finally
            // block re-enables the view only after a successful load.
            var reEnabled = false;
            try
            {
                // Test whether we can reach the DlgMgr API, off the UI thread so the dialog does
                // not freeze while the connect waits.
                var bffUrl = _hostDialog.GetDlgMgrBFFUrl();
                // ConfigureAwait(true) resumes on the UI thread, which the MessageBox, cursor and
                // IsEnabled changes that follow need.
                if (!await Task.Run(() => CanConnectToClient(bffUrl)).ConfigureAwait(true))
                {
                    System.Windows.MessageBox.Show(RPSAPIConfigResources.Msg_BackendConnectFailed, _msgBoxTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                    Mouse.OverrideCursor = null;
                    this.IsEnabled = false;
                    // Returning here still runs the finally block, where reEnabled is false, so
                    // the view stays disabled.
                    return;

                }

                using (var client = await CreateClient().ConfigureAwait(true))
                {
                    if (client is null)
                    {
                        // A null client means CreateClient has already shown the
                        // missing-certificate box; the view has not been disabled yet, so it stays
                        // usable.
                        return;
                    }
                    this.IsEnabled = false;
                    var config = await client.RpsApiEndpoint.GetAsync().ConfigureAwait(true);
                    // This is called on the scheduler thread, we need to call it on the UI thread
                    if (!this.Dispatcher.CheckAccess())
                    {
                        this.Dispatcher.Invoke(Activate);
                        Mouse.OverrideCursor = null;
                        return;

                    }

                    reEnabled = true;
                    this._tbAddress.Text = config.Address;
                    // The comparison ignores case, so "Admin" or "ADMIN" also take this branch and
                    // are shown as stored, together with the password. Any other account's name
                    // and password go through Crypt first, which matches Save, where both always
                    // pass through Crypt.
                    if (string.Compare(config.UserName, "admin", true) == 0)
                    {
                        this._tbUsername.Text = config.UserName;
                        this._tbPassword.Password = config.Password;
                    }
                    else
                    {
                        this._tbUsername.Text = config.UserName.Crypt();
                        this._tbPassword.Password = config.Password.Crypt();
                    }
                }
            }
            catch (Exception)
            {
                // Any failure while creating the client or reading the settings ends here;
                // reEnabled is still false, so the finally block leaves IsEnabled as it was when
                // the failure happened.
                System.Windows.MessageBox.Show(RPSAPIConfigResources.Msg_ErrorGettingSettings, _msgBoxTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
            }
            finally
            {
                // Failures while re-enabling the view or resetting the cursor are swallowed, so
                // they cannot escape this async void method.
                try
                {
                    if (reEnabled)
                    {
                        DoEnable();
                    }
                    Mouse.OverrideCursor = null;
                }
                catch
                {
                }
            }
        }

        private bool CanConnectToClient(string httpAddress)
        {
            try
            {
                // The scheme's default port is used when the URL names none; a path is ignored.
                var uri = new Uri(httpAddress);
                var host = uri.DnsSafeHost;
                var port = uri.Port;

                // The TcpClient constructor connects at once, so creating it is the whole test.
                // For example, a URL whose authority is srv:8443 dials srv on port 8443, and
                // disposing the client closes the socket immediately.
                using (var client = new TcpClient(host, port))
                {
                    return true;
                }

            }
            catch (Exception ex)
            {
                // URI parsing errors (including a null address), name resolution errors and
                // connection errors are all logged and turned into false.
                _logger.LogError(ex.Message);
            }
            return false;
        }

        internal void Deactivate()
        {
            // This only clears the flag; a running Activate or connection test is not cancelled.
            IsActive = false;
        }

        private void DoEnable()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(DoEnable);
                return;
            }
            this.IsEnabled = true;
        }

        internal async void Save()
        {
            try
            {
                // Validation runs before any backend call, so an empty field never reaches
                // CreateClient.
                if (!ValidateInputs())
                {
                    return;
                }
                using (var client = await CreateClient().ConfigureAwait(true))
                {
                    if (client is null)
                    {
                        return;
                    }

                    var config = new Models.RpsApiEndpoint
                    {
                        Address = this._tbAddress.Text,
                        UserName = this._tbUsername.Text.Crypt(),
                        Password = this._tbPassword.Password.Crypt()
                    };
                    // No success message is shown; only a failed call reaches the catch, which
                    // shows Msg_ErrorSavingSettings and logs the error.
                    await client.RpsApiEndpoint.PostAsync(config).ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(RPSAPIConfigResources.Msg_ErrorSavingSettings, _msgBoxTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                _logger.LogError(ex.Message);
            }
        }

        /// <summary>
        /// Creates a DialogManager client.
        /// Performs a check for the required security certificate and returns null if not present.
        /// </summary>
        private async Task<IDialogManagerClient> CreateClient()
        {
            // Check for dlg mgr certificate
            if (!CertificateStoreHelper.FindComputerCertificate("DlgMgrRootCertificationAuthority", StoreName.Root,
                StoreLocation.LocalMachine))
            {
                System.Windows.MessageBox.Show(RPSAPIConfigResources.Msg_CertificateMissing, _msgBoxTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                return null;
            }

            // Takes the first value that GetTellazaAccess emits; the token is an empty string when
            // it emits none or its token is null. The token is read once, so the provider lambda
            // returns this same string for as long as the client lives.
            var curToken = (await _searcher.GetTellazaAccess().FirstOrDefaultAsync().ToTask().ConfigureAwait(true))
           ?.GetAccessToken() ?? "";
            var factory = new DialogManagerClientFactory(_hostDialog.GetDlgMgrBFFUrl(), configure => configure.AccessTokenProvider = () => Task.FromResult(curToken));
            return await factory.CreateClientForSystemAsync().ConfigureAwait(true);
        }

        private bool ValidateInputs()
        {
            // The fields are checked in order: address, user name, password. The first one that is
            // empty or whitespace gets the focus after the message, so one call reports at most
            // one field; for example, a blank address and a blank password show one box and focus
            // the address.
            if (string.IsNullOrWhiteSpace(this._tbAddress.Text))
            {
                System.Windows.MessageBox.Show(RPSAPIConfigResources.Msg_InvalidInput, _msgBoxTitle, MessageBoxButton.OK,
                    MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                this._tbAddress.Focus();
                return false;
            }

            if (string.IsNullOrWhiteSpace(this._tbUsername.Text))
            {
                System.Windows.MessageBox.Show(RPSAPIConfigResources.Msg_InvalidInput, _msgBoxTitle, MessageBoxButton.OK,
                    MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                this._tbUsername.Focus();
                return false;
            }

            if (string.IsNullOrWhiteSpace(this._tbPassword.Password))
            {
                System.Windows.MessageBox.Show(RPSAPIConfigResources.Msg_InvalidInput, _msgBoxTitle, MessageBoxButton.OK,
                    MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                this._tbPassword.Focus();
                return false;
            }

            return true;
        }

        private async void TestConnectionButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidateInputs())
            {
                return;
            }

            // Both the global override cursor and this view's own Cursor are set, and the previous
            // view cursor is kept in prevCursor for the finally block.
            Mouse.OverrideCursor = Cursors.Wait;
            IDialogManagerClient client = null;
            var prevCursor = this.Cursor;
            try
            {
                this.Cursor = Cursors.Wait;
                this.IsEnabled = false;
                _pb.Visibility = Visibility.Visible;

                client = await CreateClient().ConfigureAwait(true);
                if (client is null)
                {
                    // Returning here still runs the finally block, which disposes nothing (client
                    // is null) and re-enables the view.
                    return;
                }
                var config = new Models.RpsApiEndpoint
                {
                    Address = this._tbAddress.Text,
                    UserName = this._tbUsername.Text.Crypt(),
                    Password = this._tbPassword.Password.Crypt()
                };
                var result = await client.RpsApiEndpoint.ValidateAsync(config).ConfigureAwait(true);
                _pb.Visibility = Visibility.Collapsed;

                // The dialog might have been closed by the user after connecting
                if (!IsActive)
                {
                    return;
                }
                // Show the result dialog
                if (result.ErrorCode.HasValue && result.ErrorCode == 200)
                {
                    System.Windows.MessageBox.Show(RPSAPIConfigResources.Msg_ConnectSuccess, " ", MessageBoxButton.OK,
                        MessageBoxImage.Information, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                }
                else
                {
                    _logger.LogWarning($"RpsApiEndpoint.ValidateAsync returned error code {result.ErrorCode} ({result.ErrorMessage})");
                    // For example, ErrorCode 409 shows Msg_NoConnectToIntrusion, while 500 shows
                    // Msg_ConnectError followed by a space and the ErrorMessage text; a missing
                    // code behaves like 500.
                    switch (result.ErrorCode)
                    {
                        case 404:
                            System.Windows.MessageBox.Show(RPSAPIConfigResources.Msg_ConnectFailed, _msgBoxTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                            break;

                        case 409:
                            System.Windows.MessageBox.Show(RPSAPIConfigResources.Msg_NoConnectToIntrusion, _msgBoxTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                            break;

                        default:
                            System.Windows.MessageBox.Show(RPSAPIConfigResources.Msg_ConnectError + " " + result.ErrorMessage, _msgBoxTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from CreateClient, from ValidateAsync or from anything before the
                // result box land here and show a generic message instead of the server's text.
                _logger.LogWarning("Error during connection test", ex.ToString());
                _pb.Visibility = Visibility.Collapsed;

                System.Windows.MessageBox.Show(RPSAPIConfigResources.Msg_ConnectError, _msgBoxTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);

            }
            finally
            {
                // This runs on every exit path, including the early returns, so the view is
                // re-enabled and both cursors are restored; the client is declared before the try
                // so that it can be disposed here.
                client?.Dispose();
                this.IsEnabled = true;
                this.Cursor = prevCursor;
                _pb.Visibility = Visibility.Collapsed;
                Mouse.OverrideCursor = null;
            }
        }
    }
}
