namespace Welneza
{
    partial class BrowserWindow
    {
        private System.ComponentModel.IContainer components = null;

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BrowserWindow));
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuItemClose = new System.Windows.Forms.ToolStripMenuItem();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.listViewThread = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemClose});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(116, 26);
            // 
            // menuItemClose
            // 
            this.menuItemClose.Name = "menuItemClose";
            this.menuItemClose.Size = new System.Drawing.Size(115, 22);
            this.menuItemClose.Text = "停止(&S)";
            this.menuItemClose.Click += new System.EventHandler(this.menuItemClose_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Fuchsia;
            this.imageList1.Images.SetKeyName(0, "20110907064553164_easyicon_cn_16.png");
            this.imageList1.Images.SetKeyName(1, "20110906010408315_easyicon_cn_22.png");
            this.imageList1.Images.SetKeyName(2, "Web.png");
            this.imageList1.Images.SetKeyName(3, "20110906010514492_easyicon_cn_24.png");
            this.imageList1.Images.SetKeyName(4, "20110906010626312_easyicon_cn_24.png");
            // 
            // listViewThread
            // 
            this.listViewThread.AllowColumnReorder = true;
            this.listViewThread.AutoArrange = false;
            this.listViewThread.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.listViewThread.ContextMenuStrip = this.contextMenuStrip1;
            this.listViewThread.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewThread.FullRowSelect = true;
            this.listViewThread.GridLines = true;
            this.listViewThread.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewThread.HideSelection = false;
            this.listViewThread.Location = new System.Drawing.Point(0, 3);
            this.listViewThread.MultiSelect = false;
            this.listViewThread.Name = "listViewThread";
            this.listViewThread.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.listViewThread.Size = new System.Drawing.Size(209, 400);
            this.listViewThread.SmallImageList = this.imageList1;
            this.listViewThread.TabIndex = 0;
            this.listViewThread.UseCompatibleStateImageBehavior = false;
            this.listViewThread.View = System.Windows.Forms.View.Details;
            this.listViewThread.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listViewThread_MouseDoubleClick);
            this.listViewThread.MouseClick += new System.Windows.Forms.MouseEventHandler(this.listViewThread_MouseClick);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "名称";
            this.columnHeader1.Width = 140;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "状态";
            this.columnHeader2.Width = 56;
            // 
            // BrowserWindow
            // 
            this.ClientSize = new System.Drawing.Size(209, 406);
            this.Controls.Add(this.listViewThread);
            this.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.HideOnClose = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "BrowserWindow";
            this.Padding = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.DockRightAutoHide;
            this.TabText = "任务管理器";
            this.Text = "任务管理器";
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem menuItemClose;
        private System.Windows.Forms.ListView listViewThread;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
    }
}
