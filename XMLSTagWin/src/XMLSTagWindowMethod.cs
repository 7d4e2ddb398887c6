/*
 * The window tag's methods (XMLSTagWindow.Parse dispatches here by XMLSTagWindowMethodCode). Each
 * one reads its attributes in the order XMLSTagWindow.GetParameters lists them and asks the main
 * window through XMLSGlobal.AppCommand, with the code and argument types of the matching
 * MDIParent delegate in Program.AppCommand. The clipboard methods work here directly.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using WELVINIA;
using XMLSCore;

namespace XMLSTag
{
    /// <summary>
    /// Numbers the window tag's methods from 1 (Out) to 17 (SendMessage), one more per member, so
    /// Wait is 9. These are not the codes passed to Command: Out sends 2, and Wait polls with 9.
    /// </summary>
    public enum XMLSTagWindowMethodCode
    {
        Out = 1,
        Open,
        InvokeScript,
        InsertScript,
        GetUrl,
        GetStatus,
        GetImage,
        GetName,
        Wait,
        GetActiveName,
        GetClipboard,
        SetClipboard,
        ExecCommand,
        Active,
        GetDocumentText,
        GetBodyText,
        SendMessage,
    }

    public class XMLSTagWindowMethod
    {
        // How long wait polls a window's status before it gives up (seconds).
        public static int WaitSeconds = 60;

        /// <summary>
        /// The single route to the main window: the code picks the MDIParent handler and avgs
        /// carries its arguments. When no AppCommand is hooked it returns null instead, and callers
        /// pass that on as the tag's return value.
        /// </summary>
        static object Command(int code, params object[] avgs)
        {
            if (XMLSGlobal.AppCommand == null)
                return null;
            return XMLSGlobal.AppCommand(code, avgs);
        }

        /// <summary>
        /// out value: writes value to the output window.
        /// </summary>
        public static XMLSReturn Out(XMLSShell shell, XMLSNode node)
        {
            string value;
            // A false read returns Wait before anything is sent. Every method here reads all its
            // attributes before acting, so such a return leaves no command half done.
            if (node.TryGetAttribute(shell, 0, out value) == false) return XMLSReturn.Wait;
            Command(2, value);
            return XMLSReturn.Succeed;
        }

        /// <summary>
        /// open path [target]: opens the page in a window (target "_blank" when absent).
        /// </summary>
        public static XMLSReturn Open(XMLSShell shell, XMLSNode node)
        {
            string path;
            if (node.TryGetAttribute(shell, 0, out path) == false) return XMLSReturn.Wait;
            // Used when the optional second attribute is absent; a present but unready attribute
            // still returns Wait.
            string target = "_blank";
            if (node.ContainsAttribute(1))
            {
                if (node.TryGetAttribute(shell, 1, out target) == false) return XMLSReturn.Wait;
            }
            // Only the path is made absolute against the script's environment; target goes through
            // unchanged.
            Command(3, shell.Environ.GetAbsoluteWebPath(path), target);
            return XMLSReturn.Succeed;
        }

        /// <summary>
        /// invokeScript url method avgs...: calls a script function of the window's page; every
        /// attribute from avgs on is one argument.
        /// </summary>
        public static XMLSReturn InvokeScript(XMLSShell shell, XMLSNode node)
        {
            string url, method;
            if (node.TryGetAttribute(shell, 0, out url) == false) return XMLSReturn.Wait;
            if (node.TryGetAttribute(shell, 1, out method) == false) return XMLSReturn.Wait;
            object[] avgs = null;
            // Attributes from index 2 on are script arguments. With 5 attributes, length is 3 and
            // indexes 2, 3 and 4 fill avgs[0] to avgs[2]; with 2 or fewer attributes, avgs stays
            // null rather than becoming an empty array.
            int length = node.GetAttributeCount() - 2;
            if (length > 0)
            {
                avgs = new object[length];
                for (int i = 0; i < length; i++)
                {
                    // Any unready argument ends the whole call with Wait, and the arguments
                    // already read are discarded.
                    if (node.TryGetAttribute(shell, i + 2, out avgs[i]) == false) return XMLSReturn.Wait;
                }
            }
            node.SetReturnValue(shell, Command(7, url, method, avgs));
            return XMLSReturn.Succeed;
        }

        public static XMLSReturn InsertScript(XMLSShell shell, XMLSNode node)
        {
            string url, script;
            if (node.TryGetAttribute(shell, 0, out url) == false) return XMLSReturn.Wait;
            if (node.TryGetAttribute(shell, 1, out script) == false) return XMLSReturn.Wait;
            Command(8, url, script);
            return XMLSReturn.Succeed;
        }

        public static XMLSReturn GetUrl(XMLSShell shell, XMLSNode node)
        {
            string name;
            if (node.TryGetAttribute(shell, 0, out name) == false) return XMLSReturn.Wait;
            node.SetReturnValue(shell, Command(23, name));
            return XMLSReturn.Succeed;
        }

        public static XMLSReturn GetStatus(XMLSShell shell, XMLSNode node)
        {
            string name;
            if (node.TryGetAttribute(shell, 0, out name) == false) return XMLSReturn.Wait;
            // Convert.ToInt32 maps a null result to 0, so without an AppCommand the status reads
            // as 0.
            node.SetReturnValue(shell, Convert.ToInt32(Command(9, name)));
            return XMLSReturn.Succeed;
        }

        public static XMLSReturn GetImage(XMLSShell shell, XMLSNode node)
        {
            string url, src;
            if (node.TryGetAttribute(shell, 0, out url) == false) return XMLSReturn.Wait;
            if (node.TryGetAttribute(shell, 1, out src) == false) return XMLSReturn.Wait;
            node.SetReturnValue(shell, Command(10, url, src));
            return XMLSReturn.Succeed;
        }

        public static XMLSReturn GetName(XMLSShell shell, XMLSNode node)
        {
            string url;
            if (node.TryGetAttribute(shell, 0, out url) == false) return XMLSReturn.Wait;
            node.SetReturnValue(shell, Command(11, url));
            return XMLSReturn.Succeed;
        }

        /// <summary>
        /// wait name: polls the window's status until it is no longer 0 (loading), and gives up
        /// after WaitSeconds.
        /// </summary>
        public static XMLSReturn Wait(XMLSShell shell, XMLSNode node)
        {
            string name;
            if (node.TryGetAttribute(shell, 0, out name) == false) return XMLSReturn.Wait;
            // Wall-clock start. The loop ends on the first status other than 0, or once
            // WaitSeconds have passed; both ways report Succeed, so a time-out cannot be told
            // apart.
            DateTime st = DateTime.Now;
            while ((DateTime.Now - st).TotalSeconds < WaitSeconds)
            {
                object status = Command(9, name);
                // A null status, as when no AppCommand is hooked, also ends the wait at once
                // instead of polling for the full time.
                if (status == null || Convert.ToInt32(status) != 0)
                    break;
                // DoEvents pumps pending messages on this thread so the window can keep loading
                // while the loop holds it. With 50 ms sleeps, 60 seconds allow at most about 1200
                // polls.
                Application.DoEvents();
                Thread.Sleep(50);
            }
            return XMLSReturn.Succeed;
        }

        public static XMLSReturn GetActiveUrl(XMLSShell shell, XMLSNode node)
        {
            // Takes no attributes; the command's answer becomes the return value, and that answer
            // is null without an AppCommand.
            node.SetReturnValue(shell, Command(12));
            return XMLSReturn.Succeed;
        }

        /// <summary>
        /// getClipboard [type]: "html" gives the HTML format, "image" the image, anything else
        /// the text.
        /// </summary>
        public static XMLSReturn GetClipboard(XMLSShell shell, XMLSNode node)
        {
            // The type is optional. Any value other than html or image falls through to plain
            // text, the same as the default.
            string type = "text";
            if (node.ContainsAttribute(0))
            {
                if (node.TryGetAttribute(shell, 0, out type) == false) return XMLSReturn.Wait;
            }
            object value;
            switch (type)
            {
                case "html":
                    value = Clipboard.GetText(TextDataFormat.Html);
                    break;
                case "image":
                    value = Clipboard.GetImage();
                    break;
                default:
                    value = Clipboard.GetText();
                    break;
            }
            node.SetReturnValue(shell, value);
            return XMLSReturn.Succeed;
        }

        public static XMLSReturn SetClipboard(XMLSShell shell, XMLSNode node)
        {
            string type;
            if (node.TryGetAttribute(shell, 0, out type) == false) return XMLSReturn.Wait;
            object value;
            // Read as an object so the image case can receive an Image unchanged; the text cases
            // convert it with Convert.ToString.
            if (node.TryGetAttribute(shell, 1, out value) == false) return XMLSReturn.Wait;
            switch (type)
            {
                case "html":
                    Clipboard.SetText(Convert.ToString(value), TextDataFormat.Html);
                    break;
                case "image":
                    // A value that is not an Image is reported as InvalidCast on attribute 1, the
                    // value, and nothing is put on the clipboard.
                    if (value is Image == false)
                        return shell.ThrowError(node, XMLSError.InvalidCast, 1);
                    Clipboard.SetImage((Image)value);
                    break;
                default:
                    Clipboard.SetText(Convert.ToString(value));
                    break;
            }
            return XMLSReturn.Succeed;
        }

        public static XMLSReturn ExecCommand(XMLSShell shell, XMLSNode node)
        {
            string name, command;
            if (node.TryGetAttribute(shell, 0, out name) == false) return XMLSReturn.Wait;
            if (node.TryGetAttribute(shell, 1, out command) == false) return XMLSReturn.Wait;
            // Both later attributes are optional: showUI defaults to 0 and value to null.
            // Convert.ToBoolean turns any non-zero showUI into true, so 2 gives true and 0 gives
            // false.
            int showUI = 0;
            object value = null;
            if (node.ContainsAttribute(2))
            {
                if (node.TryGetAttribute(shell, 2, out showUI) == false) return XMLSReturn.Wait;
            }
            if (node.ContainsAttribute(3))
            {
                if (node.TryGetAttribute(shell, 3, out value) == false) return XMLSReturn.Wait;
            }
            Command(13, name, command, Convert.ToBoolean(showUI), value);
            return XMLSReturn.Succeed;
        }

        public static XMLSReturn Active(XMLSShell shell, XMLSNode node)
        {
            string name;
            if (node.TryGetAttribute(shell, 0, out name) == false) return XMLSReturn.Wait;
            Command(14, name);
            return XMLSReturn.Succeed;
        }

        public static XMLSReturn GetDocumentText(XMLSShell shell, XMLSNode node)
        {
            string name;
            if (node.TryGetAttribute(shell, 0, out name) == false) return XMLSReturn.Wait;
            node.SetReturnValue(shell, Command(15, name));
            return XMLSReturn.Succeed;
        }

        public static XMLSReturn GetBodyText(XMLSShell shell, XMLSNode node)
        {
            string name;
            if (node.TryGetAttribute(shell, 0, out name) == false) return XMLSReturn.Wait;
            node.SetReturnValue(shell, Command(16, name));
            return XMLSReturn.Succeed;
        }

        /// <summary>
        /// sendMessage text url [target]: shows text to the user; OK opens url in the window
        /// named target.
        /// </summary>
        public static XMLSReturn SendMessage(XMLSShell shell, XMLSNode node)
        {
            string text, url;
            if (node.TryGetAttribute(shell, 0, out text) == false) return XMLSReturn.Wait;
            if (node.TryGetAttribute(shell, 1, out url) == false) return XMLSReturn.Wait;
            // Unlike open, an absent target stays null rather than becoming _blank.
            string target = null;
            if (node.ContainsAttribute(2))
            {
                if (node.TryGetAttribute(shell, 2, out target) == false) return XMLSReturn.Wait;
            }
            // An empty url is left empty; any other url is made absolute against the script's
            // environment before it is sent.
            if (url.Length > 0) url = shell.Environ.GetAbsoluteWebPath(url);
            Command(17, text, url, target);
            return XMLSReturn.Succeed;
        }
    }
}
