// The main window, its page windows, tree, favourites, history and options,
// run headless (xvfb) on the module in tests/data/Welneza/application. Needs MONO_IOMAP=all.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using WELVINIA;
using Welneza;
using WeifenLuo.WinFormsUI.Docking;
using XMLSTag;
using Xunit;

namespace Welneza.Tests.Main
{
    /// <summary>
    /// xUnit makes a new instance for each test, so the constructor and Dispose run around every
    /// test in this collection.
    /// </summary>
    [Collection("Welneza main window")]
    public class MainWindowTests : IDisposable
    {
        static readonly string Dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data/Welneza/application/");
        /// <summary>
        /// A fresh main window for each test, closed and disposed in Dispose.
        /// </summary>
        MDIParent form;

        public MainWindowTests()
        {
            // Global settings are loaded from the data folder. _start.xml and the favourites file
            // are deleted, so each test starts without them and has no favourites.
            XMLSGlobal.Load(new Uri(Dir).ToString());
            File.Delete(AppDomain.CurrentDomain.BaseDirectory + "_start.xml");
            File.Delete(OrganizeFavorites.FileName);
            form = new MDIParent();
            Program.MainForm = form;
            // AppCommand is a private static method of Program, so it is bound by reflection. The
            // tests' XMLSGlobal.AppCommand calls then reach it, with Program.MainForm pointing at
            // this test's form.
            XMLSGlobal.AppCommand = (XMLSGlobal.XMLSAppCommand)Delegate.CreateDelegate(typeof(XMLSGlobal.XMLSAppCommand),
                typeof(Program).GetMethod("AppCommand", BindingFlags.NonPublic | BindingFlags.Static));
        }

        public void Dispose()
        {
            // Each start runs home.xmls, which adds job.xmls to the task domain "t:t" (module t, domain t):
            // no job may run on after the test, into the tests that follow.
            XMLSTask.Stop("t:t");
            Wait(() => XMLSTask.TaskDomain["t:t"] == null || ((XMLSTask)XMLSTask.TaskDomain["t:t"]).CurrentTask == 0);
            form.Close();
            form.Dispose();
        }

        static T Get<T>(object o, string name)
        {
            // Reads a private instance field by name. A name with no such field makes GetField
            // return null, and the call then throws NullReferenceException.
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        static bool Wait(Func<bool> done, int ms = 10000)
        {
            // Checks every 20 ms and pumps the message loop with DoEvents, so work posted to the
            // UI thread can happen on this thread meanwhile. After the time limit (10 s by
            // default) the last check is returned for the caller to assert.
            Stopwatch sw = Stopwatch.StartNew();
            while (!done() && sw.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return done();
        }

        string Output()
        {
            // The Output window's private rich text box holds all text written to output.
            return Get<RichTextBox>(form.OutputWindow, "richTextBoxOutput").Text;
        }

        [Fact]
        public void StartFillsTreeRunsHomePageAndItsTask()
        {
            form.Show();
            TreeView tree = Get<TreeView>(form, "treeViewNav");
            // Two top-level nodes are expected. The first is a Root node whose first child links
            // to the home page.
            Assert.Equal(2, tree.Nodes.Count);
            TreeNode home = tree.Nodes[0].Nodes[0];
            Assert.Equal("home", home.Text);
            Assert.Equal("about:t?xmls=home.xmls", ((TreeNodeTag)home.Tag).Link);
            Assert.Equal(TreeNodeTagType.Root, ((TreeNodeTag)tree.Nodes[0].Tag).NodeType);
            // Show opens the home page in an MDI child and runs its script, whose output includes
            // "home ran".
            Assert.True(Wait(() => Output().Contains("home ran")));
            ChildContent page = (ChildContent)form.ActiveMdiChild;
            Assert.Equal("about:t?xmls=home.xmls", page.Address);
            // task.add runs job.xmls in the background: a row in the task window while it runs,
            // its output in the Output window, the row gone when done.
            Assert.True(Wait(() => form.BrowserWin.GetTaskCount() == 1));
            Assert.True(Wait(() => Output().Contains("job done")));
            Assert.True(Wait(() => form.BrowserWin.GetTaskCount() == 0));
        }

        [Fact]
        public void OpenWindowReusesTargetAndCommandsFindIt()
        {
            form.Show();
            form.OpenWindow("about:t?xmls=plain.xmls", "a");
            // A second URL opened with the same target name "a" reuses that window, so the
            // document count stays the same.
            int count = form.dockPanel.DocumentsCount;
            form.OpenWindow("about:t?xmls=plain.xmls&x=1", "a");
            Assert.Equal(count, form.dockPanel.DocumentsCount);
            // Command 23 gives the address of the window with that target name, and 11 gives the
            // target name of the window at that address. An unknown target gives null.
            Assert.Equal("about:t?xmls=plain.xmls&x=1", XMLSGlobal.AppCommand(23, "a"));
            Assert.Equal("a", XMLSGlobal.AppCommand(11, "about:t?xmls=plain.xmls&x=1"));
            Assert.Null(XMLSGlobal.AppCommand(23, "none"));
            Assert.True(Wait(() => Output().Contains("plain ran")));
        }

        [Fact]
        public void CloseCommandsCloseByTabOrderAndFillHistory()
        {
            form.Show();
            // Starts from no document windows, so w0 to w3 open in tab order.
            form.CloseAllWindow();
            for (int i = 0; i < 4; i++)
                form.OpenWindow("about:t?xmls=plain.xmls&n=" + i, "w" + i);
            ChildContent w1 = form.FindWindow("w1"), w2 = form.FindWindow("w2");
            // CloseLeftWindow closes the tabs left of w1 (w0), CloseRightWindow those right of w2
            // (w3), and CloseOtherWindow all but w1 (w2).
            form.CloseLeftWindow(w1);
            Assert.Null(form.FindWindow("w0"));
            form.CloseRightWindow(w2);
            Assert.Null(form.FindWindow("w3"));
            form.CloseOtherWindow(w1);
            Assert.Null(form.FindWindow("w2"));
            Assert.Same(w1, form.FindWindow("w1"));
            form.CloseAllWindow();
            Assert.Equal(0, form.dockPanel.DocumentsCount);
            ToolStripMenuItem history = Get<ToolStripMenuItem>(form, "tsmiHistory");
            // w1 was the last window closed, and its address is the first history entry, so the
            // newest entry comes first.
            Assert.Equal("about:t?xmls=plain.xmls&n=1", history.DropDownItems[0].Text);
            form.OpenWindow("about:t?xmls=plain.xmls&n=1", "w1");
            form.CloseAllWindow();
            Assert.Equal(5, history.DropDownItems.Count);
        }

        [Fact]
        public void AddedFavoriteShowsInMenu()
        {
            form.Show();
            // The third argument is the target the favourite opens in, as FindWindow("p") shows
            // after the click.
            OrganizeFavorites dlg = new OrganizeFavorites("about:t?xmls=plain.xmls", "plain", "p");
            dlg.Show();
            Get<Button>(dlg, "buttonAdd").PerformClick();
            form.ReloadFavi();
            ToolStripMenuItem favorites = Get<ToolStripMenuItem>(form, "tsmiFavorites");
            // The favourite is expected at index 2 of the menu, after two other items. The
            // constructor deleted the favourites file, so it is the only favourite.
            Assert.Equal("plain", favorites.DropDownItems[2].Text);
            favorites.DropDownItems[2].PerformClick();
            Assert.Equal("about:t?xmls=plain.xmls", form.FindWindow("p").Address);
        }

        [Fact]
        public void RebuildRewritesModuleLinks()
        {
            // DataManage.Update writes _start.xml and _attach.xml in the base directory. Module
            // links become about:t?xmls=..., and a local page becomes the module folder's path
            // joined to page.html by a backslash.
            DataManage.Update();
            string start = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "_start.xml");
            Assert.Contains("link=\"about:t?xmls=home.xmls\"", start);
            Assert.Contains(Path.Combine(Dir, "t") + "\\page.html", start);
            Assert.Contains("link=\"https://127.0.0.1/\"", start);
            Assert.Contains("link=\"http://127.0.0.1/\"", File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "_attach.xml"));
        }

        [Fact]
        public void ShortcutTextBecomesKeys()
        {
            // "Ctrl+Shift+F5" gives both modifiers together with the key. A key name that does not
            // parse gives Keys.None, not the modifiers alone.
            Assert.Equal(Keys.Control | Keys.Shift | Keys.F5, new TreeNodeTag { Shortcut = "Ctrl+Shift+F5" }.GetShortcutKey());
            Assert.Equal(Keys.None, new TreeNodeTag { Shortcut = "Ctrl+Nope" }.GetShortcutKey());
        }

        [Fact]
        public void OptionsOkSavesFileAndGlobals()
        {
            string file = Dir + "application.xml";
            // The dialog writes this file, so its text is kept to compare against. finally writes
            // it back and reloads the globals, so later tests see the first settings.
            string saved = File.ReadAllText(file);
            int messages = 0;
            // A message box is modal and blocks PerformClick. The timer ticks inside that modal
            // loop, presses OK on the first modal form it finds and counts it.
            System.Windows.Forms.Timer ok = new System.Windows.Forms.Timer { Interval = 300 };
            ok.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                    if (f.Modal) { messages++; f.DialogResult = DialogResult.OK; break; }
            };
            try
            {
                // a count that is no whole number, or too large for an int: a message, the dialog stays open, nothing saved
                ok.Start();
                // "3000000000" is above int.MaxValue (2147483647), so it fails just as "abc" does.
                foreach (string count in new[] { "abc", "3000000000" })
                {
                    OptionDlg bad = new OptionDlg();
                    bad.textThreads.Text = count;
                    bad.Show();
                    // Each bad count must leave the file unchanged and the dialog's result None.
                    Get<Button>(bad, "button4").PerformClick();
                    Assert.Equal(saved, File.ReadAllText(file));
                    Assert.Equal(DialogResult.None, bad.DialogResult);
                }
                // One message for each bad value.
                Assert.Equal(2, messages);
                OptionDlg dlg = new OptionDlg();
                Assert.Equal("about:t?xmls=home.xmls", dlg.homepage.Text);
                dlg.textThreads.Text = "3";
                dlg.Show();
                // Enter in a field presses OK
                dlg.textThreads.Focus();
                // ProcessDialogKey is protected, so it is invoked by reflection to act as Enter
                // pressed with the focus in the thread count field.
                typeof(Form).GetMethod("ProcessDialogKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dlg, new object[] { Keys.Enter });
                Assert.Equal(3, XMLSGlobal.MaxThreads);
                Assert.Equal("3", new XMLSXmlMap(file).GetValue("threads"));
                XmlDocument doc = new XmlDocument();
                doc.Load(file);
                // The saved file is expected to hold seven named items under map.
                Assert.Equal(7, doc.SelectNodes("/map/item[@name]").Count);
            }
            finally
            {
                ok.Stop();
                File.WriteAllText(file, saved);
                XMLSGlobal.Load(new Uri(Dir).ToString());
            }
        }

        [Fact]
        public void BackForwardRefreshAndTabSwitchFollowTheActiveWindow()
        {
            form.Show();
            // Loading a second address into window "a" gives it a back history, so Back is
            // enabled.
            form.OpenWindow("about:t?xmls=plain.xmls", "a");
            form.OpenWindow("about:t?xmls=plain.xmls&x=1", "a");
            ChildContent a = form.FindWindow("a");
            ToolStripButton back = Get<ToolStripButton>(form, "btnBack"), forward = Get<ToolStripButton>(form, "btnForward");
            Assert.True(back.Enabled);
            a.GoBack();
            Assert.Equal("about:t?xmls=plain.xmls", a.Address);
            Assert.True(a.CanForward());
            a.GoForward();
            // After GoForward the address box shows the active window's address. Back stays
            // enabled and Forward is disabled at the newest entry.
            Assert.Equal("about:t?xmls=plain.xmls&x=1", Get<ToolStripComboBox>(form, "comboAddress").Text);
            Assert.True(back.Enabled && !forward.Enabled);
            // Each run of plain.xmls writes output, so the refresh shows up as more output lines.
            int runs = Output().Split('\n').Length;
            a.GoRefresh();
            Assert.True(Wait(() => Output().Split('\n').Length > runs));
            form.OpenWindow("about:t?xmls=plain.xmls&b=1", "b");
            // Making a the active pane content and pumping events makes it the active MDI child.
            // Command 12 then reports its address and the address box shows it. Command 14
            // activates a window by its target name.
            a.Pane.ActiveContent = a;
            Application.DoEvents();
            Assert.Same(a, form.ActiveMdiChild);
            Assert.Equal(a.Address, XMLSGlobal.AppCommand(12));
            Assert.Equal(a.Address, Get<ToolStripComboBox>(form, "comboAddress").Text);
            XMLSGlobal.AppCommand(14, "b");
            Assert.Equal("b", ((ChildContent)form.ActiveMdiChild).TargetName);
        }

        [Fact]
        public void PageRequestAndExecuteReturnScriptResults()
        {
            form.Show();
            form.OpenWindow("about:t?xmls=plain.xmls", "a");
            ChildContent a = form.FindWindow("a");
            // request runs another script of the module from this window and gives the page it
            // wrote; execute calls the page script's greet function. A file that does not exist
            // gives null.
            Assert.Equal("plain page", a.request("?xmls=plain.xmls"));
            Assert.Equal("hi", Convert.ToString(a.execute("greet", null)));
            Assert.Null(a.request("?xmls=none.xmls"));
        }

        [Fact]
        public void OutputAndTaskRowsFollowAppCommands()
        {
            form.Show();
            // Command 1 writes "boom" to output, and the status label then shows a fixed prefix
            // followed by the output length.
            XMLSGlobal.AppCommand(1, "u", "boom");
            Assert.True(Wait(() => Output().Contains("boom")));
            Assert.Equal("输出:" + form.OutputWindow.GetLength(), Get<ToolStripStatusLabel>(form, "toolStripStatusOut").Text);
            ListView rows = Get<ListView>(form.BrowserWin, "listViewThread");
            // Commands 4, 5 and 6 add, update and remove a task row keyed by the URL; the row's
            // second column holds the progress text.
            XMLSGlobal.AppCommand(4, 3, "http://d/x", "0%");
            XMLSGlobal.AppCommand(5, "http://d/x", "50%");
            Assert.True(Wait(() => rows.Items.ContainsKey("http://d/x") && rows.Items["http://d/x"].SubItems[1].Text == "50%"));
            XMLSGlobal.AppCommand(6, "http://d/x");
            Assert.True(Wait(() => !rows.Items.ContainsKey("http://d/x")));
            // a hidden browser with a pending step: shown in BrowserView, whose continue queues it
            XMLSGlobal.AppCommand(20, "dom", -1);
            XMLSGlobal.AppCommand(29, "dom", "next", "about:t?xmls=plain.xmls&n=9");
            rows.Items["dom"].Selected = true;
            // Closing the row from the task window's menu drops the hidden browser together with
            // its pending step.
            Get<ToolStripMenuItem>(form.BrowserWin, "menuItemClose").PerformClick();
            Assert.False(rows.Items.ContainsKey("dom"));
            XMLSGlobal.AppCommand(20, "dom", -1);
            XMLSGlobal.AppCommand(29, "dom", "next", "about:t?xmls=plain.xmls&n=9");
            XMLSGlobal.AppCommand(30, "dom");
            Assert.True(Wait(() => form.BrowserViewWindow.Visible));
            Get<ToolStripButton>(form.BrowserViewWindow, "btnNext").PerformClick();
            // After continue, the row's status column is expected to show the finished text, and
            // the queued address runs plain.xmls.
            Assert.Equal("完成", rows.Items["dom"].SubItems[1].Text);
            Assert.True(Wait(() => Output().Contains("plain ran")));
        }

        [Fact]
        public void SendMessageShowsTextAndOkOpensItsUrl()
        {
            form.Show();
            // The timer presses OK on the modal message once and then stops itself.
            System.Windows.Forms.Timer ok = new System.Windows.Forms.Timer { Interval = 300 };
            ok.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                    if (f.Modal) { ok.Stop(); f.DialogResult = DialogResult.OK; break; }
            };
            ok.Start();
            // Command 17 shows the text in a modal message; OK opens the given URL in a window
            // with target "m".
            XMLSGlobal.AppCommand(17, "hello", "about:t?xmls=plain.xmls", "m");
            Assert.True(Wait(() => form.FindWindow("m") != null));
        }
    }
}
