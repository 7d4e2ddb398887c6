/*
 * A dockable log pane that is hidden rather than destroyed when closed and appends colored entries
 * to a rich text box. OutputEx writes a blue timestamp and a green url on one line and a black
 * message on the next. Output writes a single black message line. Both clear the whole log once it
 * passes 1000 lines. Both then call the main window's SetOutStatus. They are reached through the
 * delegates declared here, which Program's command dispatch runs on the UI thread.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using WELVINIA;

namespace Welneza
{
    public class OutputWindow : DockContent
    {
        public delegate void delegateOutput(string msg);
        public delegate void delegateOutputEx(string url, string msg);

        private IContainer components;
        private RichTextBox richTextBoxOutput;

        public OutputWindow()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(OutputWindow));
            this.richTextBoxOutput = new RichTextBox();
            this.SuspendLayout();
            // 
            // richTextBoxOutput
            // 
            this.richTextBoxOutput.Dock = DockStyle.Fill;
            this.richTextBoxOutput.Location = new Point(0, 2);
            this.richTextBoxOutput.Name = "richTextBoxOutput";
            this.richTextBoxOutput.Size = new Size(255, 361);
            this.richTextBoxOutput.TabIndex = 2;
            this.richTextBoxOutput.Text = "";
            // 
            // OutputWindow
            // 
            this.ClientSize = new Size(255, 365);
            this.Controls.Add(this.richTextBoxOutput);
            this.Font = new Font("宋体", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.HideOnClose = true;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "OutputWindow";
            this.Padding = new Padding(0, 2, 0, 2);
            this.ShowHint = DockState.DockRightAutoHide;
            this.TabText = "输出";
            this.Text = "输出";
            this.ResumeLayout(false);
        }

        public void OutputEx(string url, string msg)
        {
            // The whole log is cleared rather than trimmed, so it holds at most about 1000 lines
            // plus the new entry.
            if (richTextBoxOutput.Lines.Length > 1000)
            {
                richTextBoxOutput.Clear();
            }

            // The caret moves to the end before appending, so the new text is visible; Focus also
            // takes keyboard focus from other controls.
            richTextBoxOutput.Focus();
            richTextBoxOutput.Select(richTextBoxOutput.TextLength, 0);
            richTextBoxOutput.ScrollToCaret();

            // Each part is colored by saving the length before appending and then selecting just
            // the appended range. For example, if the length is 50 and the timestamp is 19
            // characters, Select(50, 19) colors only the timestamp.
            int old = richTextBoxOutput.TextLength;
            richTextBoxOutput.AppendText(DateTime.Now.ToString());
            richTextBoxOutput.Select(old, richTextBoxOutput.TextLength - old);
            richTextBoxOutput.SelectionColor = Color.Blue;

            richTextBoxOutput.AppendText("  ");

            old = richTextBoxOutput.TextLength;
            richTextBoxOutput.AppendText(url);
            richTextBoxOutput.Select(old, richTextBoxOutput.TextLength - old);
            richTextBoxOutput.SelectionColor = Color.Green;

            richTextBoxOutput.AppendText("\r\n");

            old = richTextBoxOutput.TextLength;
            richTextBoxOutput.AppendText(msg);
            richTextBoxOutput.Select(old, richTextBoxOutput.TextLength - old);
            richTextBoxOutput.SelectionColor = Color.Black;

            richTextBoxOutput.AppendText("\r\n");

            Program.MainForm.SetOutStatus();
        }

        public void Output(string msg)
        {
            if (richTextBoxOutput.Lines.Length > 1000)
            {
                richTextBoxOutput.Clear();
            }

            int old = richTextBoxOutput.TextLength;
            richTextBoxOutput.AppendText(msg);
            richTextBoxOutput.Select(old, richTextBoxOutput.TextLength - old);
            richTextBoxOutput.SelectionColor = Color.Black;

            richTextBoxOutput.AppendText("\r\n");

            Program.MainForm.SetOutStatus();
        }

        /// <summary>
        /// Counts every character in the log, line breaks included.
        /// </summary>
        public int GetLength()
        {
            return richTextBoxOutput.Text.Length;
        }
    }
}
