/*
 * Hosts the WPF EventViewerControl inside a Windows Forms dialog module through an ElementHost,
 * and forwards the module's lifecycle calls (Initialize, Activate, Deactivate, Terminate) and
 * toolbar commands to it. The constructor must run InitializeComponent before it attaches the
 * control, because elementHost1 only exists after that call. RefreshData first moves the focus
 * away, so that pending field edits are stored before the control refreshes.
 */
using Ixdalin.Ace.Dialog.Framework.Controls;
using Ixdalin.Ace.Dialog.Framework.Common;
using Ixdalin.Ace.ManagedDialogs.EventViewer.Views;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace Ixdalin.Ace.ManagedDialogs
{
    public class EventViewerFormsDialog : DialogModule
    {
        EventViewerControl _eventViewerControl = null;
        private IContainer components = null;
        private ElementHost elementHost1;

        public EventViewerFormsDialog()
        {
            InitializeComponent();
            _eventViewerControl = new EventViewerControl();
            // Set after InitializeComponent, which leaves Child null; assigning it earlier would
            // hit a null elementHost1.
            elementHost1.Child = _eventViewerControl;
        }

        public override DialogButtons GetSupportedButtons()
        {
            // The flags are OR-ed together, so the host offers these four buttons: Save, Refresh,
            // Print and EmptyCur.
            return (DialogButtons.Save | DialogButtons.Refresh | DialogButtons.Print | DialogButtons.EmptyCur);
        }

        public override bool Initialize()
        {
            base.Initialize();
            // The control receives the HostDialog exposed by the base module, and the method
            // reports true unless one of the calls throws.
            _eventViewerControl.Initialize(HostDialog);
            return true;
        }

        public override void Terminate()
        {
            base.Terminate();
            _eventViewerControl.Terminate();
        }

        public override void Activate()
        {
            _eventViewerControl.Activate();
        }

        public override void Deactivate()
        {
            _eventViewerControl.Deactivate();
        }

        public override void RefreshData()
        {
            ForceFocusChange();
            _eventViewerControl.Refresh();
        }

        public override void Print()
        {
            _eventViewerControl.Print();
        }

        public override bool Save()
        {
            return _eventViewerControl.Save();
        }

        public override void EmptyCur()
        {
            _eventViewerControl.EmptyCur();
        }

        /// <summary>
        /// This hack forces the control fields to save by changing the control focus
        /// </summary>
        protected void ForceFocusChange()
        {
            // The temporary box is on this page only while it takes the focus; without a parent
            // it could not take it.
            TextBox tempTB = new TextBox();
            this.Controls.Add(tempTB);
            tempTB.Focus();
            // Removing and disposing the box right after the focus has moved leaves the page's
            // control set as it was before.
            this.Controls.Remove(tempTB);
            tempTB.Dispose();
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
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.SuspendLayout();
            // 
            // elementHost1
            // 
            this.elementHost1.BackColor = System.Drawing.Color.Transparent;
            this.elementHost1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementHost1.Location = new System.Drawing.Point(0, 0);
            this.elementHost1.Margin = new System.Windows.Forms.Padding(4);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new System.Drawing.Size(1067, 738);
            this.elementHost1.TabIndex = 0;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.Child = null;
            // 
            // EventViewerFormsDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.elementHost1);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "EventViewerFormsDialog";
            this.Size = new System.Drawing.Size(1067, 738);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
