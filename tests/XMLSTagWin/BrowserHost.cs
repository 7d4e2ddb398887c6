/*
 * Starts a separate STA thread running a Windows Forms message loop and routes every
 * XMLSGlobal.AppCommand call onto it through form.Invoke, so browser controls are made and used on
 * the thread that owns them. Run looks up a WebBrowserEx by the first argument as a domain key and
 * handles codes 20 to 30 itself. Any other code is appended with its arguments to Calls, and Run
 * returns whatever Answer gives for it. Tests read Calls under a lock on the list, as Called does,
 * and Dispose clears AppCommand and ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using WELVINIA;
using XMLSControls;

namespace Welneza.Tests.Window
{
    /// <summary>
    /// Test double of the main window's side of XMLSGlobal.AppCommand: a UI thread with a message
    /// loop that makes and drives WebBrowserEx controls for codes 20-30 as BrowserWindow does, and
    /// records every other command.
    /// </summary>
    public sealed class BrowserHost : IDisposable
    {
        /// <summary>
        /// Keyed by the domain string passed as the first argument, and only read or changed inside
        /// Run on the UI thread.
        /// </summary>
        public readonly Dictionary<string, WebBrowserEx> Browsers = new Dictionary<string, WebBrowserEx>();
        public readonly List<object[]> Calls = new List<object[]>();
        public readonly List<string> Shown = new List<string>();
        public Func<int, object[], object> Answer = (c, a) => null;
        private Form form;

        public BrowserHost()
        {
            // Blocks the constructor until the form's handle exists, so AppCommand is never set to
            // Invoke on a form that cannot take calls yet.
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread ui = new Thread(() =>
            {
                form = new Form();
                // Reading Handle forces the window handle to be created, which Invoke needs in
                // order to marshal calls onto this thread.
                IntPtr h = form.Handle;
                ready.Set();
                Application.Run();
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            ready.WaitOne();
            XMLSGlobal.AppCommand = (code, avgs) => form.Invoke(new Func<object>(() => Run(code, avgs)));
        }

        private object Run(int code, object[] a)
        {
            // A non-string first argument, or none at all, leaves domain and b null.
            string domain = a.Length > 0 ? a[0] as string : null;
            WebBrowserEx b = null;
            if (domain != null)
                Browsers.TryGetValue(domain, out b);
            switch (code)
            {
                case 20:
                    if (b == null)
                        Browsers[domain] = b = new WebBrowserEx { Size = new System.Drawing.Size(1024, 768) };
                    return b;
                case 21: if (b != null) { b.Stop(); b.Dispose(); Browsers.Remove(domain); } return null;
                case 22: return b == null || b.Completed;
                case 24: return b == null ? 0 : 1;
                case 25: b.Navigate((string)a[1]); return null;
                case 26: return b == null ? null : b.DrawToBitmap((int)a[1], (int)a[2]);
                case 27: return b.InvokeScript((string)a[1], (object[])a[2]);
                case 28: b.InsertScript((string)a[1]); return null;
                case 29: b.Next = new NextLocation { Domain = domain, Text = (string)a[1], Url = (string)a[2] }; return null;
                case 30: Shown.Add(domain); return null;
            }
            // Locked because test threads read Calls while the UI thread appends to it.
            lock (Calls)
                Calls.Add(new object[] { code, a });
            return Answer(code, a);
        }

        public bool Called(Func<object[], bool> match)
        {
            lock (Calls)
                return Calls.Exists(c => match(c));
        }

        public void Dispose()
        {
            XMLSGlobal.AppCommand = null;
            // BeginInvoke queues the exit on the UI thread without waiting for the loop to end.
            form.BeginInvoke(new Action(Application.ExitThread));
        }
    }
}
