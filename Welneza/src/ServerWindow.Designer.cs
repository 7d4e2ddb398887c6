namespace Welneza
{
    partial class ServerWindow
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServerWindow));
            this.listViewThread = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.contextMenuFile = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuItemStop = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemRestart = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItemStopAll = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItemDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.contextMenuFile.SuspendLayout();
            this.SuspendLayout();
            // 
            // listViewThread
            // 
            this.listViewThread.AllowColumnReorder = true;
            this.listViewThread.AutoArrange = false;
            this.listViewThread.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3});
            this.listViewThread.ContextMenuStrip = this.contextMenuFile;
            this.listViewThread.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewThread.FullRowSelect = true;
            this.listViewThread.GridLines = true;
            this.listViewThread.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewThread.HideSelection = false;
            this.listViewThread.Location = new System.Drawing.Point(0, 3);
            this.listViewThread.MultiSelect = false;
            this.listViewThread.Name = "listViewThread";
            this.listViewThread.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.listViewThread.Size = new System.Drawing.Size(219, 418);
            this.listViewThread.SmallImageList = this.imageList1;
            this.listViewThread.TabIndex = 0;
            this.listViewThread.UseCompatibleStateImageBehavior = false;
            this.listViewThread.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "名称";
            this.columnHeader1.Width = 89;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "状态";
            this.columnHeader2.Width = 44;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "描述";
            this.columnHeader3.Width = 54;
            // 
            // contextMenuFile
            // 
            this.contextMenuFile.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemStop,
            this.menuItemRestart,
            this.toolStripSeparator2,
            this.menuItemStopAll,
            this.toolStripSeparator1,
            this.menuItemDelete});
            this.contextMenuFile.Name = "contextMenuStrip1";
            this.contextMenuFile.Size = new System.Drawing.Size(141, 104);
            this.contextMenuFile.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuFile_Opening);
            // 
            // menuItemStop
            // 
            this.menuItemStop.Name = "menuItemStop";
            this.menuItemStop.Size = new System.Drawing.Size(140, 22);
            this.menuItemStop.Text = "停止(&S)";
            this.menuItemStop.Click += new System.EventHandler(this.menuItemStop_Click);
            // 
            // menuItemRestart
            // 
            this.menuItemRestart.Name = "menuItemRestart";
            this.menuItemRestart.Size = new System.Drawing.Size(140, 22);
            this.menuItemRestart.Text = "重新开始(&R)";
            this.menuItemRestart.Click += new System.EventHandler(this.menuItemRestart_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(137, 6);
            // 
            // menuItemStopAll
            // 
            this.menuItemStopAll.Name = "menuItemStopAll";
            this.menuItemStopAll.Size = new System.Drawing.Size(140, 22);
            this.menuItemStopAll.Text = "停止所有(&A)";
            this.menuItemStopAll.Click += new System.EventHandler(this.menuItemStopAll_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(137, 6);
            // 
            // menuItemDelete
            // 
            this.menuItemDelete.Name = "menuItemDelete";
            this.menuItemDelete.Size = new System.Drawing.Size(140, 22);
            this.menuItemDelete.Text = "删除(&D)";
            this.menuItemDelete.Click += new System.EventHandler(this.menuItemDelete_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Fuchsia;
            this.imageList1.Images.SetKeyName(0, "gear_1.bmp");
            this.imageList1.Images.SetKeyName(1, "Pause.bmp");
            this.imageList1.Images.SetKeyName(2, "clock.bmp");
            this.imageList1.Images.SetKeyName(3, "Run.bmp");
            this.imageList1.Images.SetKeyName(4, "Control_SaveFileDialog.bmp");
            this.imageList1.Images.SetKeyName(5, "Serious.bmp");
            this.imageList1.Images.SetKeyName(6, "appwindow_database_16.bmp");
            // 
            // ServerWindow
            // 
            this.ClientSize = new System.Drawing.Size(219, 424);
            this.Controls.Add(this.listViewThread);
            this.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.HideOnClose = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ServerWindow";
            this.Padding = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.DockRightAutoHide;
            this.TabText = "任务管理器";
            this.Text = "任务管理器";
            this.contextMenuFile.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListView listViewThread;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ContextMenuStrip contextMenuFile;
        private System.Windows.Forms.ToolStripMenuItem menuItemStop;
        private System.Windows.Forms.ToolStripMenuItem menuItemRestart;
        private System.Windows.Forms.ToolStripMenuItem menuItemDelete;
        private System.Windows.Forms.ToolStripMenuItem menuItemStopAll;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
    }
}
