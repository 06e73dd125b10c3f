// Stand-in for the Jam.Shell library: a combo box of the shown folder and the folders above it;
// choosing one, or typing a folder's path and pressing Enter, opens it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Jam.Shell
{
    public class ShellComboBox : ComboBox, IShellControl
    {
        private ShellControlConnector shellControlConnector;

        public ShellControlConnector ShellControlConnector
        {
            get => shellControlConnector;
            set
            {
                shellControlConnector?.Remove(this);
                shellControlConnector = value;
                shellControlConnector?.Add(this);
            }
        }

        void IShellControl.ShowFolder(ItemIdList folder)
        {
            Display(folder);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ShellControlConnector = null;
            }

            base.Dispose(disposing);
        }

        protected override void OnSelectionChangeCommitted(EventArgs e)
        {
            base.OnSelectionChangeCommitted(e);
            if (SelectedItem is ItemIdList folder)
            {
                BeginInvoke(new Action(() => Open(folder)));
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Enter && Directory.Exists(Text))
            {
                e.SuppressKeyPress = true;
                Open(new ItemIdList(Text));
            }
        }

        private void Display(ItemIdList folder)
        {
            var chain = new List<ItemIdList>();
            for (ItemIdList item = folder; item != null; item = item.Parent)
            {
                chain.Insert(0, item);
            }

            Items.Clear();
            Items.AddRange(chain.ToArray());
            SelectedIndex = chain.Count - 1;
        }

        private void Open(ItemIdList folder)
        {
            Display(folder);
            shellControlConnector?.ChangeFolder(this, folder);
        }
    }
}
