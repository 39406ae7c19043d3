/*
 * A WinForms dialog module that hosts the WPF anomaly view inside an ElementHost and passes the
 * host's Initialize, Activate, Deactivate and Refresh calls on to it. Only the Refresh button is
 * offered, and the view enables or disables it as the anomaly stream connects and ends.
 */
using Ixdalin.Ace.Dialog.Framework.Common;
using Ixdalin.Ace.Dialog.Framework.Controls;
using Ixdalin.Ace.ManagedDialogs.Anomalies.Views;
using System.ComponentModel;
using System.Windows.Forms.Integration;

namespace Ixdalin.Ace.ManagedDialogs
{
    public class AnomaliesFormsDialog : DialogModule
    {
        private IContainer components = null;
        private ElementHost _elementHost;
        private AnomaliesView _anomaliesView;

        public AnomaliesFormsDialog()
        {
            InitializeComponent();
        }

        public override DialogButtons GetSupportedButtons()
        {
            return DialogButtons.Refresh;
        }

        public override bool Initialize()
        {
            _anomaliesView.Initialize(this.HostDialog);
            // Reports success even when the broker settings could not be read; the view then stays
            // empty.
            return true;
        }

        public override void Activate()
        {
            _anomaliesView.Activate();
        }

        public override void Deactivate()
        {
            _anomaliesView.Deactivate();
        }

        public override void RefreshData()
        {
            _anomaliesView.Refresh();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this._elementHost = new System.Windows.Forms.Integration.ElementHost();
            this._anomaliesView = new Ixdalin.Ace.ManagedDialogs.Anomalies.Views.AnomaliesView();
            this.SuspendLayout();
            // 
            // _elementHost
            // 
            this._elementHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this._elementHost.Location = new System.Drawing.Point(0, 0);
            this._elementHost.Name = "_elementHost";
            this._elementHost.Size = new System.Drawing.Size(800, 600);
            this._elementHost.TabIndex = 0;
            this._elementHost.Text = "_elementHost";
            this._elementHost.Child = _anomaliesView;
            // 
            // AnomaliesFormsDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlDark;
            this.Controls.Add(this._elementHost);
            this.Name = "AnomaliesFormsDialog";
            this.Size = new System.Drawing.Size(800, 600);
            this.ResumeLayout(false);
        }
    }
}
