/*
 * Keeps a list view of tasks in which each row, keyed by URL or domain, is either a page load
 * added by Add or a hidden WebBrowserEx made by Create. For browser rows, the row's Tag holds the
 * browser and the browser's Tag holds the row. Every domain-based method therefore first finds the
 * row with IndexOfKey and then works on the browser behind it. Progress events write status text
 * back to the row, and Next attaches a follow-up location; only browsers that have one can be
 * shown in the main form's viewer. Create, Add, Remove and Close refresh the main form's task
 * status after changing the list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using System.Xml.Serialization;
using XMLSControls;
using XMLSTag;
using System.Drawing.Drawing2D;
using System.Runtime;

namespace Welneza
{
    public partial class BrowserWindow : DockContent
    {
        /// <summary>
        /// Each delegate matches the signature of the public method with the same suffix, so
        /// callers can pass those methods around as delegate-typed values.
        /// </summary>
        public delegate object delegateCreate(string domain,int grade);
        public delegate void delegateAdd(int ctrl, string url, string status);
        public delegate void delegateUpdate(string url, string status);
        public delegate void delegateRemove(string url);
        public delegate void delegateClose(string domain);
        public delegate object delegateInvokeScript(string domain, string method, object[] args);
        public delegate void delegateInsertScript(string domain, string script);
        public delegate bool delegateIsComplete(string domain);
        public delegate void delegateNext(string domain,string text, string go);
        public delegate object delegateDrawToBitmap(string domain, int w, int h);
        public delegate object delegateExist(string domain);
        public delegate void delegateOpen(string domain, string newUrl);
        public delegate void delegateShow(string domain);
        public Dictionary<string, WebBrowserEx> BrowserList = new Dictionary<string, WebBrowserEx>();
        public BrowserWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Adds a row keyed and labelled by url, with ctrl as its image index and status in the
        /// second column. A url already in the list is left unchanged, though the task status is
        /// still refreshed. The context menu treats image index 3 as a download that can be
        /// stopped.
        /// </summary>
        public void Add(int ctrl,string url, string status)
        {      
            int h = listViewThread.Items.IndexOfKey(url);
            if (h < 0)
            {
                ListViewItem item = listViewThread.Items.Add(url, url, ctrl);
                item.SubItems.Add(status);
            }            
            Program.MainForm.SetTaskStatus();
        }
        /// <summary>
        /// Only rewrites the status column of an existing row, and an unknown url is ignored
        /// without error. Index 1 is valid because Add and Create always give a row one subitem.
        /// </summary>
        public void Update(string url, string status)
        {         
            int h = listViewThread.Items.IndexOfKey(url);
            if (h >= 0)
            {
                listViewThread.Items[h].SubItems[1].Text = status;
            }
        }
        /// <summary>
        /// Counts every row, downloads and browsers alike.
        /// </summary>
        public int GetTaskCount()
        {
            return listViewThread.Items.Count;
        }
        /// <summary>
        /// A url with no row leaves the list unchanged, but the task status is still refreshed.
        /// </summary>
        public void Remove(string url)
        {
            listViewThread.Items.RemoveByKey(url);
            Program.MainForm.SetTaskStatus();
        }
        /// <summary>
        /// Returns the browser for domain and makes one on first use: a new row keyed by domain,
        /// with image index 2 and an empty status column, is linked both ways to a fresh 1024 by
        /// 768 browser. When the domain already has a row, its existing Tag is returned and grade
        /// is not applied. So Create(d, 5) followed by Create(d, -1) yields the first browser with
        /// the grade 5 options.
        /// </summary>
        public object Create(string domain,int grade)
        {
            int h = listViewThread.Items.IndexOfKey(domain);
            if (h < 0)
            {
                ListViewItem item = listViewThread.Items.Add(domain, "加载中...", 2);
                item.SubItems.Add("");
                WebBrowserEx browser = new WebBrowserEx();
                browser.Size = new Size(1024, 768);
                browser.EnableHtmlDocumentEventHandling = false;
                browser.FullScreen = false;
                browser.Location = new Point(0,0);
                browser.Name = "webBrowserEx1";
                browser.Offline = false;
                browser.OpenInNewWindow = false;
                browser.RegisterAsBrowser = false;
                browser.RegisterAsDropTarget = true;
                browser.ShowWebsiteInDesigner = false;                
                browser.TabIndex = 0;
                browser.TheaterMode = false;
                browser.ScrollBarsVisible = false;
                browser.Border3D = false;
                // grade picks the option flags: -1 and 1 block scripts, Java and ActiveX; 2 does
                // the same but also downloads images; 0 and 3 allow scripts only; 4 allows
                // scripts, Java and running ActiveX but not downloading it; 5 sets only image
                // download and silent mode. Any other value leaves Options at whatever the new
                // control starts with.
                switch (grade)
                {
                    case -1:
                        browser.Options = BrowserOptions.NoScripts | BrowserOptions.NoJava |
                            BrowserOptions.NoRunActiveXControls | BrowserOptions.NoDownloadActiveXControls |
                            BrowserOptions.NoClientPull | BrowserOptions.Silent;
                        break;
                    case 0:
                        browser.Options = BrowserOptions.NoJava |
                            BrowserOptions.NoRunActiveXControls | BrowserOptions.NoDownloadActiveXControls |
                            BrowserOptions.NoClientPull | BrowserOptions.Silent;
                        break;
                    case 1:
                        browser.Options = BrowserOptions.NoScripts | BrowserOptions.NoJava |
                            BrowserOptions.NoRunActiveXControls | BrowserOptions.NoDownloadActiveXControls |
                            BrowserOptions.NoClientPull | BrowserOptions.Silent;
                        break;
                    case 2:
                        browser.Options = BrowserOptions.DownloadImages | BrowserOptions.NoScripts | BrowserOptions.NoJava |
                            BrowserOptions.NoRunActiveXControls | BrowserOptions.NoDownloadActiveXControls |
                            BrowserOptions.NoClientPull | BrowserOptions.Silent;
                        break;
                    case 3:
                        browser.Options = BrowserOptions.NoJava |
                            BrowserOptions.NoRunActiveXControls | BrowserOptions.NoDownloadActiveXControls |
                            BrowserOptions.NoClientPull | BrowserOptions.Silent;
                        break;
                    case 4:
                        browser.Options = BrowserOptions.DownloadImages | 
                            BrowserOptions.NoDownloadActiveXControls |
                            BrowserOptions.NoClientPull | BrowserOptions.Silent;
                        break;
                    case 5:
                        browser.Options = BrowserOptions.DownloadImages | BrowserOptions.Silent;
                        break;
                }
                // Both handlers work only from the sender and its Tag, so one pair of methods
                // serves every browser made here.
                browser.NewWindow += new AxSHDocVw.DWebBrowserEvents2_NewWindow2EventHandler(OnNewWindow);
                browser.ProgressChange 
                    += new AxSHDocVw.DWebBrowserEvents2_ProgressChangeEventHandler(OnProgressChange);
                // The two-way link lets progress events find the row from the browser, and lets
                // domain lookups find the browser from the row.
                browser.Tag = item;
                item.Tag = browser;
                Program.MainForm.SetTaskStatus();
                return browser;
            }            
            Program.MainForm.SetTaskStatus();
            return listViewThread.Items[h].Tag;
        }
        /// <summary>
        /// The row is removed before the browser is stopped and disposed. Clearing the browser's
        /// Tag means any later progress event finds no row to update. An unknown domain only
        /// refreshes the task status.
        /// </summary>
        public void Close(string domain)
        {
            try
            {
                int h = listViewThread.Items.IndexOfKey(domain);
                if (h >= 0)
                {
                    Object o = listViewThread.Items[h].Tag;
                    listViewThread.Items.RemoveByKey(domain);
                    WebBrowserEx browser = o as WebBrowserEx;                    
                    browser.Stop();
                    browser.Tag = null;
                    browser.Dispose();
                }
            }
            catch {
            }
            Program.MainForm.SetTaskStatus();
        }
        /// <summary>
        /// Finds the row by comparing each row's Tag with wx by reference, so rows whose Tag is not
        /// a browser never match. The loop breaks right after removing, since the removal shifts
        /// later rows down one index.
        /// </summary>
        public void Close(WebBrowserEx wx)
        {
            for (int i = 0; i < listViewThread.Items.Count; i++)
            {
                Object o = listViewThread.Items[i].Tag;
                WebBrowserEx browser = o as WebBrowserEx;
                if (browser == wx)
                {
                    browser.Stop();
                    browser.Tag = null;
                    browser.Dispose();
                    listViewThread.Items[i].Remove();
                    break;
                }
            }
            Program.MainForm.SetTaskStatus();
        }
        /// <summary>
        /// Stores a follow-up location on the domain's browser and shows its text in the status
        /// column. Once the browser reports completion, OnProgressChange keeps showing this text
        /// instead of the fixed done text. Setting Next is also what lets ShowWebBrowser display
        /// the browser. Does nothing for an unknown domain.
        /// </summary>
        public void Next(string domain,string text, string url)
        {
            int h = listViewThread.Items.IndexOfKey(domain);
            if (h >= 0)
            {
                NextLocation nl = new NextLocation();
                nl.Url = url;
                nl.Domain = domain;
                nl.Text = text;
                ListViewItem lv = listViewThread.Items[h];
                lv.SubItems[1].Text = text;
                WebBrowserEx wx = lv.Tag as WebBrowserEx;
                wx.Next = nl;
            }      
        }
        /// <summary>
        /// A domain with no row counts as complete, so a caller waiting on a closed or
        /// never-created browser stops waiting at once.
        /// </summary>
        public bool IsComplete(string domain) 
        {
            int h = listViewThread.Items.IndexOfKey(domain);
            if (h >= 0)
            {
                Object o = listViewThread.Items[h].Tag;
                WebBrowserEx browser = o as WebBrowserEx;
                if (browser.Completed)
                    return true;
                else return false;
            }
            else return true;
        }
        /// <summary>
        /// Returns the browser's DrawToBitmap result for a w by h size, or null when the domain has
        /// no row.
        /// </summary>
        public Object DrawToBitmap(string domain, int w, int h)
        {
            int s = listViewThread.Items.IndexOfKey(domain);
            if (s >= 0)
            {
               Object o = listViewThread.Items[s].Tag;
               WebBrowserEx browser = o as WebBrowserEx;
               return browser.DrawToBitmap(w, h);
            }
            return null;
        }
        /// <summary>
        /// Returns a boxed int rather than a bool: 1 when the domain has a row and 0 otherwise.
        /// </summary>
        public Object Exist(string domain)
        {
            int s = listViewThread.Items.IndexOfKey(domain);
            if (s >= 0)
            {
                return 1;
            }
            return 0;
        }
        /// <summary>
        /// Changes the row's displayed text to newUrl but not its key, so later calls still find
        /// the row by domain. For example, after Open(d, u) the row shows u, but IndexOfKey(d)
        /// still matches it. The status column is reset to a fixed text before navigation starts.
        /// </summary>
        public void Open(string domain,string newUrl)
        {
            int s = listViewThread.Items.IndexOfKey(domain);
            if (s >= 0)
            {
                listViewThread.Items[s].Text = newUrl;
                Object o = listViewThread.Items[s].Tag;        
                listViewThread.Items[s].SubItems[1].Text = "正在下载";      
                WebBrowserEx browser = o as WebBrowserEx;
                browser.Navigate(newUrl);
            }
        }
        /// <summary>
        /// Every request for a new window is cancelled. A visible browser instead navigates itself
        /// to the href of the focused element, if it has one. A hidden browser simply drops the
        /// request.
        /// </summary>
        void OnNewWindow(object sender, AxSHDocVw.DWebBrowserEvents2_NewWindow2Event e)
        {
            WebBrowserEx browser = (WebBrowserEx)sender;
            e.cancel = true;
            if (browser.Visible == true)
            {
                object r = browser.CurrentDocument.activeElement.getAttribute("href", 0);
                string url = r as string;
                if (!string.IsNullOrEmpty(url))
                {
                    browser.Navigate(url);
                }
            }
        }
        /// <summary>
        /// Runs on every progress event but only acts once the browser reports Completed. It then
        /// writes either the fixed done text or the pending Next text into the row. A browser whose
        /// Tag was cleared by Close has no row and is skipped.
        /// </summary>
        void OnProgressChange(object sender, AxSHDocVw.DWebBrowserEvents2_ProgressChangeEvent e)
        {
                WebBrowserEx browser = (WebBrowserEx)sender;
                if (browser.Completed)
                {
                    ListViewItem lvi = browser.Tag as ListViewItem;
                    if (lvi != null)
                    {
                        if (browser.Next == null)
                            lvi.SubItems[1].Text = "完成";
                        else
                            lvi.SubItems[1].Text = browser.Next.Text;
                    }
                }
        }
        /// <summary>
        /// Browsers without a Next location are never shown. Otherwise the main form's viewer
        /// window takes the browser and is shown in the main dock panel.
        /// </summary>
        public void ShowWebBrowser(WebBrowserEx webBrowserEx)
        {
            if (webBrowserEx.Next != null)
            {
                Program.MainForm.BrowserViewWindow.SetBrowser(webBrowserEx);
                Program.MainForm.BrowserViewWindow.Show(Program.MainForm.dockPanel);
            }
        }
        /// <summary>
        /// Looks the browser up by domain and hands it to ShowWebBrowser, so the same Next rule
        /// applies.
        /// </summary>
        public void Show(string domain)
        {
            int s = listViewThread.Items.IndexOfKey(domain);
            if (s >= 0)
            {
                Object o = listViewThread.Items[s].Tag;
                WebBrowserEx browser = o as WebBrowserEx;
                if (o != null)
                {
                    ShowWebBrowser(browser);
                }
            }
        }
        private void listViewThread_MouseDoubleClick(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Stops the selected row according to its image index. Index 2 rows are browsers made by
        /// Create, which are disposed and removed. Index 3 rows are downloads, stopped by their row
        /// text before removal; for rows made by Add, that text is the url they were added with.
        /// Rows with other indices are left alone.
        /// </summary>
        private void menuItemClose_Click(object sender, EventArgs e)
        {
            if (listViewThread.SelectedItems.Count <= 0)
                return;
            switch (listViewThread.SelectedItems[0].ImageIndex)
            {
                case 2:
                    {
                        WebBrowserEx browser = (WebBrowserEx)listViewThread.SelectedItems[0].Tag;
                        browser.Dispose();
                        listViewThread.SelectedItems[0].Remove();
                    }
                    break;
                case 3:
                    XMLSWebRequest.StopDownload(listViewThread.SelectedItems[0].Text);
                    listViewThread.SelectedItems[0].Remove();
                    break;
            }
            Program.MainForm.SetTaskStatus();
        }
        /// <summary>
        /// Returns null when the domain has no row. Otherwise it returns whatever the browser's
        /// InvokeScript returns for scriptName and the arguments.
        /// </summary>
        public object InvokeScript(string domain, string scriptName,object[] avgs)
        {
            int s = listViewThread.Items.IndexOfKey(domain);
            if (s < 0)
            {
                return null;
            }
            object o = listViewThread.Items[s].Tag;
            WebBrowserEx browser = o as WebBrowserEx;
            if (o != null)
            {
                return browser.InvokeScript(scriptName, avgs);
            }
            return null;
        }
        /// <summary>
        /// Does nothing for an unknown domain; otherwise it passes the script text to the browser's
        /// InsertScript.
        /// </summary>
        public void InsertScript(string domain, string script)
        {
            int s = listViewThread.Items.IndexOfKey(domain);
            if (s < 0)
            {
                return;
            }
            object o = listViewThread.Items[s].Tag;
            WebBrowserEx browser = o as WebBrowserEx;
            if (o != null)
            {
                browser.InsertScript(script);
            }
        }

        /// <summary>
        /// A left click on a browser row (image index 2) shows that browser through ShowWebBrowser,
        /// which still requires a Next location. Other rows and other buttons do nothing.
        /// </summary>
        private void listViewThread_MouseClick(object sender, MouseEventArgs e)
        {
            if (listViewThread.SelectedItems.Count <= 0)
                return;
            if (e.Button == MouseButtons.Left)
            {
                switch (listViewThread.SelectedItems[0].ImageIndex)
                {
                    case 2:
                        ShowWebBrowser((WebBrowserEx)listViewThread.SelectedItems[0].Tag);
                        break;
                }
            }
        }
        
    }
}
