namespace Welneza
{
    partial class MDIParent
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MDIParent));
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.comboAddress = new System.Windows.Forms.ToolStripComboBox();
            this.btnGo = new System.Windows.Forms.ToolStripButton();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusText = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.toolStripStatusTask = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusOut = new System.Windows.Forms.ToolStripStatusLabel();
            this.dockPanel = new WeifenLuo.WinFormsUI.Docking.DockPanel();
            this.NavigateWindow = new WeifenLuo.WinFormsUI.Docking.DockContent();
            this.treeViewNav = new System.Windows.Forms.TreeView();
            this.imageListTree = new System.Windows.Forms.ImageList(this.components);
            this.tsmiSaveAs = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiPageSetup = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiPrint = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiPrintPreview = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiExit = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiFile = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiFind = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiNavigate = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiOutput = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiTask = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiViewSource = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiView = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiAddFavorite = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiFavorites = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiHistory = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiInternetOptions = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiRebuild = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiOptions = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiTools = new System.Windows.Forms.ToolStripMenuItem();
            this.btnBack = new System.Windows.Forms.ToolStripButton();
            this.btnForward = new System.Windows.Forms.ToolStripButton();
            this.btnRefresh = new System.Windows.Forms.ToolStripButton();
            this.btnStop = new System.Windows.Forms.ToolStripButton();
            this.btnHome = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.menuStrip1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.NavigateWindow.SuspendLayout();
            this.SuspendLayout();
            // 
            // tsmiSaveAs
            // 
            this.tsmiSaveAs.Name = "tsmiSaveAs";
            this.tsmiSaveAs.Text = "另存为(&A)...";
            this.tsmiSaveAs.Click += new System.EventHandler(this.tsmiSaveAs_Click);
            // 
            // tsmiPageSetup
            // 
            this.tsmiPageSetup.Name = "tsmiPageSetup";
            this.tsmiPageSetup.Text = "页面设置(&U)...";
            this.tsmiPageSetup.Click += new System.EventHandler(this.tsmiPageSetup_Click);
            // 
            // tsmiPrint
            // 
            this.tsmiPrint.Name = "tsmiPrint";
            this.tsmiPrint.Text = "打印(&P)...";
            this.tsmiPrint.Click += new System.EventHandler(this.tsmiPrint_Click);
            // 
            // tsmiPrintPreview
            // 
            this.tsmiPrintPreview.Name = "tsmiPrintPreview";
            this.tsmiPrintPreview.Text = "打印预览(&V)...";
            this.tsmiPrintPreview.Click += new System.EventHandler(this.tsmiPrintPreview_Click);
            // 
            // tsmiExit
            // 
            this.tsmiExit.Name = "tsmiExit";
            this.tsmiExit.Text = "退出(&X)";
            this.tsmiExit.Click += new System.EventHandler(this.tsmiExit_Click);
            // 
            // tsmiFile
            // 
            this.tsmiFile.Name = "tsmiFile";
            this.tsmiFile.Text = "文件(&F)";
            this.tsmiFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {this.tsmiSaveAs, this.toolStripSeparator2, this.tsmiPageSetup, this.tsmiPrint, this.tsmiPrintPreview, this.toolStripSeparator3, this.tsmiExit});
            // 
            // tsmiFind
            // 
            this.tsmiFind.Name = "tsmiFind";
            this.tsmiFind.Text = "查找(&F)...";
            this.tsmiFind.Click += new System.EventHandler(this.tsmiFind_Click);
            // 
            // tsmiEdit
            // 
            this.tsmiEdit.Name = "tsmiEdit";
            this.tsmiEdit.Text = "编辑(&E)";
            this.tsmiEdit.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {this.tsmiFind});
            // 
            // tsmiNavigate
            // 
            this.tsmiNavigate.Name = "tsmiNavigate";
            this.tsmiNavigate.Text = "导航(&N)";
            this.tsmiNavigate.Click += new System.EventHandler(this.tsmiNavigate_Click);
            // 
            // tsmiOutput
            // 
            this.tsmiOutput.Name = "tsmiOutput";
            this.tsmiOutput.Text = "输出(&O)";
            this.tsmiOutput.Click += new System.EventHandler(this.tsmiOutput_Click);
            // 
            // tsmiTask
            // 
            this.tsmiTask.Name = "tsmiTask";
            this.tsmiTask.Text = "任务管理器(&T)";
            this.tsmiTask.Image = global::Welneza.Properties.Resources._20110703044301816_easyicon_cn_24;
            this.tsmiTask.Click += new System.EventHandler(this.tsmiTask_Click);
            // 
            // tsmiViewSource
            // 
            this.tsmiViewSource.Name = "tsmiViewSource";
            this.tsmiViewSource.Text = "源文件(&C)";
            this.tsmiViewSource.Click += new System.EventHandler(this.tsmiViewSource_Click);
            // 
            // tsmiView
            // 
            this.tsmiView.Name = "tsmiView";
            this.tsmiView.Text = "查看(&V)";
            this.tsmiView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {this.tsmiNavigate, this.tsmiOutput, this.tsmiTask, this.toolStripSeparator4, this.tsmiViewSource});
            // 
            // tsmiAddFavorite
            // 
            this.tsmiAddFavorite.Name = "tsmiAddFavorite";
            this.tsmiAddFavorite.Text = "添加到收藏夹(&A)...";
            this.tsmiAddFavorite.Image = global::Welneza.Properties.Resources.Add;
            this.tsmiAddFavorite.Click += new System.EventHandler(this.tsmiAddFavorite_Click);
            // 
            // tsmiFavorites
            // 
            this.tsmiFavorites.Name = "tsmiFavorites";
            this.tsmiFavorites.Text = "收藏(&A)";
            this.tsmiFavorites.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {this.tsmiAddFavorite, this.toolStripSeparator5});
            // 
            // tsmiHistory
            // 
            this.tsmiHistory.Name = "tsmiHistory";
            this.tsmiHistory.Text = "历史(&H)";
            // 
            // tsmiInternetOptions
            // 
            this.tsmiInternetOptions.Name = "tsmiInternetOptions";
            this.tsmiInternetOptions.Text = "Internet 选项(&I)...";
            this.tsmiInternetOptions.Click += new System.EventHandler(this.tsmiInternetOptions_Click);
            // 
            // tsmiRebuild
            // 
            this.tsmiRebuild.Name = "tsmiRebuild";
            this.tsmiRebuild.Text = "重建导航(&R)";
            this.tsmiRebuild.Image = global::Welneza.Properties.Resources._20110906010626312_easyicon_cn_24;
            this.tsmiRebuild.Click += new System.EventHandler(this.tsmiRebuild_Click);
            // 
            // tsmiOptions
            // 
            this.tsmiOptions.Name = "tsmiOptions";
            this.tsmiOptions.Text = "选项(&O)...";
            this.tsmiOptions.Image = global::Welneza.Properties.Resources._2011090604205670_easyicon_cn_24;
            this.tsmiOptions.Click += new System.EventHandler(this.tsmiOptions_Click);
            // 
            // tsmiTools
            // 
            this.tsmiTools.Name = "tsmiTools";
            this.tsmiTools.Text = "工具(&T)";
            this.tsmiTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {this.tsmiInternetOptions, this.tsmiRebuild, this.toolStripSeparator6, this.tsmiOptions});
            // 
            // btnBack
            // 
            this.btnBack.Name = "btnBack";
            this.btnBack.Text = "后退";
            this.btnBack.Image = global::Welneza.Properties.Resources.NavBack;
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            this.btnBack.ImageTransparentColor = System.Drawing.Color.Magenta;
            // 
            // btnForward
            // 
            this.btnForward.Name = "btnForward";
            this.btnForward.Text = "前进";
            this.btnForward.Image = global::Welneza.Properties.Resources.Back;
            this.btnForward.Click += new System.EventHandler(this.btnForward_Click);
            this.btnForward.ImageTransparentColor = System.Drawing.Color.Magenta;
            // 
            // btnRefresh
            // 
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Text = "刷新";
            this.btnRefresh.Image = global::Welneza.Properties.Resources._20110906032123984_easyicon_cn_16;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            this.btnRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            // 
            // btnStop
            // 
            this.btnStop.Name = "btnStop";
            this.btnStop.Text = "停止";
            this.btnStop.Image = global::Welneza.Properties.Resources._20110906032809253_easyicon_cn_16;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            this.btnStop.ImageTransparentColor = System.Drawing.Color.Magenta;
            // 
            // btnHome
            // 
            this.btnHome.Name = "btnHome";
            this.btnHome.Text = "主页";
            this.btnHome.Image = global::Welneza.Properties.Resources._20110906060205149_easyicon_cn_16;
            this.btnHome.Click += new System.EventHandler(this.btnHome_Click);
            this.btnHome.ImageTransparentColor = System.Drawing.Color.Magenta;
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {this.tsmiFile, this.tsmiEdit, this.tsmiView, this.tsmiFavorites, this.tsmiHistory, this.tsmiTools});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(984, 24);
            this.menuStrip1.TabIndex = 0;
            // 
            // comboAddress
            // 
            this.comboAddress.AutoSize = false;
            this.comboAddress.Name = "comboAddress";
            this.comboAddress.Size = new System.Drawing.Size(560, 25);
            this.comboAddress.KeyDown += new System.Windows.Forms.KeyEventHandler(this.comboAddress_KeyDown);
            // 
            // btnGo
            // 
            this.btnGo.Image = global::Welneza.Properties.Resources.FormRunHS;
            this.btnGo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnGo.Name = "btnGo";
            this.btnGo.Text = "转到";
            this.btnGo.Click += new System.EventHandler(this.btnGo_Click);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {this.btnBack, this.btnForward, this.btnRefresh, this.btnStop, this.btnHome, this.toolStripSeparator9, this.comboAddress, this.btnGo});
            this.toolStrip1.Location = new System.Drawing.Point(0, 24);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(984, 25);
            this.toolStrip1.TabIndex = 1;
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {this.toolStripStatusText, this.toolStripProgressBar, this.toolStripStatusTask, this.toolStripStatusOut});
            this.statusStrip1.Location = new System.Drawing.Point(0, 640);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(984, 22);
            this.statusStrip1.TabIndex = 3;
            // 
            // toolStripStatusText
            // 
            this.toolStripStatusText.Name = "toolStripStatusText";
            this.toolStripStatusText.Spring = true;
            this.toolStripStatusText.Text = "就绪";
            this.toolStripStatusText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // toolStripProgressBar
            // 
            this.toolStripProgressBar.Name = "toolStripProgressBar";
            this.toolStripProgressBar.Size = new System.Drawing.Size(100, 16);
            this.toolStripProgressBar.Visible = false;
            // 
            // toolStripStatusTask
            // 
            this.toolStripStatusTask.Name = "toolStripStatusTask";
            this.toolStripStatusTask.Text = "任务:0";
            // 
            // toolStripStatusOut
            // 
            this.toolStripStatusOut.Name = "toolStripStatusOut";
            this.toolStripStatusOut.Text = "输出:0";
            // 
            // dockPanel
            // 
            this.dockPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dockPanel.DocumentStyle = WeifenLuo.WinFormsUI.Docking.DocumentStyle.DockingWindow;
            this.dockPanel.Location = new System.Drawing.Point(0, 49);
            this.dockPanel.Name = "dockPanel";
            this.dockPanel.Size = new System.Drawing.Size(984, 591);
            this.dockPanel.TabIndex = 2;
            this.dockPanel.ActiveDocumentChanged += new System.EventHandler(this.dockPanel_ActiveDocumentChanged);
            // 
            // imageListTree
            // 
            this.imageListTree.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListTree.ImageStream")));
            this.imageListTree.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListTree.Images.SetKeyName(0, "link.png");
            this.imageListTree.Images.SetKeyName(1, "folder.png");
            this.imageListTree.Images.SetKeyName(2, "root.png");
            // 
            // treeViewNav
            // 
            this.treeViewNav.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeViewNav.HideSelection = false;
            this.treeViewNav.ImageIndex = 0;
            this.treeViewNav.ImageList = this.imageListTree;
            this.treeViewNav.ItemHeight = 20;
            this.treeViewNav.Name = "treeViewNav";
            this.treeViewNav.SelectedImageIndex = 0;
            this.treeViewNav.ShowNodeToolTips = true;
            this.treeViewNav.TabIndex = 0;
            this.treeViewNav.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeViewNav_NodeMouseClick);
            this.treeViewNav.KeyDown += new System.Windows.Forms.KeyEventHandler(this.treeViewNav_KeyDown);
            // 
            // NavigateWindow
            // 
            this.NavigateWindow.ClientSize = new System.Drawing.Size(200, 500);
            this.NavigateWindow.Controls.Add(this.treeViewNav);
            this.NavigateWindow.DockAreas = ((WeifenLuo.WinFormsUI.Docking.DockAreas)((((WeifenLuo.WinFormsUI.Docking.DockAreas.Float | WeifenLuo.WinFormsUI.Docking.DockAreas.DockLeft) | WeifenLuo.WinFormsUI.Docking.DockAreas.DockRight) | WeifenLuo.WinFormsUI.Docking.DockAreas.DockBottom)));
            this.NavigateWindow.HideOnClose = true;
            this.NavigateWindow.Name = "NavigateWindow";
            this.NavigateWindow.TabText = "导航";
            this.NavigateWindow.Text = "导航";
            // 
            // MDIParent
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(984, 662);
            this.Controls.Add(this.dockPanel);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.menuStrip1);
            this.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MDIParent";
            this.Text = "Welneza";
            this.Load += new System.EventHandler(this.MDIParent_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MDIParent_FormClosing);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.NavigateWindow.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripComboBox comboAddress;
        private System.Windows.Forms.ToolStripButton btnGo;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusText;
        private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusTask;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusOut;
        public WeifenLuo.WinFormsUI.Docking.DockPanel dockPanel;
        private WeifenLuo.WinFormsUI.Docking.DockContent NavigateWindow;
        private System.Windows.Forms.TreeView treeViewNav;
        private System.Windows.Forms.ImageList imageListTree;
        private System.Windows.Forms.ToolStripMenuItem tsmiSaveAs;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem tsmiPageSetup;
        private System.Windows.Forms.ToolStripMenuItem tsmiPrint;
        private System.Windows.Forms.ToolStripMenuItem tsmiPrintPreview;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem tsmiExit;
        private System.Windows.Forms.ToolStripMenuItem tsmiFile;
        private System.Windows.Forms.ToolStripMenuItem tsmiFind;
        private System.Windows.Forms.ToolStripMenuItem tsmiEdit;
        private System.Windows.Forms.ToolStripMenuItem tsmiNavigate;
        private System.Windows.Forms.ToolStripMenuItem tsmiOutput;
        private System.Windows.Forms.ToolStripMenuItem tsmiTask;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem tsmiViewSource;
        private System.Windows.Forms.ToolStripMenuItem tsmiView;
        private System.Windows.Forms.ToolStripMenuItem tsmiAddFavorite;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripMenuItem tsmiFavorites;
        private System.Windows.Forms.ToolStripMenuItem tsmiHistory;
        private System.Windows.Forms.ToolStripMenuItem tsmiInternetOptions;
        private System.Windows.Forms.ToolStripMenuItem tsmiRebuild;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripMenuItem tsmiOptions;
        private System.Windows.Forms.ToolStripMenuItem tsmiTools;
        private System.Windows.Forms.ToolStripButton btnBack;
        private System.Windows.Forms.ToolStripButton btnForward;
        private System.Windows.Forms.ToolStripButton btnRefresh;
        private System.Windows.Forms.ToolStripButton btnStop;
        private System.Windows.Forms.ToolStripButton btnHome;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
    }
}
