/*
 * Starts the application and relays numbered commands from the scripting engine to the main
 * window. Main loads the engine settings from the "application" folder beside the executable,
 * reads two on/off flags, installs AppCommand as the engine's callback, loads the tag extensions
 * and runs MDIParent on an STA thread. AppCommand moves every command onto the window's UI thread.
 * Commands that return a value, or that the caller must wait for, use blocking Invoke. Output,
 * opening windows, adding, updating or removing rows, Show and SendMessage use BeginInvoke and
 * return null at once. Exit removes the callback so the engine can no longer reach the window.
 */
using System;
using System.Windows.Forms;
using WELVINIA;
using WeifenLuo.WinFormsUI.Docking;
using XMLSTag;

namespace Welneza
{
    static class Program
    {
        public static bool ScriptError = false;
        public static bool PopupWindow=false;
        public static MDIParent MainForm;

        [STAThread]
        static void Main()
        {
            // The base directory plus "application\" becomes a file URI string, because the engine
            // is loaded by URI rather than by local path.
            XMLSGlobal.Load(new Uri(AppDomain.CurrentDomain.BaseDirectory + "application\\").ToString());
            // The callback is installed before MainForm exists, so any command that arrives before
            // the form is built is caught by the null check in AppCommand and dropped.
            XMLSGlobal.AppCommand = AppCommand;
            // The setting is converted to a number and then to a flag: "1" becomes 1 and then
            // true, "0" becomes false, and any nonzero value counts as true.
            ScriptError = Convert.ToBoolean(Convert.ToUInt32(XMLSGlobal.Application["scriptError"]));
            PopupWindow = Convert.ToBoolean(Convert.ToUInt32(XMLSGlobal.Application["popupWindow"]));

            XMLSTagPlus.Load();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            MainForm = new MDIParent();
            Application.Run(MainForm);
        }

        public static void Exit()
        {
            XMLSGlobal.AppCommand = null;
        }

        /// <summary>
        /// The code picks the target method, and avgs is passed through unchanged as that method's
        /// argument list. Its count and types must therefore match the delegate exactly. For
        /// example, code 1 needs two strings, a url and a message. A mismatch makes Invoke throw,
        /// or with BeginInvoke makes the later call fail on the UI thread. Unknown codes, such as
        /// 18, 19 or anything above 30, fall through and return null.
        /// </summary>
        static object AppCommand(int code, object[] avgs)
        {
            if (MainForm == null)
                return null;
            switch (code)
            {
                // Codes 1 and 2 only write to the log, so they are queued without waiting and the
                // script keeps running while the text is appended.
                case 1:
                    MainForm.BeginInvoke(new OutputWindow.delegateOutputEx(MainForm.OutputWindow.OutputEx), avgs);
                    break;
                case 2:
                    MainForm.BeginInvoke(new OutputWindow.delegateOutput(MainForm.OutputWindow.Output), avgs);
                    break;
                case 3:
                    MainForm.BeginInvoke(new MDIParent.delegateOpenWindow(MainForm.OpenWindow), avgs);
                    break;
                case 4:
                    MainForm.BeginInvoke(new BrowserWindow.delegateAdd(MainForm.BrowserWin.Add), avgs);
                    break;
                case 5:
                    MainForm.BeginInvoke(new BrowserWindow.delegateUpdate(MainForm.BrowserWin.Update), avgs);
                    break;
                // Remove is queued like Add (4): a page script runs on the window's own thread,
                // where an Invoke would run before the Add it had queued. Codes 21, 28 and 29 block.
                case 6:
                    MainForm.BeginInvoke(new BrowserWindow.delegateRemove(MainForm.BrowserWin.Remove), avgs);
                    break;
                case 7:
                    // Codes 7 through 16 return the target method's result as an object, which the
                    // engine receives directly.
                    return MainForm.Invoke(new MDIParent.delegateInvokeScript(MainForm.InvokeScript), avgs);
                case 8:
                    return MainForm.Invoke(new MDIParent.delegateInsertScript(MainForm.InsertScript), avgs);
                case 9:
                    return MainForm.Invoke(new MDIParent.delegateGetWindowStatus(MainForm.GetWindowStatus), avgs);
                case 10:
                    return MainForm.Invoke(new MDIParent.delegateGetWindowImage(MainForm.GetWindowImage), avgs);
                case 11:
                    return MainForm.Invoke(new MDIParent.delegateGetWindowName(MainForm.GetWindowName), avgs);
                case 12:
                    return MainForm.Invoke(new MDIParent.delegateGetActiveWindowUrl(MainForm.GetActiveWindowUrl), avgs);
                case 13:
                    return MainForm.Invoke(new MDIParent.delegateExecCommand(MainForm.ExecCommand), avgs);
                case 14:
                    return MainForm.Invoke(new MDIParent.delegateActiveWindow(MainForm.ActiveWindow), avgs);
                case 15:
                    return MainForm.Invoke(new MDIParent.delegateGetDocumentText(MainForm.GetDocumentText), avgs);
                case 16:
                    return MainForm.Invoke(new MDIParent.delegateGetBodyText(MainForm.GetBodyText), avgs);
                case 17:
                    MainForm.BeginInvoke(new MDIParent.delegateSendMessage(MainForm.SendMessage), avgs);
                    break;
                case 20:
                    return MainForm.Invoke(new BrowserWindow.delegateCreate(MainForm.BrowserWin.Create), avgs);
                case 21:
                    MainForm.Invoke(new BrowserWindow.delegateClose(MainForm.BrowserWin.Close), avgs);
                    break;
                case 22:
                    return MainForm.Invoke(new BrowserWindow.delegateIsComplete(MainForm.BrowserWin.IsComplete), avgs);
                case 23:
                    return MainForm.Invoke(new MDIParent.delegateGetWindowUrl(MainForm.GetWindowUrl), avgs);
                case 24:
                    return MainForm.Invoke(new BrowserWindow.delegateExist(MainForm.BrowserWin.Exist), avgs);
                case 25:
                    return MainForm.Invoke(new BrowserWindow.delegateOpen(MainForm.BrowserWin.Open), avgs);
                case 26:
                    return MainForm.Invoke(new BrowserWindow.delegateDrawToBitmap(MainForm.BrowserWin.DrawToBitmap), avgs);
                case 27:
                    return MainForm.Invoke(new BrowserWindow.delegateInvokeScript(MainForm.BrowserWin.InvokeScript), avgs);
                case 28:
                    MainForm.Invoke(new BrowserWindow.delegateInsertScript(MainForm.BrowserWin.InsertScript), avgs);
                    break;
                case 29:
                    MainForm.Invoke(new BrowserWindow.delegateNext(MainForm.BrowserWin.Next), avgs);
                    break;
                case 30:
                    MainForm.BeginInvoke(new BrowserWindow.delegateShow(MainForm.BrowserWin.Show), avgs);
                    break;
            }
            // This is reached by queued commands, by blocking commands with no result and by
            // unknown codes, so null does not mean failure.
            return null;
        }
    }
}
