/*
 * The main window. A dock panel holds the page windows (ChildContent) as documents, the navigation
 * tree built from _start.xml and _attach.xml, the output window and the task window. The toolbar
 * drives the active page window (back, forward, refresh, stop, home, address), the menus reach its
 * print, save, source, find and option commands, the favourites kept in favorites.xml beside the
 * executable and the pages closed in this session. Program.AppCommand calls the delegates declared
 * here on the UI thread; a window is named by its target name, or by its address.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using WELVINIA;
using WeifenLuo.WinFormsUI.Docking;
using XMLSTag;

namespace Welneza
{
    public partial class MDIParent : Form
    {
        /// <summary>
        /// Each delegate type has the same signature as one of the public methods below with the
        /// matching name (delegateOpenWindow and OpenWindow, delegateSendMessage and SendMessage,
        /// and so on). An instance can therefore wrap that method and be passed to Control.Invoke.
        /// </summary>
        public delegate void delegateOpenWindow(string url, string target);
        public delegate object delegateInvokeScript(string name, string scriptName, object[] args);
        public delegate void delegateInsertScript(string name, string script);
        public delegate bool delegateGetWindowStatus(string name);
        public delegate object delegateGetWindowImage(string name, string src);
        public delegate string delegateGetWindowName(string url);
        public delegate string delegateGetActiveWindowUrl();
        public delegate void delegateExecCommand(string name, string cmd, bool showUI, object value);
        public delegate void delegateActiveWindow(string name);
        public delegate string delegateGetDocumentText(string name);
        public delegate string delegateGetBodyText(string name);
        public delegate void delegateSendMessage(string text, string url, string target);
        public delegate string delegateGetWindowUrl(string name);

        /// <summary>
        /// These panes are created in the constructor. Load docks OutputWindow at the bottom and
        /// BrowserWin on the right, and the View menu handlers show them again later.
        /// </summary>
        public OutputWindow OutputWindow;
        public BrowserWindow BrowserWin;
        public BrowserView BrowserViewWindow;

        /// <summary>
        /// This is the Win32 message a registered hot key posts to this window's handle. Its WParam
        /// carries the id that was given to RegisterHotKey.
        /// </summary>
        private const int WM_HOTKEY = 0x0312;
        //热键编号对应的导航节点
        private Dictionary<int, TreeNodeTag> HotKeys = new Dictionary<int, TreeNodeTag>();
        /// <summary>
        /// This caps the history menu. AddHistory trims every item from this index on, so at most
        /// 20 entries stay.
        /// </summary>
        private int HistoryCount = 20;

        public MDIParent()
        {
            InitializeComponent();
            this.dockPanel.Theme = new VS2005Theme();
            OutputWindow = new OutputWindow();
            BrowserWin = new BrowserWindow();
            BrowserViewWindow = new BrowserView();
            //切换标签时只有VisibleChanged
            this.dockPanel.ContentAdded += delegate(object sender, DockContentEventArgs e) { e.Content.DockHandler.Form.VisibleChanged += dockPanel_ActiveDocumentChanged; };
        }

        /// <summary>
        /// The dock panel shows documents as docking windows (DockingMdi fails under Mono), which
        /// leaves Form.ActiveMdiChild null, so the document pane's active content answers (under
        /// Mono dockPanel.ActiveDocument keeps the first document: no focus hook tracks it).
        /// </summary>
        public new Form ActiveMdiChild
        {
            // This is null when no document pane exists yet or its active content is not a Form.
            // The member hides Form.ActiveMdiChild only for calls made through an MDIParent
            // reference.
            get { return this.dockPanel.ActiveDocumentPane == null ? null : this.dockPanel.ActiveDocumentPane.ActiveContent as Form; }
        }

        private ChildContent ActiveChild
        {
            // This is null when no document is active or the active document is not a page window,
            // so every toolbar and menu handler checks it first.
            get { return this.ActiveMdiChild as ChildContent; }
        }

        private void MDIParent_Load(object sender, EventArgs e)
        {
            // The panes are docked first and the tree is filled after. LoadTree needs this form's
            // window handle to register hot keys, and by Load that handle exists.
            this.NavigateWindow.Show(this.dockPanel, DockState.DockLeft);
            this.OutputWindow.Show(this.dockPanel, DockState.DockBottom);
            this.BrowserWin.Show(this.dockPanel, DockState.DockRight);
            LoadTree();
            ReloadFavi();
            SetTaskStatus();
            SetOutStatus();
            // If the setting yields null, Convert.ToString returns an empty string, and the check
            // below then opens no home page.
            string home = Convert.ToString(XMLSGlobal.Application["home"]);
            if (home != "")
            {
                OpenWindow(home, "_blank");
            }
        }

        private void MDIParent_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Hot keys are tied to this form's handle, so they are released here while the handle
            // is still valid, before Program.Exit.
            UnregisterHotKeys();
            Program.Exit();
        }

        #region 导航树
        /// <summary>
        /// Fills the tree from _start.xml and then _attach.xml, rebuilt first when either is missing.
        /// </summary>
        public void LoadTree()
        {
            DataManage.AutoUpdate();
            // Every earlier registration is dropped before the nodes are rebuilt. RegisterHotKey
            // numbers ids from HotKeys.Count + 1, so after a reload the ids start again at 1.
            // Without this step, old keys would stay bound to tags that are no longer in the tree.
            UnregisterHotKeys();
            this.treeViewNav.BeginUpdate();
            this.treeViewNav.Nodes.Clear();
            // _start.xml is added first, so the nodes from _attach.xml follow it at the top level.
            AddTreeFile(AppDomain.CurrentDomain.BaseDirectory + "_start.xml");
            AddTreeFile(AppDomain.CurrentDomain.BaseDirectory + "_attach.xml");
            this.treeViewNav.EndUpdate();
        }

        private void AddTreeFile(string path)
        {
            try
            {
                XmlDocument xml = new XmlDocument();
                // With no resolver, the loader fetches no external DTD or entity that a file
                // refers to.
                xml.XmlResolver = null;
                xml.Load(path);
                AddTreeNodes(this.treeViewNav.Nodes, xml.DocumentElement, 0);
            }
            catch (Exception ex)
            {
                // A failure is written to the output window and the other file still loads. A file
                // that fails in Load adds nothing. An error raised later in AddTreeNodes, such as
                // an icon that is not an image, keeps the nodes added up to that point.
                OutputWindow.OutputEx(path, ex.Message);
            }
        }

        private void AddTreeNodes(TreeNodeCollection nodes, XmlNode parent, int level)
        {
            // Text, comment and other non-element children are skipped. A missing attribute reads
            // as an empty string.
            foreach (XmlNode n in parent.ChildNodes)
            {
                XmlElement el = n as XmlElement;
                if (el == null)
                    continue;
                TreeNodeTag tag = new TreeNodeTag();
                tag.Link = el.GetAttribute("link");
                tag.Text = el.GetAttribute("text");
                tag.Target = el.GetAttribute("target");
                tag.Shortcut = el.GetAttribute("shortcut");
                // An element with any child element is a container, and a leaf is a link. For
                // example, with <nav><group><a link="x"/></group></nav>, group sits at level 0 and
                // becomes Root, and a at level 1 becomes Link. A top-level element with no
                // children is also a Link.
                if (el.SelectSingleNode("*") != null)
                    tag.NodeType = level == 0 ? TreeNodeTagType.Root : TreeNodeTagType.Folder;
                else
                    tag.NodeType = TreeNodeTagType.Link;

                TreeNode node = nodes.Add(tag.Text);
                node.Tag = tag;
                // The image list's entries must follow the numeric order of TreeNodeTagType,
                // because the enum value is used directly as the index.
                node.ImageIndex = node.SelectedImageIndex = (int)tag.NodeType;
                string icon = el.GetAttribute("icon");
                // A relative icon path is checked against the process's current directory. Each
                // image is keyed by its path, so it is loaded once however many nodes use it.
                // Reading the bytes through a MemoryStream leaves the file unlocked.
                if (icon != "" && File.Exists(icon))
                {
                    if (!this.imageListTree.Images.ContainsKey(icon))
                        this.imageListTree.Images.Add(icon, Image.FromStream(new MemoryStream(File.ReadAllBytes(icon))));
                    node.ImageKey = node.SelectedImageKey = icon;
                }
                if (tag.Shortcut != "")
                {
                    // The tooltip shows the shortcut even when RegisterHotKey below cannot bind
                    // it.
                    node.ToolTipText = tag.Shortcut;
                    RegisterHotKey(tag);
                }
                // The children are built before Expand, so a Root node opens with its whole
                // subtree in place. Only Root nodes start expanded.
                AddTreeNodes(node.Nodes, el, level + 1);
                if (tag.NodeType == TreeNodeTagType.Root)
                    node.Expand();
            }
        }

        private void OpenNode(TreeNodeTag tag)
        {
            // Clicks, Enter and hot keys on Root or Folder nodes open nothing here.
            if (tag != null && tag.NodeType == TreeNodeTagType.Link)
            {
                OpenWindow(tag.Link, tag.Target);
            }
        }

        private void treeViewNav_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                OpenNode(e.Node.Tag as TreeNodeTag);
        }

        private void treeViewNav_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter && this.treeViewNav.SelectedNode != null)
                OpenNode(this.treeViewNav.SelectedNode.Tag as TreeNodeTag);
        }

        private void RegisterHotKey(TreeNodeTag tag)
        {
            // A shortcut that GetShortcutKey cannot parse gives Keys.None and is skipped.
            Keys key = tag.GetShortcutKey();
            if (key == Keys.None)
                return;
            WinHotKey.KeyModifiers mod = WinHotKey.KeyModifiers.None;
            // The modifier bits of Keys become the separate modifier flags, and KeyCode is masked
            // out for the key itself. For example, Ctrl+Shift+F5 gives Control|Shift and F5.
            if ((key & Keys.Control) == Keys.Control) mod |= WinHotKey.KeyModifiers.Control;
            if ((key & Keys.Alt) == Keys.Alt) mod |= WinHotKey.KeyModifiers.Alt;
            if ((key & Keys.Shift) == Keys.Shift) mod |= WinHotKey.KeyModifiers.Shift;
            // A failed registration does not add to HotKeys, so its id is tried again by the next
            // shortcut.
            int id = HotKeys.Count + 1;
            try
            {
                // A false result (for example, when the key is already taken) or a missing native
                // entry point leaves the node without a hot key. Loading the tree goes on.
                if (WinHotKey.RegisterHotKey(this.Handle, id, mod, key & Keys.KeyCode))
                    HotKeys[id] = tag;
            }
            catch (EntryPointNotFoundException)
            {
                //Mono没有RegisterHotKey
            }
            catch (DllNotFoundException)
            {
            }
        }

        private void UnregisterHotKeys()
        {
            // The dictionary is cleared only after the loop, because removing entries while
            // enumerating Keys would throw.
            foreach (int id in HotKeys.Keys)
            {
                WinHotKey.UnregisterHotKey(this.Handle, id);
            }
            HotKeys.Clear();
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_HOTKEY)
            {
                TreeNodeTag tag;
                // Ids not in the dictionary are ignored. The message still goes on to
                // base.WndProc.
                if (HotKeys.TryGetValue(m.WParam.ToInt32(), out tag))
                    OpenNode(tag);
            }
            base.WndProc(ref m);
        }

        private void tsmiRebuild_Click(object sender, EventArgs e)
        {
            // After the rebuild, LoadTree also re-registers the hot keys from the new files.
            DataManage.Update();
            LoadTree();
        }
        #endregion

        #region 窗口
        /// <summary>
        /// Opens url in the page window whose target name is target, or in a new one. A script page
        /// (about:ROOT?xmls=file&amp;...) runs at once in ChildContent.Navigate.
        /// </summary>
        public void OpenWindow(string url, string target)
        {
            ChildContent win = null;
            // An empty target or "_blank" always creates a new, unnamed window. Any other target
            // is looked up by name, and then by address.
            if (!string.IsNullOrEmpty(target) && target != "_blank")
                win = FindWindow(target);
            if (win == null)
            {
                win = new ChildContent();
                // A named target that is not found creates a window with that name, so the next
                // call with the same target reuses it. For example, calling
                // OpenWindow("a.htm","main") and then OpenWindow("b.htm","main") gives one window
                // showing b.htm.
                if (!string.IsNullOrEmpty(target) && target != "_blank")
                    win.setWindowName(target);
                // The tab shows the url until the page sets its own title. The window is docked
                // before Navigate, so navigation runs in a shown control.
                win.Text = url;
                win.Show(this.dockPanel, DockState.Document);
            }
            else
            {
                win.Activate();
            }
            win.Navigate(url);
        }

        /// <summary>
        /// The page window with this target name or address; an empty name gives the active one.
        /// </summary>
        public ChildContent FindWindow(string name)
        {
            if (string.IsNullOrEmpty(name))
                return ActiveChild;
            ChildContent byUrl = null;
            // A name match returns at once, wherever it is in the list. Otherwise the first
            // window, in dock panel order, whose address equals name is returned. This is null
            // when neither matches.
            foreach (IDockContent c in this.dockPanel.Contents)
            {
                ChildContent win = c as ChildContent;
                if (win == null)
                    continue;
                if (win.TargetName == name)
                    return win;
                if (byUrl == null && win.Address == name)
                    byUrl = win;
            }
            return byUrl;
        }

        private List<ChildContent> GetWindows(ChildContent win)
        {
            List<ChildContent> list = new List<ChildContent>();
            // A window in a pane limits the list to that pane's tabs in their tab order. A null
            // window, or one not yet in a pane, gives every page window in the dock panel. The
            // list is a copy, so closing windows while walking it does not change the collection
            // being enumerated.
            IEnumerable<IDockContent> contents = (win != null && win.Pane != null) ? win.Pane.Contents : this.dockPanel.Contents;
            foreach (IDockContent c in contents)
            {
                if (c is ChildContent)
                    list.Add((ChildContent)c);
            }
            return list;
        }

        public void CloseAllWindow()
        {
            // Only page windows are closed. The navigation, output and task panes stay open.
            foreach (ChildContent c in GetWindows(null))
                c.Close();
        }

        public void CloseOtherWindow(ChildContent win)
        {
            foreach (ChildContent c in GetWindows(win))
                if (c != win) c.Close();
        }

        public void CloseLeftWindow(ChildContent win)
        {
            List<ChildContent> list = GetWindows(win);
            // If win is not in the list, IndexOf gives -1. CloseLeftWindow then closes nothing,
            // and CloseRightWindow's loop starts at 0.
            int i = list.IndexOf(win);
            for (int k = 0; k < i; k++)
                list[k].Close();
        }

        public void CloseRightWindow(ChildContent win)
        {
            List<ChildContent> list = GetWindows(win);
            int i = list.IndexOf(win);
            for (int k = i + 1; k < list.Count; k++)
                list[k].Close();
        }

        public object InvokeScript(string name, string scriptName, object[] args)
        {
            // These lookups go through FindWindow, so name may be a target name or an address, and
            // an empty name means the active page window.
            ChildContent win = FindWindow(name);
            if (win == null)
                return null;
            return win.InvokeScript(scriptName, args);
        }

        public void InsertScript(string name, string script)
        {
            ChildContent win = FindWindow(name);
            if (win != null)
                win.InsertScript(script);
        }

        /// <summary>
        /// A window that is not there counts as complete, as BrowserWindow.IsComplete does.
        /// </summary>
        public bool GetWindowStatus(string name)
        {
            ChildContent win = FindWindow(name);
            if (win == null)
                return true;
            return win.Complete;
        }

        public object GetWindowImage(string name, string src)
        {
            ChildContent win = FindWindow(name);
            if (win == null)
                return null;
            return win.GetImage(src);
        }

        public string GetWindowName(string url)
        {
            // FindWindow also matches target names, so a name passed here returns that same
            // window's name.
            ChildContent win = FindWindow(url);
            if (win == null)
                return null;
            return win.getWindowName();
        }

        public string GetActiveWindowUrl()
        {
            ChildContent win = ActiveChild;
            if (win == null)
                return null;
            return win.getUrl();
        }

        public string GetWindowUrl(string name)
        {
            ChildContent win = FindWindow(name);
            if (win == null)
                return null;
            return win.getUrl();
        }

        public void ExecCommand(string name, string cmd, bool showUI, object value)
        {
            ChildContent win = FindWindow(name);
            if (win != null)
                win.execCommand(cmd, showUI, value);
        }

        public void ActiveWindow(string name)
        {
            ChildContent win = FindWindow(name);
            if (win != null)
                win.Activate();
        }

        public string GetDocumentText(string name)
        {
            ChildContent win = FindWindow(name);
            // Document is null before any page has loaded, and null is returned then rather than
            // reading DocumentText.
            if (win == null || win.webBrowser1.Document == null)
                return null;
            return win.webBrowser1.DocumentText;
        }

        public string GetBodyText(string name)
        {
            ChildContent win = FindWindow(name);
            // Each step of the Document.Body chain is checked, so a window without a loaded body
            // gives null.
            if (win == null || win.webBrowser1.Document == null || win.webBrowser1.Document.Body == null)
                return null;
            return win.webBrowser1.Document.Body.InnerText;
        }

        /// <summary>
        /// Shows the message text to the user; with a url, OK opens it in the window named target.
        /// </summary>
        public void SendMessage(string text, string url, string target)
        {
            // Without a url, only OK is offered. With one, the url is shown on a second line, and
            // Cancel opens nothing.
            if (string.IsNullOrEmpty(url))
            {
                MessageBox.Show(this, text, this.Text);
            }
            else if (MessageBox.Show(this, text + "\r\n" + url, this.Text, MessageBoxButtons.OKCancel) == DialogResult.OK)
            {
                OpenWindow(url, target);
            }
        }
        #endregion

        #region 状态
        public void SetStatusText(string text)
        {
            this.toolStripStatusText.Text = text;
        }

        public void SetProgress(int current, int max)
        {
            // A non-positive maximum hides the bar and resets it to 0.
            if (max <= 0)
            {
                this.toolStripProgressBar.Visible = false;
                this.toolStripProgressBar.Value = 0;
                return;
            }
            this.toolStripProgressBar.Visible = true;
            // Maximum is set before Value, so the new value is checked against the new range.
            // Math.Min keeps Value within Maximum, which ProgressBar would otherwise reject with
            // an exception. For example, (150, 100) shows 100.
            this.toolStripProgressBar.Maximum = max;
            this.toolStripProgressBar.Value = Math.Min(current, max);
        }

        public void SetAddress(string url)
        {
            this.comboAddress.Text = url;
        }

        public void UpdateButtonStatus(bool back, bool forward)
        {
            this.btnBack.Enabled = back;
            this.btnForward.Enabled = forward;
        }

        public void SetTaskStatus()
        {
            // The task count comes from BrowserWin, the browser count from XMLSHtmlElement and the
            // download count from XMLSWebRequest.
            this.toolStripStatusTask.Text = "任务:" + BrowserWin.GetTaskCount() + " 浏览器:" + XMLSHtmlElement.GetBrowserCount() + " 下载:" + XMLSTag.XMLSWebRequest.GetDownloadCount();
        }

        public void SetOutStatus()
        {
            this.toolStripStatusOut.Text = "输出:" + OutputWindow.GetLength();
        }

        private void dockPanel_ActiveDocumentChanged(object sender, EventArgs e)
        {
            // This runs on any content's VisibleChanged, including when it hides. If the active
            // document is not a page window, the address box and buttons keep their last state.
            ChildContent win = ActiveChild;
            if (win != null)
            {
                SetAddress(win.Address);
                UpdateButtonStatus(win.CanBack(), win.CanForward());
            }
        }
        #endregion

        #region 收藏和历史
        /// <summary>
        /// Rebuilds the favourites menu from favorites.xml: the fixed items stay, the links follow.
        /// </summary>
        public void ReloadFavi()
        {
            // The first two entries are the menu's fixed items. Everything from index 2 on is a
            // favourite link from an earlier load.
            while (this.tsmiFavorites.DropDownItems.Count > 2)
                this.tsmiFavorites.DropDownItems.RemoveAt(2);
            foreach (string[] f in OrganizeFavorites.LoadFavorites())
            {
                // Each entry is { url, text, target }. The caption is the text, the tooltip is the
                // url, and the whole array goes into Tag for the click handler.
                ToolStripMenuItem item = new ToolStripMenuItem(f[1]);
                item.ToolTipText = f[0];
                item.Tag = f;
                item.Click += new EventHandler(tsmiFavoriteItem_Click);
                this.tsmiFavorites.DropDownItems.Add(item);
            }
        }

        private void tsmiFavoriteItem_Click(object sender, EventArgs e)
        {
            string[] f = (string[])((ToolStripItem)sender).Tag;
            // An empty saved target opens the favourite in a new window.
            OpenWindow(f[0], f[2]);
        }

        private void tsmiAddFavorite_Click(object sender, EventArgs e)
        {
            if (ActiveChild != null)
                ActiveChild.addFavi();
        }

        /// <summary>
        /// Puts a closed page at the top of the history menu, once, keeping the last 20.
        /// </summary>
        public void AddHistory(string url, string target)
        {
            // Blank pages are not recorded.
            if (string.IsNullOrEmpty(url) || url == "about:blank")
                return;
            // Entries are matched by the url kept in ToolTipText, so a url reopened and closed
            // again moves to the top instead of appearing twice. The loop runs backwards so
            // RemoveAt does not skip the next item.
            for (int i = this.tsmiHistory.DropDownItems.Count - 1; i >= 0; i--)
            {
                if (this.tsmiHistory.DropDownItems[i].ToolTipText == url)
                    this.tsmiHistory.DropDownItems.RemoveAt(i);
            }
            ToolStripMenuItem item = new ToolStripMenuItem(url);
            item.ToolTipText = url;
            // The target is kept so the history click reopens the page in a window with the same
            // name.
            item.Tag = target;
            item.Click += new EventHandler(tsmiHistoryItem_Click);
            this.tsmiHistory.DropDownItems.Insert(0, item);
            // Trimming at HistoryCount drops the oldest entries. For example, with 20 items,
            // inserting one makes 21, and the item at index 20 is removed.
            while (this.tsmiHistory.DropDownItems.Count > HistoryCount)
                this.tsmiHistory.DropDownItems.RemoveAt(HistoryCount);
        }

        private void tsmiHistoryItem_Click(object sender, EventArgs e)
        {
            ToolStripItem item = (ToolStripItem)sender;
            OpenWindow(item.ToolTipText, item.Tag as string);
        }
        #endregion

        #region 工具栏和菜单
        private void btnBack_Click(object sender, EventArgs e)
        {
            if (ActiveChild != null) ActiveChild.GoBack();
        }

        private void btnForward_Click(object sender, EventArgs e)
        {
            if (ActiveChild != null) ActiveChild.GoForward();
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            if (ActiveChild != null) ActiveChild.GoRefresh();
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            if (ActiveChild != null) ActiveChild.GoStop();
        }

        private void btnHome_Click(object sender, EventArgs e)
        {
            // The home page goes to the active window only through its target name. With no active
            // page, "_blank" opens a new window.
            OpenWindow(Convert.ToString(XMLSGlobal.Application["home"]), ActiveChild != null ? ActiveChild.TargetName : "_blank");
        }

        private void btnGo_Click(object sender, EventArgs e)
        {
            // An empty address is ignored. A typed address replaces the active page when that page
            // has a target name.
            if (this.comboAddress.Text != "")
                OpenWindow(this.comboAddress.Text, ActiveChild != null ? ActiveChild.TargetName : "_blank");
        }

        private void comboAddress_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the address box does the same as the Go button.
            if (e.KeyCode == Keys.Enter)
                btnGo_Click(sender, e);
        }

        private void tsmiSaveAs_Click(object sender, EventArgs e)
        {
            if (ActiveChild != null) ActiveChild.ShowSaveAsDialog();
        }

        private void tsmiPageSetup_Click(object sender, EventArgs e)
        {
            if (ActiveChild != null) ActiveChild.ShowPrintDialog();
        }

        private void tsmiPrint_Click(object sender, EventArgs e)
        {
            if (ActiveChild != null) ActiveChild.Print();
        }

        private void tsmiPrintPreview_Click(object sender, EventArgs e)
        {
            if (ActiveChild != null) ActiveChild.ShowPrintPreviewDialog();
        }

        private void tsmiExit_Click(object sender, EventArgs e)
        {
            // Close raises FormClosing, which releases the hot keys and calls Program.Exit.
            this.Close();
        }

        private void tsmiFind_Click(object sender, EventArgs e)
        {
            if (ActiveChild != null) ActiveChild.Find();
        }

        private void tsmiViewSource_Click(object sender, EventArgs e)
        {
            if (ActiveChild != null) ActiveChild.ViewSource();
        }

        private void tsmiNavigate_Click(object sender, EventArgs e)
        {
            // Show with only the dock panel brings a closed or hidden pane back into the dock
            // panel.
            this.NavigateWindow.Show(this.dockPanel);
        }

        private void tsmiOutput_Click(object sender, EventArgs e)
        {
            this.OutputWindow.Show(this.dockPanel);
        }

        private void tsmiTask_Click(object sender, EventArgs e)
        {
            this.BrowserWin.Show(this.dockPanel);
        }

        private void tsmiInternetOptions_Click(object sender, EventArgs e)
        {
            if (ActiveChild != null) ActiveChild.InternetOptions();
        }

        private void tsmiOptions_Click(object sender, EventArgs e)
        {
            OptionDlg dlg = new OptionDlg();
            // The options dialog is modal to the main window.
            dlg.ShowDialog(this);
        }

        #endregion
    }
}
