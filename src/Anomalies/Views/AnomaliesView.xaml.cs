/*
 * Code-behind that ties the host dialog's lifecycle to the anomaly view model. Initialize reads
 * the Kafka bootstrap servers and builds the repositories once. Each Activate then creates a fresh
 * view model, hooks its error and command-state events, and connects; Deactivate undoes this and
 * disposes the view model. The host's Refresh button follows the connect command, so it is
 * disabled while a stream is live.
 */
using Ixdalin.Ace.ManagedDialogs.Anomalies.Configuration;
using Ixdalin.Ace.ManagedDialogs.Anomalies.Models;
using Ixdalin.Ace.ManagedDialogs.Anomalies.ViewModels;
using Ixdalin.Ace.Dialog.Framework.Common;
using Ixdalin.Ace.Dialog.Framework.Interfaces;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ixdalin.Ace.ManagedDialogs.Anomalies.Views
{
    public partial class AnomaliesView : UserControl
    {
        private const string ANOMALYDETECTION_SPC_TOPIC = "AnomalyDetection";
        private const string KAFKABOOTSTRAPSERVERS_SPC_KEY = "KafkaBootstrapServers";

        /// <summary>
        /// These stay null when the broker settings could not be read, and then Activate does
        /// nothing.
        /// </summary>
        private AnomalyRepository _anomalyRepository;
        private AccessEventRepository _eventRepository;
        private IDmlHostDialog _hostDialog;

        public AnomaliesView()
        {
            InitializeComponent();
        }

        private AnomaliesViewModel ViewModel
        {
            get { return this.DataContext as AnomaliesViewModel; }
            set { this.DataContext = value; }
        }

        /// <summary>
        /// Must run before Activate; the repositories built here are shared by every view model
        /// created later.
        /// </summary>
        public void Initialize (IDmlHostDialog hostDialog)
        {
            _hostDialog = hostDialog;

            // Get metadata
            var options = GetKafkaBrokerOptions();
            if (options != null)
            {
                var anomalySource = new AnomalySource(options);
                var masterDataRepository = new MasterDataRepository();
                _anomalyRepository = new AnomalyRepository(anomalySource, masterDataRepository);
                _eventRepository = new AccessEventRepository();
            }
        }

        public void Activate()
        {
            if (_anomalyRepository != null && _eventRepository != null)
            {
                var viewModel = new AnomaliesViewModel(_anomalyRepository, _eventRepository);
                viewModel.ErrorOccurred += OnErrorOccurred;
                // Hooked before Refresh so that the disabling raised by Connect already reaches
                // the host button.
                viewModel.ConnectCommand.CanExecuteChanged += OnCanExecuteConnectCommandChanged;
                ViewModel = viewModel;

                Refresh();
            }
        }

        public void Deactivate()
        {
            var viewModel = ViewModel;
            if (viewModel != null)
            {
                // Bindings are detached before disposal, so the UI stops reading this view model.
                this.DataContext = null;

                viewModel.ErrorOccurred -= OnErrorOccurred;
                viewModel.ConnectCommand.CanExecuteChanged -= OnCanExecuteConnectCommandChanged;

                viewModel.Dispose();
            }
        }

        public void Refresh()
        {
            var viewModel = this.ViewModel;
            // Connects only when the command allows it, that is, when no stream is live.
            if (viewModel != null && viewModel.ConnectCommand.CanExecute(null))
            {
                viewModel.ConnectCommand.Execute(null);
            }
        }

        private void OnErrorOccurred(object sender, Common.ErrorNotificationEventArgs e)
        {
            MessageBox.Show(e.Exception.Message, AnomalyViewerResources.Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void OnCanExecuteConnectCommandChanged(object sender, EventArgs e)
        {
            bool enabled = this.ViewModel.ConnectCommand.CanExecute(null);
            // Keeps the host's Refresh button enabled exactly when Connect may run.
            _hostDialog.EnableButton((int)DialogButtons.Refresh, enabled);
        }

        /// <summary>
        /// Get the Kafka metadata from SPC topic: "AnomalyDetection"
        /// </summary>
        private KafkaBrokerOptions GetKafkaBrokerOptions()
        {
            // Any failure, including a failure to connect to the data exchange, is shown in a
            // message box and returned as null, so Initialize builds no repositories.
            try
            {
                // The exchange object is disposed whether the read succeeds or throws.
                using (var dex = new IxdalinST_ACE.DataExchangeSpc())
                {
                    dex.Connect();

                    var kafkaBootstrapServer = dex.GetStringPar(
                        ANOMALYDETECTION_SPC_TOPIC,
                        KAFKABOOTSTRAPSERVERS_SPC_KEY);

                    return new KafkaBrokerOptions()
                    {
                        BootstrapServers = kafkaBootstrapServer,
                    };
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AnomalyViewerResources.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
        }
    }
}
