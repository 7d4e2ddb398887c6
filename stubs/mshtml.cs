/*
 * Stand-in for the mshtml interop assembly (the IE document object model), which does not exist
 * outside Windows. It holds only the interfaces and classes the code uses, built over an
 * HtmlAgilityPack document: XMLSControls.WebBrowserEx loads each page into an HTMLDocument, and
 * getElementById, getElementsByName, getElementsByTagName, attributes, inner/outer HTML and text,
 * input values and checks and select index work on that page. No page script runs: click follows a
 * link, toggles a check box or radio button and submits a form, and does nothing else.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using HtmlAgilityPack;

namespace mshtml
{
    public interface IHTMLElement
    {
        object getAttribute(string strAttributeName, int lFlags);
        void setAttribute(string strAttributeName, object AttributeValue, int lFlags);
        string innerHTML { get; set; }
        string outerHTML { get; set; }
        string innerText { get; set; }
        string outerText { get; set; }
        void click();
    }

    public interface IHTMLElementCollection
    {
        int length { get; }
        object item(object name, object index);
    }

    public interface IHTMLInputElement
    {
        string value { get; set; }
        bool @checked { get; set; }
        bool defaultChecked { set; }
    }

    public interface IHTMLScriptElement
    {
        string text { set; }
    }

    public interface IHTMLImgElement
    {
        string src { get; }
    }

    public interface IHTMLControlElement
    {
    }

    public interface IHTMLControlRange
    {
        void add(IHTMLControlElement item);
        bool execCommand(string cmdID, bool showUI, object value);
    }

    /// <summary>
    /// The page. Browser is the control that loaded it, so a click can navigate it.
    /// </summary>
    public class HTMLDocument
    {
        internal HtmlDocument Html;
        internal string Url;
        internal XMLSControls.WebBrowserEx Browser;
        private IHTMLElement active;
        private Dictionary<HtmlNode, HTMLElementClass> elements = new Dictionary<HtmlNode, HTMLElementClass>();

        internal HTMLDocument(string html, string url, XMLSControls.WebBrowserEx browser)
        {
            Html = new HtmlDocument();
            Html.LoadHtml(html ?? "");
            Url = url;
            Browser = browser;
        }

        internal IHTMLElement Wrap(HtmlNode node)
        {
            if (node == null)
                return null;
            HTMLElementClass e;
            if (!elements.TryGetValue(node, out e))
            {
                switch (node.Name)
                {
                    case "input": e = new HTMLInputElementClass(); break;
                    case "select": e = new HTMLSelectElementClass(); break;
                    case "body": e = new HTMLBody(); break;
                    default: e = new HTMLElementClass(); break;
                }
                e.Node = node;
                e.Document = this;
                elements[node] = e;
            }
            return e;
        }

        internal IEnumerable<HtmlNode> All()
        {
            return Html.DocumentNode.Descendants().Where(n => n.NodeType == HtmlNodeType.Element);
        }

        public string title
        {
            get
            {
                HtmlNode t = All().FirstOrDefault(n => n.Name == "title");
                return t == null ? "" : HtmlEntity.DeEntitize(t.InnerText).Trim();
            }
        }

        public IHTMLElement body
        {
            // A page with no body tag gives null here, unlike IE, whose parser always creates a
            // body element.
            get { return Wrap(All().FirstOrDefault(n => n.Name == "body")); }
        }

        /// <summary>
        /// The element last clicked, else the body, as in IE.
        /// </summary>
        public IHTMLElement activeElement
        {
            get { return active ?? body; }
            internal set { active = value; }
        }

        public IHTMLElement getElementById(string v)
        {
            return Wrap(All().FirstOrDefault(n => n.GetAttributeValue("id", null) == v));
        }

        public IHTMLElementCollection getElementsByName(string v)
        {
            return new HTMLElementCollection(this, All().Where(n => n.GetAttributeValue("name", null) == v));
        }

        public IHTMLElementCollection getElementsByTagName(string v)
        {
            string name = (v ?? "").ToLowerInvariant();
            return new HTMLElementCollection(this, All().Where(n => name == "*" || n.Name == name));
        }

        /// <summary>
        /// Adds a script element to the head; the script is not run.
        /// </summary>
        internal void InsertScript(string script)
        {
            HtmlNode head = All().FirstOrDefault(n => n.Name == "head");
            if (head == null)
            {
                HtmlNode html = All().FirstOrDefault(n => n.Name == "html") ?? Html.DocumentNode;
                head = Html.CreateElement("head");
                html.PrependChild(head);
            }
            HtmlNode s = Html.CreateElement("script");
            s.SetAttributeValue("type", "text/javascript");
            s.AppendChild(Html.CreateTextNode(script));
            head.AppendChild(s);
        }

        internal string Resolve(string url)
        {
            Uri b;
            Uri u;
            if (url != null && Uri.TryCreate(Url, UriKind.Absolute, out b) && Uri.TryCreate(b, url, out u))
                return u.AbsoluteUri;
            return url;
        }
    }

    public class HTMLElementCollection : IHTMLElementCollection
    {
        private HTMLDocument doc;
        private List<HtmlNode> nodes;

        internal HTMLElementCollection(HTMLDocument doc, IEnumerable<HtmlNode> nodes)
        {
            this.doc = doc;
            // The matching nodes are fixed when the collection is made, so later changes to the
            // page are not seen, unlike IE, whose element collections are live.
            this.nodes = nodes.ToList();
        }

        public int length
        {
            get { return nodes.Count; }
        }

        /// <summary>
        /// A string name picks the elements with that id or name, and index counts among them; a
        /// null name (or a number) counts over the whole collection.
        /// </summary>
        public object item(object name, object index)
        {
            List<HtmlNode> list = nodes;
            if (name is string)
            {
                string s = (string)name;
                list = nodes.Where(n => n.GetAttributeValue("id", null) == s || n.GetAttributeValue("name", null) == s).ToList();
            }
            else if (name != null)
            {
                index = name;
            }
            int i = index == null ? 0 : Convert.ToInt32(index);
            if (i < 0 || i >= list.Count)
                return null;
            return doc.Wrap(list[i]);
        }
    }

    public class HTMLElementClass : IHTMLElement, IHTMLControlElement
    {
        internal HtmlNode Node;
        internal HTMLDocument Document;

        internal static string Esc(string s)
        {
            return (s ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }

        public object getAttribute(string strAttributeName, int lFlags)
        {
            string v = Node.GetAttributeValue(strAttributeName, null);
            return v == null ? null : HtmlEntity.DeEntitize(v);
        }

        public void setAttribute(string strAttributeName, object AttributeValue, int lFlags)
        {
            Node.SetAttributeValue(strAttributeName, Esc(Convert.ToString(AttributeValue)));
        }

        public string innerHTML
        {
            get { return Node.InnerHtml; }
            set { Node.InnerHtml = value ?? ""; }
        }

        public string outerHTML
        {
            get { return Node.OuterHtml; }
            set
            {
                HtmlNode div = Document.Html.CreateElement("div");
                div.InnerHtml = value ?? "";
                foreach (HtmlNode n in div.ChildNodes.ToList())
                    Node.ParentNode.InsertBefore(n, Node);
                Node.Remove();
            }
        }

        public string innerText
        {
            get { return HtmlEntity.DeEntitize(Node.InnerText); }
            set
            {
                Node.RemoveAllChildren();
                Node.AppendChild(Document.Html.CreateTextNode(Esc(value)));
            }
        }

        public string outerText
        {
            get { return innerText; }
            set
            {
                Node.ParentNode.ReplaceChild(Document.Html.CreateTextNode(Esc(value)), Node);
            }
        }

        /// <summary>
        /// What a click does without script: a link navigates the browser (a _blank target asks for
        /// a new window first), a check box toggles, a radio button is checked, a submit button
        /// submits its form.
        /// </summary>
        public void click()
        {
            Document.activeElement = this;
            XMLSControls.WebBrowserEx browser = Document.Browser;
            string type = Node.GetAttributeValue("type", Node.Name == "button" ? "submit" : "text").ToLowerInvariant();
            string href = Node.GetAttributeValue("href", null);
            if (Node.Name == "a" && href != null && browser != null)
            {
                if (Node.GetAttributeValue("target", "") == "_blank" && browser.RaiseNewWindow())
                    return;
                browser.Navigate(Document.Resolve(href));
            }
            else if (Node.Name == "input" && type == "checkbox")
            {
                ((IHTMLInputElement)this).@checked = !((IHTMLInputElement)this).@checked;
            }
            else if (Node.Name == "input" && type == "radio")
            {
                ((IHTMLInputElement)this).@checked = true;
            }
            else if ((Node.Name == "input" || Node.Name == "button") && (type == "submit" || type == "image") && browser != null)
            {
                HtmlNode form = Node.Ancestors("form").FirstOrDefault();
                if (form != null)
                    Submit(form, browser);
            }
        }

        private void Submit(HtmlNode form, XMLSControls.WebBrowserEx browser)
        {
            StringBuilder sb = new StringBuilder();
            foreach (HtmlNode n in form.Descendants().Where(d => d.NodeType == HtmlNodeType.Element))
            {
                string name = n.GetAttributeValue("name", null);
                if (name == null || n.Attributes["disabled"] != null)
                    continue;
                string type = n.GetAttributeValue("type", n.Name == "button" ? "submit" : "text").ToLowerInvariant();
                List<string> values = new List<string>();
                if (n.Name == "textarea")
                    values.Add(HtmlEntity.DeEntitize(n.InnerText));
                else if (n.Name == "select")
                    values.AddRange(n.Descendants("option").Where(o => o.Attributes["selected"] != null).Select(o => HTMLSelectElementClass.OptionValue(o)));
                else if ((n.Name == "input" || n.Name == "button") && (type == "submit" || type == "image"))
                {
                    if (n == Node)
                        values.Add(n.GetAttributeValue("value", ""));
                }
                else if (n.Name == "input" && (type == "checkbox" || type == "radio"))
                {
                    if (n.Attributes["checked"] != null)
                        values.Add(n.GetAttributeValue("value", "on"));
                }
                else if (n.Name == "input" && type != "file" && type != "reset" && type != "button")
                    values.Add(HtmlEntity.DeEntitize(n.GetAttributeValue("value", "")));
                foreach (string v in values)
                    sb.Append(sb.Length > 0 ? "&" : "").Append(HttpUtility.UrlEncode(name)).Append('=').Append(HttpUtility.UrlEncode(v));
            }
            string action = Document.Resolve(form.GetAttributeValue("action", Document.Url));
            if (form.GetAttributeValue("method", "get").ToLowerInvariant() == "post")
            {
                browser.Navigate(action, Encoding.ASCII.GetBytes(sb.ToString()), true);
            }
            else
            {
                int q = action.IndexOf('?');
                browser.Navigate((q < 0 ? action : action.Substring(0, q)) + "?" + sb);
            }
        }
    }

    public class HTMLInputElementClass : HTMLElementClass, IHTMLInputElement
    {
        public string value
        {
            get { return HtmlEntity.DeEntitize(Node.GetAttributeValue("value", "")); }
            set { Node.SetAttributeValue("value", Esc(value)); }
        }

        public bool @checked
        {
            get { return Node.Attributes["checked"] != null; }
            set
            {
                if (value && Node.GetAttributeValue("type", "").ToLowerInvariant() == "radio")
                {
                    string name = Node.GetAttributeValue("name", null);
                    HtmlNode scope = Node.Ancestors("form").FirstOrDefault() ?? Document.Html.DocumentNode;
                    foreach (HtmlNode n in scope.Descendants("input").Where(n => name != null && n.GetAttributeValue("name", null) == name))
                        n.Attributes.Remove("checked");
                }
                if (value)
                    Node.SetAttributeValue("checked", "checked");
                else
                    Node.Attributes.Remove("checked");
            }
        }

        /// <summary>
        /// The checked attribute; the check follows it, as it does in IE until the user clicks.
        /// </summary>
        public bool defaultChecked
        {
            set { @checked = value; }
        }
    }

    public class HTMLSelectElementClass : HTMLElementClass
    {
        internal static string OptionValue(HtmlNode option)
        {
            return HtmlEntity.DeEntitize(option.GetAttributeValue("value", null) ?? option.InnerText.Trim());
        }

        /// <summary>
        /// The first option marked selected; with none marked, 0 when there are options, else -1.
        /// </summary>
        public int selectedIndex
        {
            get
            {
                List<HtmlNode> options = Node.Descendants("option").ToList();
                int i = options.FindIndex(o => o.Attributes["selected"] != null);
                return i >= 0 ? i : (options.Count > 0 ? 0 : -1);
            }
            set
            {
                List<HtmlNode> options = Node.Descendants("option").ToList();
                for (int i = 0; i < options.Count; i++)
                {
                    if (i == value)
                        options[i].SetAttributeValue("selected", "selected");
                    else
                        options[i].Attributes.Remove("selected");
                }
            }
        }
    }

    public class HTMLBody : HTMLElementClass
    {
        public object createControlRange()
        {
            return new HTMLControlRange();
        }
    }

    /// <summary>
    /// Nothing is rendered, so no command (Copy of an image included) can run: execCommand gives
    /// false.
    /// </summary>
    public class HTMLControlRange : IHTMLControlRange
    {
        private List<IHTMLControlElement> items = new List<IHTMLControlElement>();

        public void add(IHTMLControlElement item)
        {
            items.Add(item);
        }

        public bool execCommand(string cmdID, bool showUI, object value)
        {
            return false;
        }
    }
}
