/*
 * Shows running tasks and downloads as rows of a details list keyed by URL, and turns right-click
 * menu choices into calls on the download and task engines. Other code feeds rows through Add,
 * Update and Remove. Each row's Tag holds the kind code given to Add, and GetImageIndex combines
 * that kind with a state number to pick an icon. The menu handlers and the Opening handler read
 * the same Tag codes to decide what a command acts on and which entries are enabled.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using System.Timers;
using XMLSCore;
using System.Runtime.InteropServices.ComTypes;

namespace Welneza
{
    public partial class ServerWindow : DockContent
    {
        public Dictionary<string, XMLSControls.WebBrowserEx> BrowserList = new Dictionary<string, XMLSControls.WebBrowserEx>();
       
        /// <summary>
        /// These match the signatures of Add, Remove and Update, so those methods can be wrapped
        /// for Control.Invoke.
        /// </summary>
        public delegate void delegateAdd(int ctrl, string url, string status, string desc);
        public delegate void delegateRemove(string url);
        public delegate void delegateUpdate(string url, string status, int imageIndex);
        
        public ServerWindow()
        {
            InitializeComponent();
        }
        public void Add(int ctrl, string url, string status, string desc)
        {
            // The URL is both the item key and its shown text, so a URL already listed is ignored
            // rather than added twice; the kind code goes into Tag for Update and the menu
            // handlers.
            int n = this.listViewThread.Items.IndexOfKey(url);
            if (n < 0)
            {
                ListViewItem item = this.listViewThread.Items.Add(url, url, GetImageIndex(ctrl, 0));
                item.SubItems.Add(status);
                item.SubItems.Add(desc);
                item.Tag = ctrl;
            }
        }
        public void Update(string url, string status, int imageIndex)
        {
            // Only an existing row changes; imageIndex is a state number mapped through the row's
            // stored kind, e.g. kind 1 with state 2 gives icon 3.
            int n = this.listViewThread.Items.IndexOfKey(url);
            if (n >= 0)
            {
                this.listViewThread.Items[n].SubItems[1].Text = status;
                this.listViewThread.Items[n].ImageIndex = GetImageIndex((int)this.listViewThread.Items[n].Tag, imageIndex);
            }
        }
        public void Remove(string url)
        {
            // RemoveByKey does nothing when no row has this URL.
            this.listViewThread.Items.RemoveByKey(url);
        }
        /// <summary>
        /// Maps a kind and state to a position in imageList1; any pair not listed, such as kind 2
        /// with state 2, or kind 5, falls through to icon 0.
        /// </summary>
        public int GetImageIndex(int ctrl, int index)
        {
            switch (ctrl)
            {
                case 1:
                    switch (index)
                    {
                        case 0: return 1;
                        case 1: return 2;
                        case 2: return 3;
                    }
                    break;
                case 2:
                    switch (index)
                    {
                        case 0: return 4;
                        case 1: return 5;
                    }
                    break;
                case 3:
                    switch (index)
                    {
                        case 0: return 6;
                    }
                    break;
                case 4:
                    switch (index)
                    {
                        case 0: return 6;
                    }
                    break;
            }
            return 0;
        }
         #region 事件
        private void menuItemStop_Click(object sender, EventArgs e)
        {
            // MultiSelect is off in the list, so the loop visits at most one row; only a kind-2
            // row is passed to StopDownload, by its URL text.
            if (this.listViewThread.SelectedItems.Count <= 0) 
                return;
            for (int i = 0; i < this.listViewThread.SelectedItems.Count; i++)
            {
                if ((int)this.listViewThread.SelectedItems[i].Tag == 2)
                {

                    WELVINIA.XMLSWebRequest.StopDownload(this.listViewThread.SelectedItems[i].Text);
                }
            }
        }

        private void menuItemRestart_Click(object sender, EventArgs e)
        {
            if (this.listViewThread.SelectedItems.Count <= 0) 
                return;
            for (int i = 0; i < this.listViewThread.SelectedItems.Count; i++)
            {
                if ((int)this.listViewThread.SelectedItems[i].Tag == 2)
                {
                    // The download is started again from the row's URL and its description column,
                    // and only then is the old row removed by key.
                    WELVINIA.XMLSWebRequest.Download(this.listViewThread.SelectedItems[0].Text, this.listViewThread.SelectedItems[0].SubItems[2].Text);
                    this.listViewThread.Items.RemoveByKey(this.listViewThread.SelectedItems[i].Text);
                }
            }
        }

        private void menuItemDelete_Click(object sender, EventArgs e)
        {
            if (this.listViewThread.SelectedItems.Count <= 0) 
                return;
            for (int i = 0; i < this.listViewThread.SelectedItems.Count; i++)
            {
                if ((int)this.listViewThread.SelectedItems[i].Tag == 2)
                {
                    // StopDownload runs first because once the row is removed it leaves
                    // SelectedItems and its URL can no longer be read there.
                    WELVINIA.XMLSWebRequest.StopDownload(this.listViewThread.SelectedItems[i].Text);
                    this.listViewThread.Items.RemoveByKey(this.listViewThread.SelectedItems[i].Text);
                }
            }
        }

        private void menuItemStopAll_Click(object sender, EventArgs e)
        {
            // Every download and task is stopped regardless of selection; afterwards only a
            // selected kind-1 row is taken out of the list.
            WELVINIA.XMLSWebRequest.StopAllDownload();
            XMLSTag.XMLSTask.StopAll();
            for (int i = 0; i < this.listViewThread.SelectedItems.Count; i++)
            {
                if ((int)this.listViewThread.SelectedItems[i].Tag == 1)
                {
                    this.listViewThread.SelectedItems[i].Remove();
                }
            }
        }
        #endregion

        private void contextMenuFile_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // All entries start enabled and are then narrowed: no selection disables all four, and
            // one selected row disables by kind; kind 1 loses Restart and Stop, kind 3 loses
            // Delete and Restart, other kinds keep all.
            this.menuItemDelete.Enabled = true;
            this.menuItemRestart.Enabled = true;
            this.menuItemStop.Enabled = true;
            this.menuItemStopAll.Enabled = true;
            if (this.listViewThread.SelectedItems.Count <= 0)
            {
                    this.menuItemDelete.Enabled = false;
                    this.menuItemRestart.Enabled = false;
                    this.menuItemStop.Enabled = false;
                    this.menuItemStopAll.Enabled = false;
            }
            if (this.listViewThread.SelectedItems.Count == 1)
            {
                switch((int)this.listViewThread.SelectedItems[0].Tag)
                {
                    case 2:
                        
                        break;
                    case 1:
                        this.menuItemRestart.Enabled = false;
                        this.menuItemStop.Enabled = false;
                        break;
                    case 3:
                        this.menuItemDelete.Enabled = false;
                        this.menuItemRestart.Enabled = false;
                        break;
                    default: break;
                }
            }
               
        }
    }
}
