/*
 * Hosts RPSAPIConfigControl in a Windows Forms dialog module through an ElementHost and passes the
 * host's calls through to it; only the Save button is offered, and RefreshData does nothing.
 * InitializeComponent creates the control, so Initialize can hand it HostDialog straight away.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Ixdalin.Ace.Dialog.Framework.Common;
using Ixdalin.Ace.Dialog.Framework.Controls;
using Ixdalin.Ace.ManagedDialogs.RPSAPIConfig.Views;

namespace Ixdalin.Ace.ManagedDialogs
{
    public class RPSAPIConfigFormsDialog : DialogModule
    {
        private IContainer components = null;
        private ElementHost _elementHost;
        private RPSAPIConfigControl _configControl;

        public RPSAPIConfigFormsDialog()
        {
            InitializeComponent();
        }

        public override DialogButtons GetSupportedButtons() => DialogButtons.Save;

        public override bool Initialize()
        {
            _configControl.Initialize(HostDialog);
            return true;
        }

        public override void Activate() => _configControl.Activate();
        public override void Deactivate() => _configControl.Deactivate();
        public override void RefreshData() { }
        /// <summary>
        /// true means the control's Save call returned. That method reports its own validation and
        /// backend errors in message boxes, so false comes only from an exception thrown before it
        /// returns.
        /// </summary>
        public override bool Save()
        {
            try
            {
                _configControl.Save();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        #region Component Designer generated code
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
            this._configControl = new RPSAPIConfigControl();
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
            this._elementHost.Child = this._configControl;
            // 
            // RPSAPIConfigDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlDark;
            this.Controls.Add(this._elementHost);
            this.Name = "RPSAPIConfigDialog";
            this.Size = new System.Drawing.Size(800, 600);
            this.ResumeLayout(false);
            
        }
        #endregion
    }
}
