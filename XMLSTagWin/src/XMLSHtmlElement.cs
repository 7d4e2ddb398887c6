/*
 * Wraps either a host-created browser or an MSHTML node or collection in one object, keyed by the
 * Domain string. The constructors that take a grade first wait, while pumping Windows messages,
 * for a free slot in a process-wide counter capped by XMLSGlobal.MaxBrowser. They then ask the
 * host callback XMLSGlobal.AppCommand to create the browser and store whatever it returns in
 * Element. Selector methods cast Element to XMLSControls.WebBrowserEx and wrap each match in a new
 * slotless instance, which the getters and setters then cast to IHTMLElement, IHTMLInputElement or
 * HTMLSelectElementClass. Open and Close hand the slot back through Release, and the remaining
 * operations forward to AppCommand with Domain as the key.
 */
using System;
using System.Windows.Forms;
using mshtml;
using WELVINIA;


namespace XMLSTag
{
    /// <summary>
    /// XMLS HTML电脑解析器
    /// </summary>
    public class XMLSHtmlElement
    {
        //标识域名
        public string Domain
        {
            get;
            set;
        }

        //HTML元素
        public object Element
        {
            get;
            set;
        }

        /// <summary>
        /// LockBrowser guards both the shared CurrentBrowser counter and every instance's Slot
        /// flag, so counting and releasing stay consistent across threads.
        /// </summary>
        private static object LockBrowser = new object();
        private static int CurrentBrowser = 0;
        //占用一个浏览器名额,打开完成或关闭时归还一次
        private bool Slot;

        /// <summary>
        /// Creates a wrapper with no domain, no browser and no slot; the selector methods use it to
        /// wrap DOM nodes and collections, so Release on such a wrapper changes nothing.
        /// </summary>
        public XMLSHtmlElement()
        {}

        public static int GetBrowserCount()
        {
            // Counts slots currently held by all instances in the process, not browsers this
            // instance opened.
            return CurrentBrowser;
        }

        /// <summary>
        /// 创建HTML标识引擎,自动生成域，浏览器等级决定引擎功能(0-基本引擎不支持脚本,1-CS引擎不支持后属件,2-CS,BS引擎,3-ALL引擎)
        /// </summary>
        public XMLSHtmlElement(int grade)
        {
            // Domain becomes the text of XMLSHelper.GetRandomSeed; GetName returns it and every
            // later AppCommand call passes it as the key.
            Domain = XMLSHelper.GetRandomSeed().ToString();
            // Without a host callback no slot is taken and Element stays null, so the selectors
            // return null and the node methods do nothing.
            if (XMLSGlobal.AppCommand != null)
            {
                for (; ; )
                {
                    // If all MaxBrowser slots are taken this keeps spinning, pumping messages each
                    // pass, until some instance calls Open or Close and Release frees one.
                    Application.DoEvents();
                    lock (LockBrowser)
                    {
                        // Check and increment share one lock so two waiting callers cannot both
                        // take the last slot; with MaxBrowser 2 and CurrentBrowser 1, this caller
                        // raises it to 2 and the next one keeps looping.
                        if (CurrentBrowser < XMLSGlobal.MaxBrowser)
                        {
                            CurrentBrowser++;
                            Slot = true;
                            break;
                        }
                    }
                }

                // The object the host returns for command 20 becomes Element; the selector methods
                // work only when it is a WebBrowserEx.
                Element = XMLSGlobal.AppCommand(20, Domain, grade);
            }
        }

        /// <summary>
        /// 创建HTML标识引擎,创建浏览器等级指定引擎功能(0-基本引擎不支持脚本,1-CS引擎不支持后属件,2-CS,BS引擎,3-ALL引擎)
        /// </summary>        
        public XMLSHtmlElement(string domain,int grade)
        {
             // Uses the caller's domain instead of a random one; the slot wait and creation match
             // the other constructor.
             Domain = domain;
            if (XMLSGlobal.AppCommand != null)
            {
                for (; ; )
                {
                    Application.DoEvents();
                    lock (LockBrowser)
                    {
                        if (CurrentBrowser < XMLSGlobal.MaxBrowser)
                        {
                            CurrentBrowser++;
                            Slot = true;
                            break;
                        }
                    }
                }

                Element = XMLSGlobal.AppCommand(20, Domain, grade);
            }
        }

        public void Next(string text, string url)
        {
            // Only forwards text and url under this domain with command 29; neither Element nor
            // the slot changes.
            if (XMLSGlobal.AppCommand != null)
                XMLSGlobal.AppCommand(29, Domain, text, url);
        }

        //ID选择器
        public XMLSHtmlElement GetElementById(string id)
        {
            // Selectors work only on the browser wrapper; on a wrapped node or collection the cast
            // yields null and the method returns null.
            XMLSControls.WebBrowserEx webEx = Element as XMLSControls.WebBrowserEx;
            if (webEx != null)
            {
                IHTMLElement element = webEx.Document.getElementById(id) as IHTMLElement;
                if (element != null)
                {
                    // The result wraps the DOM node with Domain left null, so GetName on it
                    // returns null.
                    XMLSHtmlElement htmlElement = new XMLSHtmlElement();
                    htmlElement.Element = element;
                    return htmlElement;
                }
            }
            return null;
        }

        //元素名选择器
        public XMLSHtmlElement GetElementByName(string name)
        {
            XMLSControls.WebBrowserEx webEx = Element as XMLSControls.WebBrowserEx;
            if (webEx != null)
            {   
                var element = webEx.Document.getElementsByName(name);
                if (element != null)
                {
                    XMLSHtmlElement htmlElement = new XMLSHtmlElement();
                    // Only the first item of the named collection is kept; later matches are
                    // dropped.
                    htmlElement.Element = element.item(null, 0);
                    return htmlElement;
                }
            }
            return null;
        }

        /// <summary>
        /// 获取主体
        /// </summary>        
        public string GetBodyText()
        {
            XMLSControls.WebBrowserEx webEx = Element as XMLSControls.WebBrowserEx;
            if (webEx != null)
            {
                var element = webEx.Document.getElementsByTagName("body");
                if (element != null)
                {
                    // Returns the innerHTML of the first body element, not its text.
                    object obj = element.item(null, 0);
                    return (obj as IHTMLElement).innerHTML;
                }
            }
            return null;
        }

        //单一元素选择器
        public XMLSHtmlElement GetElementByTagName(string name)
        {
            XMLSControls.WebBrowserEx webEx = Element as XMLSControls.WebBrowserEx;
            if (webEx != null)
            {
                var element = webEx.Document.getElementsByTagName(name);
                if (element != null)
                {
                    XMLSHtmlElement htmlElement = new XMLSHtmlElement();
                    // Keeps just the first element with the tag, unlike GetElementsByTagName which
                    // keeps the whole collection.
                    htmlElement.Element = element.item(null,0);
                    return htmlElement;
                }
            }
            return null;
        }

        //所有元素选择器
        public XMLSHtmlElement GetElementsByTagName(string name)
        {
            XMLSControls.WebBrowserEx webEx = Element as XMLSControls.WebBrowserEx;
            if (webEx != null)
            {
                var element = webEx.Document.getElementsByTagName(name);
                if (element != null)
                {
                    XMLSHtmlElement htmlElement = new XMLSHtmlElement();
                    // The collection itself is stored so GetElementsLength and GetAt can index the
                    // result.
                    htmlElement.Element = element;
                    return htmlElement;
                }
            }
            return null;
        }

        //获取元素集合的数量
        public int GetElementsLength()
        {
            // Yields 0 both for an empty collection and for a wrapper that holds no collection.
            IHTMLElementCollection elements = Element as IHTMLElementCollection;
            if (elements != null)
            {
                return elements.length;
            }
            return 0;
        }

        /// <summary>
        /// 获取指定位置上的元素,位置从0开始
        /// </summary>        
        public XMLSHtmlElement GetAt(int index)
        {
            IHTMLElementCollection elements = Element as IHTMLElementCollection;
            if (elements != null)
            {
                XMLSHtmlElement htmlElement = new XMLSHtmlElement();
                // The zero-based index goes straight to item without a range check here; on a
                // collection of length 3, GetAt(2) wraps the last element.
                htmlElement.Element = elements.item(null,index);
                return htmlElement;
            }
            return null;
        }

        /// <summary>
        /// 获取位置
        /// </summary>
        public string GetLocationName()
        {
            XMLSControls.WebBrowserEx webEx = Element as XMLSControls.WebBrowserEx;
            // LocationName comes from the browser wrapper, so node wrappers get null.
            if (webEx != null)
                return webEx.LocationName;
            return null;
        }

        /// <summary>
        /// 获取地址
        /// </summary>
        public string GetUrl()
        {
            XMLSControls.WebBrowserEx webEx = Element as XMLSControls.WebBrowserEx;
            // Url is read from the browser wrapper; node and collection wrappers get null.
            if (webEx != null)
                return webEx.Url;
            return null;
        }

        /// <summary>
        /// 获取域名
        /// </summary>        
        public string GetName()
        {
            return Domain;
        }

        /// <summary>
        /// 设置属性值
        /// </summary>        
        public void SetAttribute(string name, string value)
        {
             if (Element != null)
             {
                (Element as IHTMLElement).setAttribute(name, value, 0);
             }
        }

        /// <summary>
        /// 获取属性值
        /// </summary>        
        public string GetAttribute(string name)
        {
            if (Element != null)
            {
                // getAttribute returns an object, so non-string values come back through ToString
                // and a null result gives null.
                object attr = (Element as IHTMLElement).getAttribute(name, 0);
                if (attr != null)
                    return attr.ToString();
            }
            return null;
        }
        
        /// <summary>
        /// 获取内部HTML
        /// </summary>        
        public string GetInnerHtml()
        {
            if (Element != null)
            {
                // innerHTML is returned as a string; a null value stays null.
                object attr = (Element as IHTMLElement).innerHTML;
                if (attr != null)
                    return attr.ToString();
            }
            return null;
        }

        /// <summary>
        /// 设置内部HTML
        /// </summary>        
        public void SetInnerHtml(string v)
        {
            // Setting innerHTML replaces all children of the element with the parsed markup.
            if (Element != null)
            {
                (Element as IHTMLElement).innerHTML = v;
            }
        }

        /// <summary>
        /// 获取外部HTML
        /// </summary>
        public string GetOuterHtml()
        {
            if (Element != null)
            {
                object attr = (Element as IHTMLElement).outerHTML;
                if (attr != null)
                    return attr.ToString();
            }
            return null;
        }

        /// <summary>
        /// 设置外部HTML
        /// </summary> 
        public void SetOuterHtml(string v)
        {
            // Setting outerHTML replaces the element itself in the document, so this wrapper
            // afterwards refers to a node outside the page.
            if (Element != null)
            {
                (Element as IHTMLElement).outerHTML = v;
            }
        }

        /// <summary>
        /// 获取内部文本
        /// </summary>
        public string GetInnerText()
        {
            if (Element != null)
            {
                object attr = (Element as IHTMLElement).innerText;
                if (attr != null)
                    return attr.ToString();
            }
            return null;
        }

        /// <summary>
        /// 设置内部文本
        /// </summary> 
        public void SetInnerText(string v)
        {
            if (Element != null)
            {
                (Element as IHTMLElement).innerText = v;
            }
        }

        /// <summary>
        /// 获取外部文本
        /// </summary>       
        public string GetOuterText()
        {
            if (Element != null)
            {
                object attr = (Element as IHTMLElement).outerText;
                if (attr != null)
                    return attr.ToString();
            }
            return null;
        }

        /// <summary>
        /// 设置外部文本
        /// </summary> 
        public void SetOuterText(string v)
        {
            if (Element != null)
            {
                (Element as IHTMLElement).outerText = v;
            }
        }

        /// <summary>
        /// 设置单选或多选按钮是否选中
        /// </summary> 
        public void SetInputChecked(bool checkedValue)
        {

            if (Element != null)
            {
                // Any error from the cast or the COM setter is swallowed, so a non-input element
                // leaves the page unchanged.
                try
                {
                    (Element as IHTMLInputElement).@checked = checkedValue;
                }
                catch
                { }
            }
        }

        /// <summary>
        /// 获取单选或多选按钮是否选中
        /// </summary>
        public bool GetInputChecked()
        {
            if (Element != null)
            {
                try
                {
                    // Failure, including Element not being an input, reads as false, the same as
                    // an unchecked box.
                    return (Element as IHTMLInputElement).@checked;
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// 设置文本框内输入值
        /// </summary> 
        public void SetInputValue(string v)
        {
            if (Element != null)
            {
                try
                {
                    (Element as IHTMLInputElement).value = v;
                }
                catch { }
            }
        }

        /// <summary>
        /// 获取文本框内输入值
        /// </summary>
        public string GetInputValue()
        {
            if (Element != null)
            {
                try
                {
                    // Both an error and a null value give null, so callers cannot tell them apart.
                    return (Element as IHTMLInputElement).value;
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// 设置选中的项的索引值
        /// </summary> 
        public void SetSelectIndex(int selectedIndex)
        {
            if (Element != null)
            {
                // Errors, such as Element not being a select element, are ignored and the
                // selection stays as it was.
                try
                {
                    (Element as HTMLSelectElementClass).selectedIndex = selectedIndex;
                }
                catch { }
            }
        }

        /// <summary>
        /// 获取选中的项的索引值
        /// </summary>
        public int GetSelectIndex()
        {
            if (Element != null)
            {
                try
                {
                    return (Element as HTMLSelectElementClass).selectedIndex;
                }
                catch { }
            }
            // -1 covers both a non-select Element or an error and the DOM's own value for no
            // selection.
            return -1;
        }

        /// <summary>
        /// 点击当前节点
        /// </summary>
        public void Click()
        {
            // click fires the element's click as if the user had pressed it.
            if (Element != null)
            {
                (Element as IHTMLElement).click();
            }
        }

        /// <summary>
        /// 打开地址(设置不就绪状态)
        /// </summary>
        public void Open(string url,int times)
        {
            // When no host callback is set, Open does nothing, and the slot is not released
            // either.
            if (XMLSGlobal.AppCommand != null)
            {
                if (!String.IsNullOrEmpty(url))
                {
                    // Command 25 starts navigation; the loop below then polls until it reports
                    // completion.
                    XMLSGlobal.AppCommand(25, Domain, url);
                    DateTime st = DateTime.Now;
                    while(true)
                    {
                        Application.DoEvents();
                        TimeSpan ts = DateTime.Now - st;
                        // Gives up once more than times seconds pass; with times 10 the loop ends
                        // just after 10 seconds even if the page never finishes.
                        if (ts.TotalSeconds > times)
                            break;
                        // Command 22's result is treated as a bool, and true ends the wait early.
                        if ((bool)XMLSGlobal.AppCommand(22, Domain))                       
                            break;
                    }
                }
                // The slot is freed after loading finishes or times out, and also for an empty
                // url, so a waiting constructor can proceed while this browser may stay open.
                Release();
            }
        }

        private void Release()
        {
            lock (LockBrowser)
            {
                // Slot makes Release idempotent: Open then Close decrements CurrentBrowser only
                // once per instance.
                if (Slot)
                {
                    Slot = false;
                    CurrentBrowser--;
                }
            }
        }

        /// <summary>
        /// 保存图像
        /// </summary>
        public void SaveImage(int width, int height, string fileName, long quality)
        {  
            // The host renders the page at the given size for command 26; a null bitmap skips
            // saving.
            System.Drawing.Bitmap bmp = (System.Drawing.Bitmap)XMLSGlobal.AppCommand(26, Domain, width, height);
            if (bmp != null)
            {
                XMLSImage.Save(bmp, fileName, quality);
            }
        }

        /// <summary>
        /// 插入一个脚本块(请在代码加入window.external.AppCommand('XMLSTag','ready',this.idname)完成通知环境块已加载)
        /// </summary>
        public void InsertScript(string script)
        {
            // Inserts the script through command 28; per the summary, the script should itself
            // notify the host when it has loaded.
            if (XMLSGlobal.AppCommand != null)
                XMLSGlobal.AppCommand(28, Domain,script);
        }

        /// <summary>
        /// 调用脚本方法
        /// </summary>
        public object InvokeScript(string method,object[] avgs)
        {
            if (XMLSGlobal.AppCommand != null)
                return XMLSGlobal.AppCommand(27, Domain, method, avgs);
            return null;
        }

        /// <summary>
        /// 关闭
        /// </summary>
        public void Close()
        {
            if (XMLSGlobal.AppCommand != null)
                XMLSGlobal.AppCommand(21, Domain);
            // Release runs even without a host callback, so Close always frees a slot this
            // instance still holds.
            Release();
        }

        /// <summary>
        /// 显示
        /// </summary>
        public void Show()
        {
            if (XMLSGlobal.AppCommand != null)
                XMLSGlobal.AppCommand(30, Domain);
        }

        /// <summary>
        /// 检查标识是否存在
        /// </summary>
        public static int Exist(string domain)
        {
            if (XMLSGlobal.AppCommand != null)
                return (int)XMLSGlobal.AppCommand(24, domain);
            // Without a host callback the fixed value 1 is returned; otherwise the host's reply to
            // command 24 is cast to int.
            return 1;
        }
    }
}
