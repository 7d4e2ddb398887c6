/*
 * Loads settings from an XML file in the global directory into the dialog's fields when it is
 * built. On OK it writes them back and copies them into the running globals. Counts are edited as
 * text and flags as check boxes, and the file stores the flags as 0 or 1. Cancel and the error box
 * handlers do nothing, so closing without OK leaves the file and the globals as they were.
 */
namespace Welneza
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using WELVINIA;

    /// <summary>
    /// Enter runs the OK handler because button4 is the AcceptButton. Cancel closes a modal dialog
    /// through its DialogResult of Cancel, not through its handler.
    /// </summary>
    public class OptionDlg : Form
    {
        private Button button3;
        private Button button4;
        private CheckBox checkBoxDebug;
        private CheckBox checkBoxError;
        private CheckBox checkBoxPopup;
        private CheckBox checkBoxScript;
        private IContainer components;
        private GroupBox groupBox1;
        private GroupBox groupBox2;
        public TextBox homepage;
        private Label label1;
        private Label label2;
        private Label label3;
        private TabControl tabControl1;
        private TabPage tabPage1;
        public TextBox textBrowser;
        public TextBox textThreads;

        public OptionDlg()
        {
            this.InitializeComponent();
            // The save handler builds the same path again, and Uri.LocalPath turns it into a plain
            // file-system path.
            XMLSXmlMap map = new XMLSXmlMap(new Uri(WELVINIA.XMLSGlobal.Directory + @"\application.xml").LocalPath);
            this.homepage.Text = Convert.ToString(map.GetValue("home"));
            this.textThreads.Text = Convert.ToString(map.GetValue("threads"));
            this.textBrowser.Text = Convert.ToString(map.GetValue("browser"));
            // Flags are read as integers, so any nonzero stored value checks the box.
            this.checkBoxDebug.Checked = Convert.ToBoolean(Convert.ToInt32(map.GetValue("debug")));
            // Convert.ToInt32 of a null object gives 0, so a flag the map returns null for stays
            // unchecked. A non-numeric string throws here instead, and the dialog is never built.
            this.checkBoxError.Checked = Convert.ToBoolean(Convert.ToInt32(map.GetValue("error")));
            this.checkBoxPopup.Checked = Convert.ToBoolean(Convert.ToInt32(map.GetValue("popupWindow")));
            this.checkBoxScript.Checked = Convert.ToBoolean(Convert.ToInt32(map.GetValue("scriptError")));
        }

        /// <summary>
        /// Left empty; closing comes from the DialogResult set on this button in
        /// InitializeComponent.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
        }

        private void button4_Click(object sender, EventArgs e)
        {
            // Each step depends on the one before it. A thread or browser count that is not a
            // whole number from 0 to Int32.MaxValue throws before Save, so nothing is written and
            // no global changes; the catch shows why, and the dialog stays open, as only a save
            // that got through gives it the OK result.
            try
            {
                XMLSXmlMap map = new XMLSXmlMap(new Uri(WELVINIA.XMLSGlobal.Directory + @"\application.xml").LocalPath);
                map.SetValue("home", this.homepage.Text);
                // For example, "5" is stored as 5, "-1" passes ToInt32 but overflows in ToUInt32,
                // and "3.5" fails in ToInt32 with a format error.
                map.SetValue("threads", Convert.ToUInt32(Convert.ToInt32(this.textThreads.Text)));
                map.SetValue("browser", Convert.ToUInt32(Convert.ToInt32(this.textBrowser.Text)));
                // Convert.ToUInt32 of a bool gives 1 or 0, which matches what the constructor
                // reads back.
                map.SetValue("debug", Convert.ToUInt32(this.checkBoxDebug.Checked));
                map.SetValue("error", Convert.ToUInt32(this.checkBoxError.Checked));
                map.SetValue("popupWindow", Convert.ToUInt32(this.checkBoxPopup.Checked));
                map.SetValue("scriptError", Convert.ToUInt32(this.checkBoxScript.Checked));
                // A fresh map is read from the file on each OK, so the map the constructor loaded
                // is not reused.
                map.Save(new Uri(WELVINIA.XMLSGlobal.Directory + @"\application.xml").LocalPath);
                // The globals are set only after Save returns, so the running state never changes
                // unless the file was written.
                WELVINIA.XMLSGlobal.MaxThreads = Convert.ToInt32(this.textThreads.Text);
                WELVINIA.XMLSGlobal.MaxBrowser = Convert.ToInt32(this.textBrowser.Text);
                WELVINIA.XMLSGlobal.Error = this.checkBoxError.Checked;
                WELVINIA.XMLSGlobal.Debug = this.checkBoxDebug.Checked;
                // The script and popup flags go to Program, the others to the global settings. The
                // home page is only written to the file and is copied to no global.
                Program.ScriptError = this.checkBoxScript.Checked;
                Program.PopupWindow = this.checkBoxPopup.Checked;
                // On a modal dialog, setting this result closes it.
                this.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                // The box is owned by the dialog and titled with its caption.
                MessageBox.Show(this, ex.Message, this.Text);
            }
        }

        /// <summary>
        /// Wired to CheckedChanged but does nothing, so toggling the box only matters once OK is
        /// pressed.
        /// </summary>
        private void checkBoxError_CheckedChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// InitializeComponent never assigns components, so it stays null and base.Dispose alone
        /// releases the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds one tab holding the browse group (home page, script and popup flags), the global
        /// group (thread and browser counts, debug and error flags), and the OK and cancel buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl1 = new TabControl();
            this.tabPage1 = new TabPage();
            this.groupBox2 = new GroupBox();
            this.checkBoxError = new CheckBox();
            this.checkBoxDebug = new CheckBox();
            this.label1 = new Label();
            this.textThreads = new TextBox();
            this.button4 = new Button();
            this.button3 = new Button();
            this.groupBox1 = new GroupBox();
            this.checkBoxPopup = new CheckBox();
            this.checkBoxScript = new CheckBox();
            this.label2 = new Label();
            this.homepage = new TextBox();
            this.label3 = new Label();
            this.textBrowser = new TextBox();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            base.SuspendLayout();
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Dock = DockStyle.Fill;
            this.tabControl1.Location = new Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new Size(444, 363);
            this.tabControl1.TabIndex = 0;
            this.tabPage1.Controls.Add(this.groupBox2);
            this.tabPage1.Controls.Add(this.button4);
            this.tabPage1.Controls.Add(this.button3);
            this.tabPage1.Controls.Add(this.groupBox1);
            this.tabPage1.Location = new Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new Padding(3);
            this.tabPage1.Size = new Size(436, 337);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "通常";
            this.tabPage1.UseVisualStyleBackColor = true;
            this.groupBox2.Controls.Add(this.textBrowser);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.checkBoxError);
            this.groupBox2.Controls.Add(this.checkBoxDebug);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.textThreads);
            this.groupBox2.Location = new Point(7, 135);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(422, 117);
            this.groupBox2.TabIndex = 12;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "全局设置";
            this.checkBoxError.AutoSize = true;
            this.checkBoxError.Location = new Point(229, 75);
            this.checkBoxError.Name = "checkBoxError";
            this.checkBoxError.Size = new Size(72, 16);
            this.checkBoxError.TabIndex = 9;
            this.checkBoxError.Text = "显示错误";
            this.checkBoxError.UseVisualStyleBackColor = true;
            this.checkBoxError.CheckedChanged += new EventHandler(this.checkBoxError_CheckedChanged);
            this.checkBoxDebug.AutoSize = true;
            this.checkBoxDebug.Location = new Point(229, 35);
            this.checkBoxDebug.Name = "checkBoxDebug";
            this.checkBoxDebug.Size = new Size(72, 16);
            this.checkBoxDebug.TabIndex = 8;
            this.checkBoxDebug.Text = "调式模式";
            this.checkBoxDebug.UseVisualStyleBackColor = true;
            this.label1.AutoSize = true;
            this.label1.Location = new Point(64, 39);
            this.label1.Name = "label1";
            this.label1.Size = new Size(65, 12);
            this.label1.TabIndex = 7;
            this.label1.Text = "最大线程数";
            this.textThreads.Location = new Point(135, 34);
            this.textThreads.Name = "textThreads";
            this.textThreads.Size = new Size(41, 21);
            this.textThreads.TabIndex = 6;
            this.button4.Location = new Point(236, 272);
            this.button4.Name = "button4";
            this.button4.Size = new Size(75, 21);
            this.button4.TabIndex = 11;
            this.button4.Text = "确定";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new EventHandler(this.button4_Click);
            this.button3.DialogResult = DialogResult.Cancel;
            this.button3.Location = new Point(333, 272);
            this.button3.Name = "button3";
            this.button3.Size = new Size(75, 21);
            this.button3.TabIndex = 10;
            this.button3.Text = "取消";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new EventHandler(this.button3_Click);
            this.groupBox1.Controls.Add(this.checkBoxPopup);
            this.groupBox1.Controls.Add(this.checkBoxScript);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.homepage);
            this.groupBox1.Location = new Point(8, 6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(422, 107);
            this.groupBox1.TabIndex = 7;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "浏览设置";
            this.checkBoxPopup.AutoSize = true;
            this.checkBoxPopup.Location = new Point(295, 65);
            this.checkBoxPopup.Name = "checkBoxPopup";
            this.checkBoxPopup.Size = new Size(96, 16);
            this.checkBoxPopup.TabIndex = 10;
            this.checkBoxPopup.Text = "过滤弹出窗口";
            this.checkBoxPopup.UseVisualStyleBackColor = true;
            this.checkBoxScript.AutoSize = true;
            this.checkBoxScript.Location = new Point(177, 65);
            this.checkBoxScript.Name = "checkBoxScript";
            this.checkBoxScript.Size = new Size(108, 16);
            this.checkBoxScript.TabIndex = 9;
            this.checkBoxScript.Text = "不显示脚本错误";
            this.checkBoxScript.UseVisualStyleBackColor = true;
            this.label2.AutoSize = true;
            this.label2.Location = new Point(11, 35);
            this.label2.Name = "label2";
            this.label2.Size = new Size(29, 12);
            this.label2.TabIndex = 7;
            this.label2.Text = "主页";
            this.homepage.Location = new Point(46, 32);
            this.homepage.Name = "homepage";
            this.homepage.Size = new Size(354, 21);
            this.homepage.TabIndex = 6;
            this.label3.AutoSize = true;
            this.label3.Location = new Point(64, 76);
            this.label3.Name = "label3";
            this.label3.Size = new Size(65, 12);
            this.label3.TabIndex = 10;
            this.label3.Text = "最大浏览数";
            this.textBrowser.Location = new Point(135, 73);
            this.textBrowser.Name = "textBrowser";
            this.textBrowser.Size = new Size(41, 21);
            this.textBrowser.TabIndex = 11;
            base.AcceptButton = this.button4;
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(444, 363);
            base.Controls.Add(this.tabControl1);
            this.ForeColor = SystemColors.ControlText;
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Name = "OptionDlg";
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "选项";
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            base.ResumeLayout(false);
        }
    }
}
