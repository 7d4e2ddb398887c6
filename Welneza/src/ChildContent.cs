/*
 * Shows one browser tab in the docking main window and runs the program's script pages inside it.
 * Navigations to about: addresses other than about:blank are cancelled in
 * WebBrowser_BeforeNavigate2; the XMLS engine runs the script and its output is loaded as
 * DocumentText, while other addresses go to the WebBrowser itself. Address, the Back and Forward
 * lists and IsAddBack keep a history that covers these generated pages, alongside the browser's
 * own history. Page script reaches the public methods through ObjectForScripting, which the
 * ComVisible attribute allows, and popups become new tabs placed after this one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using mshtml;
using WELVINIA;
using XMLSCore;
using XMLSTag;
using WeifenLuo.WinFormsUI.Docking;

namespace Welneza
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public partial class ChildContent : DockContent
    {
        /// <summary>
        /// Address of the page this tab shows, updated by AddBack. History, favorites, relative
        /// requests and execute all read it.
        /// </summary>
        public string Address;
        /// <summary>
        /// Window name; it defaults to the creation time in ticks unless setWindowName changes it.
        /// </summary>
        public string TargetName;
        /// <summary>
        /// Back and Forward are used as stacks whose last element is the top.
        /// </summary>
        List<string> Back;
        List<string> Forward;
        /// <summary>
        /// GoBack clears this so the next AddBack does not push the page being left; AddBack sets
        /// it back to true.
        /// </summary>
        bool IsAddBack;//后退的时候是否壮体前进堆栈。
        /// <summary>
        /// Reset by each BeforeNavigate2 and set by the first NavigateComplete2 after it, so
        /// EnterWindow runs once per navigation.
        /// </summary>
        bool IsLoad;
        /// <summary>
        /// Set by a click in the document and cleared by BeforeNavigate2 and NewWindow3, so
        /// NewWindow3 can tell a clicked link from a script popup.
        /// </summary>
        public bool UserClick;//标识是否是用户的点击事件

        /// <summary>
        /// Command group passed to IOleCommandTarget.Exec together with the MiscCommandTarget ids.
        /// </summary>
        private Guid cmdGuid; //指令集

        private IContainer components = null;
        public WebBrowser webBrowser1;

        /// <summary>
        /// Command ids within cmdGuid: Find is 1, ViewSource 2, Options 3.
        /// </summary>
        private enum MiscCommandTarget
        {
            Find = 1,
            ViewSource,
            Options
        }

        public ChildContent()
        {
            Address = "about:blank";
            TargetName = DateTime.Now.Ticks.ToString();
            this.Back = new List<string>();
            this.Forward = new List<string>();
            this.IsAddBack = true;
            this.cmdGuid = new Guid("ED016940-BD5B-11CF-BA4E-00C04FD70816");
            // Builds the tab's context menu: the close variants plus a command that re-docks the
            // tab on the right.
            ContextMenuStrip contextMenuStrip = new ContextMenuStrip();
            ToolStripSeparator toolStripSeparator;
            toolStripSeparator = new ToolStripSeparator();
            ToolStripMenuItem menuItem1 = new ToolStripMenuItem();
            ToolStripMenuItem menuItem2 = new ToolStripMenuItem();
            ToolStripMenuItem menuItem3 = new ToolStripMenuItem();
            ToolStripMenuItem menuItem4 = new ToolStripMenuItem();
            ToolStripMenuItem menuItem5 = new ToolStripMenuItem();
            ToolStripMenuItem menuItem6 = new ToolStripMenuItem();
            menuItem1.Name = "tsmiClose";
            menuItem1.Size = new Size(98, 22);
            menuItem1.Text = "关闭";
            menuItem1.Click += new EventHandler(tsmiClose_Click);

            menuItem2.Name = "tsmiOther";
            menuItem2.Size = new Size(98, 22);
            menuItem2.Text = "关闭其它窗口";
            menuItem2.Click += new EventHandler(tsmiCloseOther_Click);

            menuItem3.Name = "tsmiCloseAll";
            menuItem3.Size = new Size(98, 22);
            menuItem3.Text = "关闭所有窗口";
            menuItem3.Click += new EventHandler(tsmiCloseAll_Click);

            menuItem4.Name = "tsmiCloseLeft";
            menuItem4.Size = new Size(98, 22);
            menuItem4.Text = "关闭左边窗口";
            menuItem4.Click += new EventHandler(tsmiCloseLeft_Click);


            menuItem5.Name = "tsmiCloseRight";
            menuItem5.Size = new Size(98, 22);
            menuItem5.Text = "关闭右边窗口";
            menuItem5.Click += new EventHandler(tsmiCloseRight_Click);

            menuItem6.Name = "tsmiTools";
            menuItem6.Size = new Size(98, 22);
            menuItem6.Text = "拆分为单个窗口";
            menuItem6.Click += new EventHandler(tsmiTools_Click);

            contextMenuStrip.Items.AddRange(new ToolStripItem[] { menuItem1,menuItem2,toolStripSeparator, menuItem3, menuItem4,menuItem5,new ToolStripSeparator(),menuItem6});
            contextMenuStrip.Name = "tsmiClose";
            contextMenuStrip.Size = new Size(99, 26);
            this.TabPageContextMenuStrip = contextMenuStrip;
            // InitializeComponent creates webBrowser1, so ObjectForScripting can only be set after
            // it; NavigateComplete2 later narrows it page by page.
            InitializeComponent();
            webBrowser1.ObjectForScripting = this;
        }

        private void tsmiClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void tsmiCloseAll_Click(object sender, EventArgs e)
        {
             Program.MainForm.CloseAllWindow();
        }

        private void tsmiCloseLeft_Click(object sender, EventArgs e)
        {
            Program.MainForm.CloseLeftWindow(this);
        }

        private void tsmiCloseRight_Click(object sender, EventArgs e)
        {
            Program.MainForm.CloseRightWindow(this);
        }


        private void tsmiCloseOther_Click(object sender, EventArgs e)
        {
             Program.MainForm.CloseOtherWindow(this);
        }

        private void tsmiTools_Click(object sender, EventArgs e)
        {
            // Re-docks this tab to the right-hand side, out of the document tabs.
            this.Show(Program.MainForm.dockPanel, DockState.DockRight);
        }

        public bool Complete
        {
            get { return this.webBrowser1.ReadyState == WebBrowserReadyState.Complete; }
        }

        /// <summary>
        /// Runs a script page and shows its output. The environment is built from root, file and
        /// query in Core mode, and the script is parsed only when loading succeeds. The buffer is
        /// written to DocumentText either way, so a failed load still shows whatever the
        /// environment buffered. Status text changes only when this is the active tab.
        /// </summary>
        public void Navigate(string root, string file, NameValueCollection query)
        {
            if (Program.MainForm.ActiveMdiChild == this) {
                Program.MainForm.SetStatusText("加载中...");
            }
            XMLSEnviron environ = new XMLSEnviron(root, file, query, XMLSMode.Core);
            XMLSScript script = new XMLSScriptExtend();
            if (environ.Load(script))
            {
                XMLSShell shell = new XMLSShell(script, environ);
                shell.Parse();
            }
            this.webBrowser1.DocumentText = environ.GetBuffer();
            this.EnterWindow();
            if (Program.MainForm.ActiveMdiChild == this)
            {
                Program.MainForm.SetStatusText("完成");
            }
            
        }

        public void TitleChange(string title)
        {
            this.Text = title;
        }
        // 添加收藏
        public void addFavi()
        {
            // Shows the favorites dialog modally, then has the main form reload the favorites
            // list.
            OrganizeFavorites org = new OrganizeFavorites(Address,this.Text);
            org.ShowDialog();
            Program.MainForm.ReloadFavi();
        }

        public void addFavorite(string text, string url)
        {
            OrganizeFavorites org = new OrganizeFavorites(url,text);
            org.ShowDialog();
            Program.MainForm.ReloadFavi();
        }

        public void addFavoriteEx(string text, string url, string target)
        {
            OrganizeFavorites org = new OrganizeFavorites(url,text,target);
             org.ShowDialog();
             Program.MainForm.ReloadFavi();
        }

        /// <summary>
        /// Records a move to url. about:blank is ignored, and reaching the current Address again
        /// changes nothing. Otherwise the current Address is pushed onto Back, unless it is already
        /// on top or IsAddBack is off, and url becomes Address. Example: at page A, going to B
        /// pushes A and going on to C pushes B; after GoBack from C the flag is off, so returning
        /// to B pushes nothing.
        /// </summary>
        private void AddBack(string url)
        {
            if (url != "about:blank")
            {
                if (url == Address)//如果和地址栏相同，则不添加
                    return;
                if (Back.Count > 0)
                {//如果不相同，则在后退中查找
                    if (Back[Back.Count - 1] != Address)
                    {//栏前地址不再列表尾部，添加新的地址
                        if (this.IsAddBack)
                        {
                            Back.Add(Address);
                        }
                        IsAddBack = true;
                    }
                }
                else //如果首部，且当前地址栏不为空，且允许添加，则添加当前地址栏地址
                    if (Address != "about:blank" && IsAddBack)
                    Back.Add(Address);
                Address = url;
                IsAddBack = true;
            }
        }


        private void WebBrowser_NavigateComplete2(object pDisp, ref object URL)
        {
            //window.external只给程序自己的页面：写入的脚本页（about:）和application文件夹里的页面
            Uri url = this.webBrowser1.Url;
            // Only about: pages and pages under XMLSGlobal.Directory get this object as
            // window.external. Any other page gets null, so its script cannot call these methods.
            this.webBrowser1.ObjectForScripting = (url.Scheme == "about" || new Uri(XMLSGlobal.Directory).IsBaseOf(url)) ? this : null;
            // One navigation can raise this event more than once, so EnterWindow runs only on the
            // first completion after a BeforeNavigate2.
            if (!IsLoad)
            {
                EnterWindow();
                IsLoad = true;
            }
            if (this.webBrowser1.Url.ToString() != "about:blank")
            {
                AddBack(this.webBrowser1.Url.ToString());
            } 
            // The shared address bar and buttons follow only the active tab.
            if (Program.MainForm.ActiveMdiChild == this)
            {
                Program.MainForm.SetAddress(this.Address);
                Program.MainForm.UpdateButtonStatus(CanBack(), CanForward());
            }
        }

        private void WebBrowser_BeforeNavigate2(object pDisp, ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel)
        {
            // Each navigation starts a new load and consumes any pending user click.
            IsLoad = false;
            UserClick = false;
            Uri uri = new System.Uri(URL.ToString());
            // A script page: the browser's navigation is cancelled and the page is generated here
            // instead, with AbsolutePath as the root and the xmls query value as the file.
            if (uri.Scheme == "about" && uri.AbsolutePath!="blank") {
                Cancel = true;
                NameValueCollection query = XMLSHelper.GetQueryString(uri.Query,true);
                string file = query["xmls"];
                // Posted form data arrives as bytes. It is decoded as ASCII and a trailing NUL is
                // trimmed. Its fields then override query fields of the same name, so query
                // xmls=a.xml with posted x=1 gives both xmls=a.xml and x=1.
                if (PostData != null)
                {
                    string post = Encoding.ASCII.GetString(PostData as byte[]);
                    if (post.EndsWith("\0")) {
                        post = post.Substring(0, post.Length - 1);
                    }
                    NameValueCollection qr = XMLSHelper.GetQueryString(post, true);
                    foreach (string k in qr.AllKeys)
                    {
                        query[k] = qr[k];
                    }
                }
                // AddBack runs before Navigate, so Address already holds the new URL while the
                // page is generated and when the address bar is updated.
                AddBack(URL.ToString());
                this.Navigate(uri.AbsolutePath, file, query);
            }
        }


       
        /// <summary>
        /// Either this tab's own list or the browser's history is enough.
        /// </summary>
        public bool CanBack()
        {
            if (Back.Count > 0 || this.webBrowser1.CanGoBack)
                return true;
            return false;
        }

        public bool CanForward()
        {
            if (Forward.Count > 0 || this.webBrowser1.CanGoForward)
                return true;
            return false;
        }

        public void GoBack()
        {
            // Cleared first so the AddBack triggered by this navigation does not push the page
            // being left back onto Back.
            IsAddBack = false;
            if (Back.Count > 0)
            {
                string url = Back[Back.Count - 1];
                Back.RemoveAt(Back.Count - 1);
                Program.MainForm.UpdateButtonStatus(CanBack(), CanForward());
                // An entry equal to the current address is just dropped; nothing loads and Forward
                // is unchanged.
                if (url == Address)
                    return;
                this.Forward.Add(Address);
                // Ordinary pages are in the browser's history, so its own GoBack is used. Script
                // pages never were real browser navigations and are regenerated through Navigate.
                if (!url.StartsWith("about:"))
                    this.webBrowser1.GoBack();
                else
                    this.Navigate(url);
            }
            else if (this.webBrowser1.CanGoBack)
                this.webBrowser1.GoBack();            
        }

        public void GoForward()
        {
            
            // Unlike GoBack, this leaves IsAddBack true, so the resulting AddBack pushes the
            // current page onto Back.
            if (Forward.Count > 0)
            {
                string url = Forward[Forward.Count - 1];
                Forward.RemoveAt(Forward.Count - 1);
                Program.MainForm.UpdateButtonStatus(CanBack(), CanForward());
                if (!url.StartsWith("about:"))
                    this.webBrowser1.GoForward();
                else
                    this.Navigate(url);
            }
            else if (this.webBrowser1.CanGoForward)
                this.webBrowser1.GoForward();
            
           
        }

        public void GoRefresh()
        {
            //Mono的WebBrowser写入DocumentText后Url为null（IE为about:blank）
            if (this.webBrowser1.Url != null && this.webBrowser1.Url.ToString() != "about:blank")
                this.webBrowser1.Refresh();
            else
                this.Navigate(Address);
        }

        public void GoStop()
        {
            this.webBrowser1.Stop();
        }


        public void setWindowName(string name)
        {
            this.TargetName = name;
        }

        public string getWindowName()
        {
            return this.TargetName;
        }

        public void Navigate(string url)
        {
            Uri uri;
            // Only absolute about: addresses other than about:blank are handled here. Everything
            // else, including relative or unparsable text, goes to the browser.
            if (Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.Scheme == "about" && uri.AbsolutePath != "blank")
            {
                //Mono的WebBrowser不触发导航事件：脚本页直接走BeforeNavigate2，再像NavigateComplete2那样更新地址栏
                object u = url, none = null;
                bool cancel = false;
                // No post data is passed, so only the URL's query reaches the script. Cancel is
                // not checked, because the browser was never asked to navigate.
                WebBrowser_BeforeNavigate2(null, ref u, ref none, ref none, ref none, ref none, ref cancel);
                if (Program.MainForm.ActiveMdiChild == this)
                {
                    Program.MainForm.SetAddress(this.Address);
                    Program.MainForm.UpdateButtonStatus(CanBack(), CanForward());
                }
                return;
            }
            this.webBrowser1.Navigate(url);
        }

        private void webBrowser1_StatusTextChanged(object sender, EventArgs e)
        {
            if (Program.MainForm.ActiveMdiChild == this)
            {
                Program.MainForm.SetStatusText(this.webBrowser1.StatusText);
            }
        }

        private void webBrowser1_ProgressChanged(object sender, WebBrowserProgressChangedEventArgs e)
        {
            if (Program.MainForm.ActiveMdiChild == this)
            {
                // A positive progress value updates the bar; otherwise the bar is reset once the
                // document is complete.
                if (e.CurrentProgress > 0 && e.MaximumProgress > 0)
                {
                    Program.MainForm.SetProgress(Convert.ToInt32(e.CurrentProgress), Convert.ToInt32(e.MaximumProgress));
                }
                else if (this.webBrowser1.ReadyState == WebBrowserReadyState.Complete)
                {
                    Program.MainForm.SetProgress(0, 0);
                }
            }
        }

        private void WebBrowser_NewWindow3(ref object ppDisp, ref bool Cancel, uint dwFlags, string bstrUrlContext, string bstrUrl)
        {
            // The browser's own popup is always cancelled. A new tab is placed after this one when
            // the user clicked, when Program.PopupWindow is false, or when the opening page is not
            // this tab's Address; otherwise the popup is dropped.
            Cancel = true;
            if (this.UserClick || !Program.PopupWindow || bstrUrlContext!=Address)
            {
                UserClick = false;
                ChildContent win = new ChildContent();
                win.Text = bstrUrl;
                win.Show(Program.MainForm.dockPanel, WeifenLuo.WinFormsUI.Docking.DockState.Document,this);
                win.Navigate(bstrUrl);
            }
        }

        public void Print()
        {
            // Opens the print dialog.
            this.webBrowser1.ShowPrintDialog();
        }

        public void ShowPrintPreviewDialog()
        {
            this.webBrowser1.ShowPrintPreviewDialog();
        }

        public void ShowPrintDialog()
        {
            // Opens the page setup dialog.
            this.webBrowser1.ShowPageSetupDialog();
        }

        public void ShowSaveAsDialog()
        {
            this.webBrowser1.ShowSaveAsDialog();
        }


        /// <summary>
        /// With null args the overload without arguments is used; a loaded Document is required.
        /// </summary>
        public object InvokeScript(string scriptName, object[] args)
        {
            if (args != null)
            {
                return this.webBrowser1.Document.InvokeScript(scriptName, args);
            }
            else
            {
                return this.webBrowser1.Document.InvokeScript(scriptName);
            }
        }

        /// <summary>
        /// Adds the code as a new script element in the first head element, so the current document
        /// must have a head.
        /// </summary>
        public void InsertScript(string script)
        {
            HtmlElement head = webBrowser1.Document.GetElementsByTagName("head")[0];
            HtmlElement scriptEl = webBrowser1.Document.CreateElement("script");
            IHTMLScriptElement element = (IHTMLScriptElement)scriptEl.DomElement;
            element.text = script;
            head.AppendChild(scriptEl);
        }

        // 打开一个文件框。
        public object openFile(string title, string filter)
        {
            // Returns the chosen path, or null when the dialog is cancelled.
            OpenFileDialog OpenFD = new OpenFileDialog();
            OpenFD.CheckFileExists = true;
            OpenFD.Multiselect = false;
            OpenFD.Filter = filter;
            OpenFD.Title = title;
            DialogResult result = OpenFD.ShowDialog();
            if (result == DialogResult.OK)
            {
                return OpenFD.FileName;
            }
            else {
                return null;
            }
        }

        public object saveFile(string title, string filter, string filename)
        {
            SaveFileDialog SaveFileD = new SaveFileDialog();
            if (filename != null)
                SaveFileD.FileName = filename;
            // filename pre-fills the name when given, and RestoreDirectory puts the process's
            // current directory back after the dialog closes.
            SaveFileD.RestoreDirectory = true;
            SaveFileD.Filter = filter;
            SaveFileD.Title = title;
            DialogResult result = SaveFileD.ShowDialog();
            if (result == DialogResult.OK)
            {
                return SaveFileD.FileName;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a string array of all selected paths, or null when cancelled.
        /// </summary>
        public object openFileList(string title, string filter)
        {
            OpenFileDialog OpenFD = new OpenFileDialog();
            OpenFD.CheckFileExists = true;
            OpenFD.Multiselect = true;
            OpenFD.Filter = filter;
            OpenFD.Title = title;
            DialogResult result = OpenFD.ShowDialog();
            if (result == DialogResult.OK)
            {
                return OpenFD.FileNames;
                
            }
            else
            {
                return null;
            }
        }

        public object folderBrowser(string path)
        {
            FolderBrowserDialog folder = new FolderBrowserDialog();
            if (path != null)
            {
                folder.SelectedPath = path;
            }
            if (folder.ShowDialog() == DialogResult.OK)
            {
                return folder.SelectedPath;
            }
            else {
                return null;
            }
        }
        public void openFolder(string path)
        {
            // path is parsed as a Uri, so a local path or a file URI works, and LocalPath turns it
            // back into a Windows path. A trailing backslash opens that folder; otherwise Explorer
            // opens the containing folder with the item selected.
            Uri u = new Uri(path);
            if (path.EndsWith(@"\"))
            {
                System.Diagnostics.Process.Start("explorer.exe", u.LocalPath);
            }
            else {
                System.Diagnostics.ProcessStartInfo ProcessInfo = new System.Diagnostics.ProcessStartInfo("explorer.exe");
                ProcessInfo.Arguments = " /select," + u.LocalPath;
                System.Diagnostics.Process.Start(ProcessInfo);
            }
        }

        //用于获取Url。
        public string getUrl()
        {
            return Address;
        }

        //用于获取当前剪贴板HTML数据
        public object getClipboardHtml(string tag)
        {
            // Reads the clipboard's HTML as UTF-8 and returns a string array, or null when the
            // clipboard holds no HTML. With no tag, the whole text is one element. A tag such as
            // "img" returns each img element's outer HTML, and "img.src" returns each one's src
            // attribute instead.
            if (Clipboard.ContainsText(TextDataFormat.Html))
            {//读取到剪贴板的字符串
                MemoryStream StreamSource = (MemoryStream)Clipboard.GetData("Html Format");
                StreamSource.Position = 0;
                byte[] data = new byte[StreamSource.Length];
                StreamSource.Read(data, 0, (int)StreamSource.Length);
                string html = Encoding.UTF8.GetString(data);
                StreamSource.Close();
                if (tag != null)
                {
                    string[] tags = tag.Split(new char[]{'.'});

                    ArrayList code = XMLSHtmlExtract.OuterHtmlList(html, tags[0]);
                    // 特殊处理，提取主元素属性值
                    if (tags.Length > 1)
                    {
                        for (int i = 0; i < code.Count; i++)
                        {
                            code[i] = XMLSHtmlExtract.GetAttribute(code[i].ToString(), tags[1]);
                        }
                    }
                    return (string[])code.ToArray(typeof(string));
                }
                else {
                    return new string[] { html };
                }
            }
            return null;
        }

        public string request(string url) {
            // A URL starting with ? reuses the current page: with Address about:page?xmls=a.xml,
            // ?xmls=b.xml becomes about:page?xmls=b.xml.
            if (url.StartsWith("?"))
            {
                url = this.Address.Split('?')[0] + url;
            }
            try
            {
                XMLSUrl u = new XMLSUrl(url);
                // Runs the target script in Request mode and returns its buffer as text. A script
                // error or an exception is reported through AppCommand command 1 with the URL and
                // message, and null is returned.
                XMLSEnviron environ = new XMLSEnviron(u,XMLSMode.Request);
                XMLSScript script = new XMLSScriptExtend();
                if (environ.Load(script))
                {
                    XMLSShell shell = new XMLSShell(script, environ);
                    shell.Parse();
                }
                if (!environ.Error)
                {
                    return environ.Buffer.ToString();
                }
                else {
                    XMLSGlobal.AppCommand.Invoke(1, new object[] { url, environ.Buffer.ToString() });
                }
            }
            catch (Exception ex)
            {
                if (XMLSGlobal.AppCommand != null)
                {
                    XMLSGlobal.AppCommand.Invoke(1, new object[] { url, ex.Message });
                }
            }
            return null;
        }


        public void openWindow(string url,string target) {
            Program.MainForm.OpenWindow(url, target);
        }

        /// <summary>
        /// Calls one function of the current page's script. The script at Address is reloaded in
        /// Request mode, the function is looked up by name in environ.Method, and its node is run.
        /// Returns null when loading fails, the name is unknown, an error occurs, or the function
        /// ends without a Return.
        /// </summary>
        public object execute(string method, object values)
        {
            XMLSUrl u = new XMLSUrl(this.Address);
            XMLSEnviron environ = new XMLSEnviron(u, XMLSMode.Request);
            XMLSScript script = new XMLSScriptExtend();
            if (environ.Load(script))
            {
                XMLSFunction func;
                if (environ.Method.TryGetValue(method, out func))
                {
                    XMLSShell shell = new XMLSShell(script, environ);
                    if (values != null && !Convert.IsDBNull(values))
                    {
                        // values is a script array received through COM. It is unpacked to
                        // object[], and each element is bound to the function parameter with the
                        // same index, so there must be no more values than parameters.
                        object[] vars = DispatchHelpers.GetObjectArrayFrom__COMObjectArray(values);
                        for (int i = 0; i < vars.Length; i++)
                        {
                            shell.SetVarObject(func.Parameters[i], 270, vars[i]);
                        }
                    }
                    XMLSReturn ret = shell.Parse(func.Node);
                    if (!environ.Error)
                    {
                        if (ret == XMLSReturn.Return)
                        {
                            return shell.Return.Value;
                        }
                    }
                    else
                    {
                        XMLSGlobal.AppCommand.Invoke(1, new object[] { this.Address, environ.Buffer.ToString() });
                    }
                }
            }
            return null;
        }

        public void sendKeys(string keys)
        {
            // Keys go to whichever control has focus, so the browser is focused first; nothing is
            // sent while the tab cannot take focus.
            if (this.CanFocus)
            {
                this.webBrowser1.Focus();
                SendKeys.Send(keys);
            }
        }

        public void execCommand(string cmd,bool u,object v)
        {
            webBrowser1.Document.ExecCommand(cmd, u, v);
        }

        //重新获得焦点
        public void EnterWindow()
        {
            // Focuses the page only if this tab already holds focus, or if it is the active tab
            // while the main form is visible, so background tabs do not take focus.
            if (this.webBrowser1.Document != null)
            {
                if (this.ContainsFocus)
                {
                    webBrowser1.Document.Focus();
                }
                else
                {
                    if (Program.MainForm.ActiveMdiChild == this)
                    {
                        if (Program.MainForm.Visible)
                        {
                            webBrowser1.Document.Focus();
                        }
                    }
                }
            }
        }

        private void contextMenuStrip1_Click(object sender, EventArgs e)
        {
       
        }

        private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Each load yields a new document object, so the click handler is attached again on
            // every completion. With Program.ScriptError set, script errors are marked handled so
            // the browser shows no error dialog.
            HtmlDocument doc = this.webBrowser1.Document;
            doc.Click += new HtmlElementEventHandler(htmlDoc_Click);
            if (Program.ScriptError) {
                ((WebBrowser)sender).Document.Window.Error += new HtmlElementErrorEventHandler(Window_Error);
            }
        }
        void htmlDoc_Click(object sender, HtmlElementEventArgs e)
        {
            UserClick = true;
        }

        private void Window_Error(object sender, HtmlElementErrorEventArgs e)
        {
            e.Handled = true;
        }

        public Image GetImage(string Src)
        {
            // Finds the first image whose src contains Src, selects it in a control range, copies
            // it and reads the bitmap from the clipboard. Whatever the clipboard held before is
            // lost, and it is left empty. Returns null when no image matches.
            HTMLDocument doc = (HTMLDocument)webBrowser1.Document.DomDocument;
            HTMLBody body = (HTMLBody)doc.body;
            IHTMLControlRange bodyRange = (IHTMLControlRange)body.createControlRange();
            IHTMLImgElement imgEle = null;
            for (int i = 0; i < this.webBrowser1.Document.Images.Count; i++)
            {
                IHTMLImgElement candidate = (IHTMLImgElement)webBrowser1.Document.Images[i].DomElement;
                if (candidate.src != null && candidate.src.Contains(Src))
                {
                    imgEle = candidate;
                    break;
                }
            }
            if (imgEle == null)
            {
                return null;
            }
            bodyRange.add((IHTMLControlElement)imgEle);
            bodyRange.execCommand("Copy", false, null);
            Image bmp = Clipboard.GetImage();
            Clipboard.Clear();
            return bmp;
        }

        private void ChildContent_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Records the last address and window name in the main form's history when the tab
            // closes.
            Program.MainForm.AddHistory(this.Address,this.TargetName);
        }

        public void ViewSource()
        {
            IOleCommandTarget cmdt;
            object o = new object();
            try
            {
                // Exec on the document runs the browser's own view-source command; any failure is
                // shown in a message box.
                cmdt = (IOleCommandTarget)webBrowser1.Document.DomDocument;
                cmdt.Exec(ref cmdGuid, (uint)MiscCommandTarget.ViewSource, 0, ref o, ref o);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public void InternetOptions()
        {
            IOleCommandTarget cmdt;
            object o = new object();
            try
            {
                cmdt = (IOleCommandTarget)webBrowser1.Document.DomDocument;
                // Failures here are ignored silently, unlike in ViewSource and Find.
                cmdt.Exec(ref cmdGuid, (uint)MiscCommandTarget.Options, 0, ref o, ref o);
            }
            catch
            {
            }
        }

        public void Find()
        {
            IOleCommandTarget cmdt;
            object o = new object();
            try
            {
                cmdt = (IOleCommandTarget)webBrowser1.Document.DomDocument;
                cmdt.Exec(ref cmdGuid, (uint)MiscCommandTarget.Find, 0, ref o, ref o);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the browser fills the tab, and DocumentCompleted, Load and FormClosing
        /// are wired here. ChildContent_Load then adds the remaining browser events.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ChildContent));
            this.webBrowser1 = new WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = DockStyle.Fill;
            this.webBrowser1.Location = new Point(0, 0);
            this.webBrowser1.MinimumSize = new Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new Size(624, 468);
            this.webBrowser1.TabIndex = 0;
            this.webBrowser1.TabStop = false;
            this.webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(this.webBrowser1_DocumentCompleted);
            // 
            // ChildContent
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(624, 468);
            this.Controls.Add(this.webBrowser1);
            this.Font = new Font("宋体", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ChildContent";
            this.Text = "about:blank";
            this.Load += new EventHandler(this.ChildContent_Load);
            this.FormClosing += new FormClosingEventHandler(this.ChildContent_FormClosing);
            this.ResumeLayout(false);
        }


    }
}
