/*
 * The rest of the page window: Load wires the browser's events to the handlers in ChildContent.cs,
 * and Show places a window opened from another one right after it.
 */
using System;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace Welneza
{
    public partial class ChildContent
    {
        private void ChildContent_Load(object sender, EventArgs e)
        {
            this.webBrowser1.StatusTextChanged += new EventHandler(this.webBrowser1_StatusTextChanged);
            this.webBrowser1.ProgressChanged += new WebBrowserProgressChangedEventHandler(this.webBrowser1_ProgressChanged);
            try
            {
                SHDocVw.WebBrowser wb = (SHDocVw.WebBrowser)this.webBrowser1.ActiveXInstance;
                wb.BeforeNavigate2 += new SHDocVw.DWebBrowserEvents2_BeforeNavigate2EventHandler(this.WebBrowser_BeforeNavigate2);
                wb.NavigateComplete2 += new SHDocVw.DWebBrowserEvents2_NavigateComplete2EventHandler(this.WebBrowser_NavigateComplete2);
                wb.NewWindow3 += new SHDocVw.DWebBrowserEvents2_NewWindow3EventHandler(this.WebBrowser_NewWindow3);
            }
            catch (NotSupportedException)
            {
                //Mono的WebBrowser没有ActiveX实例
            }
        }

        /// <summary>
        /// Shows this window in dockState; as a document beside the window it was opened from, it
        /// takes the tab right after that window.
        /// </summary>
        public void Show(DockPanel dockPanel, DockState dockState, DockContent opener)
        {
            if (opener != null && opener.Pane != null && opener.DockState == dockState)
            {
                int i = opener.Pane.Contents.IndexOf(opener);
                IDockContent before = i + 1 < opener.Pane.Contents.Count ? opener.Pane.Contents[i + 1] : null;
                this.Show(opener.Pane, before);
            }
            else
            {
                this.Show(dockPanel, dockState);
            }
        }
    }
}
