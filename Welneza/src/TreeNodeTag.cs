/*
 * Holds the data attached to each navigation tree node: its link, text, target, shortcut text and
 * kind (link, folder or root). It also turns the shortcut text into a Keys value that can be used
 * for a hotkey.
 */
using System;
using System.Windows.Forms;
using WELVINIA;

namespace Welneza
{
    public class TreeNodeTag
    {
        public string Link;
        public string Text;
        public string Target;
        public string Shortcut;
        public TreeNodeTagType NodeType;

        /// <summary>
        /// Parses text such as "Ctrl+Shift+F5" by OR-ing each part into the result, giving
        /// Keys.Control | Keys.Shift | Keys.F5. Modifier names must match exactly, and any other
        /// part must be a valid Keys name. If any part fails to parse, the whole result is
        /// Keys.None, and a null or empty shortcut also gives None.
        /// </summary>
        public Keys GetShortcutKey()
        {
            Keys key = Keys.None;
            if (!string.IsNullOrEmpty(Shortcut))
            {
                string[] ss = Shortcut.Split('+');
                for (int i = 0; i < ss.Length; i++)
                {
                    switch (ss[i])
                    {
                        case "Ctrl":
                            key |= Keys.Control;
                            break;
                        case "Alt":
                            key |= Keys.Alt;
                            break;
                        case "Shift":
                            key |= Keys.Shift;
                            break;
                        default:
                            try
                            {
                                key |= (Keys)Enum.Parse(typeof(Keys), ss[i]);
                            }
                            catch
                            {
                                return Keys.None;
                            }
                            break;
                    }
                }
            }
            return key;
        }
    }

    public enum TreeNodeTagType
    {
        Link,
        Folder,
        Root
    }
}
