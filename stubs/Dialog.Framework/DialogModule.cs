// Stand-in for the host program's dialog framework: the base class of a dialog page. The host
// creates the page, sets HostDialog and calls the lifecycle methods; nothing here does more.
using System.Windows.Forms;
using Ixdalin.Ace.Dialog.Framework.Common;
using Ixdalin.Ace.Dialog.Framework.Interfaces;

namespace Ixdalin.Ace.Dialog.Framework.Controls
{
    public class DialogModule : UserControl
    {
        public IDmlHostDialog HostDialog { get; set; }

        public virtual DialogButtons GetSupportedButtons() => 0;

        public virtual bool Initialize() => true;

        public virtual void Terminate() { }

        public virtual void Activate() { }

        public virtual void Deactivate() { }

        public virtual void RefreshData() { }

        public virtual void Print() { }

        public virtual bool Save() => true;

        public virtual void EmptyCur() { }
    }
}
