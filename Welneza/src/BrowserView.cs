/*
 * Hosts one browser control at a time in a floating dock window, with toolbar buttons that act on
 * it and a status bar that mirrors its status text. SetBrowser swaps in the hosted control, and
 * each button handler except open does nothing while no browser is set. The continue button passes
 * the page's pending next link to the task list, marks the page's list row, and hides the view.
 */
namespace Welneza
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Web;
    using System.Windows.Forms;
    using WeifenLuo.WinFormsUI.Docking;
    using XMLSControls;
    using XMLSTag;

    public class BrowserView : DockContent
    {
        /// <summary>
        /// Null until SetBrowser runs, and replaced on each later call.
        /// </summary>
        private WebBrowserEx BrowserEx;
        private ToolStripButton btnBack;
        private ToolStripButton btnForward;
        private ToolStripButton btnNext;
        private ToolStripButton btnRefresh;
        private ToolStripStatusLabel btnStatusText;
        private ToolStripButton btnStop;
        private StatusStrip statusStrip1;
        private ToolStrip toolStrip1;
        private ToolStripButton toolStripButton1;
        private ToolStripButton toolStripNew;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripSeparator toolStripSeparator3;
        private IContainer components;

        public BrowserView()
        {
            this.InitializeComponent();
        }

        private void BrowserView_VisibleChanged(object sender, EventArgs e)
        {
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            if (this.BrowserEx != null)
            {
                this.BrowserEx.GoBack();
            }
        }

        private void btnForward_Click(object sender, EventArgs e)
        {
            if (this.BrowserEx != null)
            {
                this.BrowserEx.GoForward();
            }
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            if (this.BrowserEx != null)
            {
                // Next is read before it is cleared below, so its Url reaches the task list.
                // Clearing it leaves this browser with no pending link.
                NextLocation next = this.BrowserEx.Next;
                XMLSTask.Add("task", next.Url);
                this.BrowserEx.Next = null;
                // The browser's Tag is cast to the list row for this page, and that row's second
                // column gets a fixed status text.
                ListViewItem item = ((Control) this.BrowserEx).Tag as ListViewItem;
                item.SubItems[1].Text = "完成";
                this.Hide();
            }
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            if (this.BrowserEx != null)
            {
                ((Control) this.BrowserEx).Refresh();
            }
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            if (this.BrowserEx != null)
            {
                this.BrowserEx.Stop();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the toolbar in the order continue, back, forward, refresh, stop, open, close. The
        /// view can only float, and closing it hides it rather than disposing it.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(BrowserView));
            this.toolStrip1 = new ToolStrip();
            this.btnNext = new ToolStripButton();
            this.toolStripSeparator3 = new ToolStripSeparator();
            this.btnBack = new ToolStripButton();
            this.btnForward = new ToolStripButton();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.btnRefresh = new ToolStripButton();
            this.btnStop = new ToolStripButton();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.toolStripNew = new ToolStripButton();
            this.toolStripButton1 = new ToolStripButton();
            this.statusStrip1 = new StatusStrip();
            this.btnStatusText = new ToolStripStatusLabel();
            this.toolStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            base.SuspendLayout();
            this.toolStrip1.Items.AddRange(new ToolStripItem[] { this.btnNext, this.toolStripSeparator3, this.btnBack, this.btnForward, this.toolStripSeparator2, this.btnRefresh, this.btnStop, this.toolStripSeparator1, this.toolStripNew, this.toolStripButton1 });
            this.toolStrip1.Location = new Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new Size(0x25f, 0x19);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            this.btnNext.Image = (Image) resources.GetObject("btnNext.Image");
            this.btnNext.ImageTransparentColor = Color.Magenta;
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new Size(0x34, 0x16);
            this.btnNext.Text = "继续";
            this.btnNext.Click += new EventHandler(this.btnNext_Click);
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new Size(6, 0x19);
            this.btnBack.Image = (Image) resources.GetObject("btnBack.Image");
            this.btnBack.ImageTransparentColor = Color.Magenta;
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new Size(0x34, 0x16);
            this.btnBack.Text = "后退";
            this.btnBack.Click += new EventHandler(this.btnBack_Click);
            this.btnForward.Image = (Image) resources.GetObject("btnForward.Image");
            this.btnForward.ImageTransparentColor = Color.Magenta;
            this.btnForward.Name = "btnForward";
            this.btnForward.Size = new Size(0x34, 0x16);
            this.btnForward.Text = "前进";
            this.btnForward.Click += new EventHandler(this.btnForward_Click);
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new Size(6, 0x19);
            this.btnRefresh.Image = (Image) resources.GetObject("btnRefresh.Image");
            this.btnRefresh.ImageTransparentColor = Color.Magenta;
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new Size(0x34, 0x16);
            this.btnRefresh.Text = "刷新";
            this.btnRefresh.Click += new EventHandler(this.btnRefresh_Click);
            this.btnStop.Image = (Image) resources.GetObject("btnStop.Image");
            this.btnStop.ImageTransparentColor = Color.Magenta;
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new Size(0x34, 0x16);
            this.btnStop.Text = "停止";
            this.btnStop.Click += new EventHandler(this.btnStop_Click);
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(6, 0x19);
            this.toolStripNew.Image = (Image) resources.GetObject("toolStripNew.Image");
            this.toolStripNew.ImageTransparentColor = Color.Magenta;
            this.toolStripNew.Name = "toolStripNew";
            this.toolStripNew.Size = new Size(0x34, 0x16);
            this.toolStripNew.Text = "打开";
            this.toolStripNew.Click += new EventHandler(this.toolStripNew_Click);
            this.toolStripButton1.Image = (Image) resources.GetObject("toolStripButton1.Image");
            this.toolStripButton1.ImageTransparentColor = Color.Magenta;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new Size(0x34, 0x16);
            this.toolStripButton1.Text = "关闭";
            this.toolStripButton1.Click += new EventHandler(this.toolStripButton1_Click);
            this.statusStrip1.Items.AddRange(new ToolStripItem[] { this.btnStatusText });
            this.statusStrip1.Location = new Point(0, 0x1bf);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new Size(0x25f, 0x16);
            this.statusStrip1.TabIndex = 1;
            this.statusStrip1.Text = "statusStrip1";
            this.statusStrip1.SizeChanged += new EventHandler(this.statusStrip1_SizeChanged);
            this.btnStatusText.Name = "btnStatusText";
            this.btnStatusText.Size = new Size(0x20, 0x11);
            this.btnStatusText.Text = "状态";
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(0x25f, 0x1d5);
            base.Controls.Add(this.statusStrip1);
            base.Controls.Add(this.toolStrip1);
            base.DockAreas = DockAreas.Float;
            this.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0x86);
            base.HideOnClose = true;
            base.Name = "BrowserView";
            this.Text = "后台浏览视图";
            base.VisibleChanged += new EventHandler(this.BrowserView_VisibleChanged);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        public void OnStatusChange(object sender, AxSHDocVw.DWebBrowserEvents2_StatusTextChangeEvent e)
        {
            this.btnStatusText.Text = e.text;
        }

        /// <summary>
        /// The previous browser loses its scroll bars and is removed from the controls before the
        /// new one is added, so only one browser fills the view.
        /// </summary>
        public void SetBrowser(WebBrowserEx browser)
        {
            if ((this.BrowserEx != null))
            {
                this.BrowserEx.ScrollBarsVisible = false;
                this.BrowserEx.StatusTextChange -= new AxSHDocVw.DWebBrowserEvents2_StatusTextChangeEventHandler(this.OnStatusChange);
                base.Controls.Remove(this.BrowserEx);
            }
            this.BrowserEx = browser;
            browser.ScrollBarsVisible = true;
            browser.StatusTextChange += new AxSHDocVw.DWebBrowserEvents2_StatusTextChangeEventHandler(this.OnStatusChange);
            browser.Dock = DockStyle.Fill;
            base.Controls.Add(browser);
            // The tab text is the location name, a dash, then the pending link's text, or nothing
            // after the dash when there is none. The continue button is enabled only when a
            // pending link exists.
            base.TabText = browser.LocationName + "-" + ((this.BrowserEx.Next == null) ? "" : this.BrowserEx.Next.Text);
            if ((this.BrowserEx.Next == null))
            {
                this.btnNext.Enabled = false;
            }
            else
            {
                this.btnNext.Enabled = true;
            }
        }

        private void statusStrip1_SizeChanged(object sender, EventArgs e)
        {
            // Keeps the status label 20 pixels narrower than the strip, so at the designed width
            // of 607 it becomes 587.
            this.btnStatusText.Width = this.statusStrip1.Width - 20;
        }

        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            if (this.BrowserEx != null)
            {
                // Hides the view first, then asks the main form's browser window to close the
                // hosted browser.
                this.Hide();
                Program.MainForm.BrowserWin.Close(this.BrowserEx);
            }
        }

        private void toolStripNew_Click(object sender, EventArgs e)
        {
            Program.MainForm.OpenWindow(this.BrowserEx.Url, "_blank");
        }
    }
}
