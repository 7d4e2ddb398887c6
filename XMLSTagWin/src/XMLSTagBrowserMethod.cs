/*
 * Lets XMLS scripts drive an HTML browser element. Each static handler takes the running shell and
 * the current node, reads the node's positional attributes by index, and performs one
 * XMLSHtmlElement operation. When the operation produces a value, the handler stores it with
 * SetReturnValue. New builds the element and hands it back as the node's return value. Every other
 * handler except Exist resolves the node's reference, requires it to be an XMLSHtmlElement, and
 * raises TypeUnmatched through the shell when it is anything else. A failed attribute or reference
 * read returns Failure at once, so the element is not touched.
 */
namespace XMLSTag
{
    using System;
    using WELVINIA;
    using XMLSCore;

    class XMLSTagBrowserMethod
    {
        /// <summary>
        /// Attribute 0 is a required integer grade. Attribute 1 is an optional domain string, and
        /// its presence chooses between the two constructors: with a domain the element is built as
        /// (domain, grade), without one as (grade).
        /// </summary>
        public static XMLSReturn New(XMLSShell shell, XMLSNode node)
        {
            int grade;
            if (!node.TryGetAttribute(shell, 0, out grade))
                return XMLSReturn.Failure;
            // The empty default never reaches a constructor, because domain is only passed after
            // attribute 1 has been read into it.
            string domain = "";
            if (node.ContainsAttribute(1))
            {
                if (!node.TryGetAttribute(shell, 1, out domain))
                    return XMLSReturn.Failure;
                node.SetReturnValue(shell, new XMLSHtmlElement(domain, grade));
            }
            else
            {
                node.SetReturnValue(shell, new XMLSHtmlElement(grade));
            }
            return XMLSReturn.Success;
        }

        /// <summary>
        /// Both attributes are optional. Attribute 0 is the URL and attribute 1 is an integer
        /// passed as the second argument to Open.
        /// </summary>
        public static XMLSReturn Open(XMLSShell shell, XMLSNode node)
        {
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;
            // Defaults are used when attributes are absent. With no attributes the call is
            // Open(null, 300); with only a URL it is Open(url, 300).
            string url = null;
            int times = 300;
            if (node.ContainsAttribute(0))
            {
                if (!node.TryGetAttribute(shell, 0, out url))
                    return XMLSReturn.Failure;
                // Attribute 1 is only looked at when attribute 0 is present, so a count given
                // without a URL is ignored and 300 is used.
                if (node.ContainsAttribute(1))
                {
                    if (!node.TryGetAttribute(shell, 1, out times))
                        return XMLSReturn.Failure;
                }
            }
            htmlel.Open(url, times);
            return XMLSReturn.Success;
        }

        /// <summary>
        /// Attributes 0 to 2 are required: the path, the width and the height, in that order. A
        /// failure on any of them returns before the element is used.
        /// </summary>
        public static XMLSReturn SaveImage(XMLSShell shell, XMLSNode node)
        {
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;
            string path;
            int width, height;
            if (!node.TryGetAttribute(shell, 0, out path))
                return XMLSReturn.Failure;
            if (!node.TryGetAttribute(shell, 1, out width))
                return XMLSReturn.Failure;
            if (!node.TryGetAttribute(shell, 2, out height))
                return XMLSReturn.Failure;
            // A relative script path is turned into an absolute file path by the shell environment
            // before the element writes the image.
            path = shell.Environ.GetAbsoluteFilePath(path);

            // Quality is read from attribute 4 and defaults to 100. Attribute 3 is not read by
            // this handler.
            int quality = 100;
            if (node.ContainsAttribute(4))
                if (!node.TryGetAttribute(shell, 4, out quality))
                    return XMLSReturn.Failure;

            // Only this handler catches exceptions from the element. Any failure while saving
            // becomes a SystemError carrying the exception's message instead of propagating out of
            // the interpreter.
            try
            {
                htmlel.SaveImage(width, height, path, quality);
            }
            catch (Exception ex)
            {
                return shell.ThrowError(node, XMLSError.SystemError, ex.Message);
            }
            return XMLSReturn.Success;
        }

        /// <summary>
        /// Takes no attributes and sets no return value.
        /// </summary>
        public static XMLSReturn Close(XMLSShell shell, XMLSNode node)
        {
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;
            htmlel.Close();
            return XMLSReturn.Success;
        }

        /// <summary>
        /// Takes no attributes and sets no return value.
        /// </summary>
        public static XMLSReturn Show(XMLSShell shell, XMLSNode node)
        {
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;
            htmlel.Show();
            return XMLSReturn.Success;
        }

        /// <summary>
        /// Needs no element reference, because it calls a static check on XMLSHtmlElement.
        /// Attribute 0 is the name, and the check's result becomes the node's return value.
        /// </summary>
        public static XMLSReturn Exist(XMLSShell shell, XMLSNode node)
        {
            string name;
            if (!node.TryGetAttribute(shell, 0, out name))
                return XMLSReturn.Failure;
            node.SetReturnValue(shell, XMLSHtmlElement.Exist(name));
            return XMLSReturn.Success;
        }

        /// <summary>
        /// Each getter below follows the same steps: resolve the reference, check its type, and
        /// store the element's answer as the node's return value.
        /// </summary>
        public static XMLSReturn GetLocationName(XMLSShell shell, XMLSNode node)
        {
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;
            node.SetReturnValue(shell, htmlel.GetLocationName());
            return XMLSReturn.Success;
        }

        public static XMLSReturn GetUrl(XMLSShell shell, XMLSNode node)
        {
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;
            node.SetReturnValue(shell, htmlel.GetUrl());
            return XMLSReturn.Success;
        }

        public static XMLSReturn GetName(XMLSShell shell, XMLSNode node)
        {
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;
            node.SetReturnValue(shell, htmlel.GetName());
            return XMLSReturn.Success;
        }

        /// <summary>
        /// Attribute 0 is the attribute name to read. Whatever the element returns for it, null
        /// included, is stored as the return value.
        /// </summary>
        public static XMLSReturn GetAttribute(XMLSShell shell, XMLSNode node)
        {
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;
            string name;
            if (!node.TryGetAttribute(shell, 0, out name))
                return XMLSReturn.Failure;
            node.SetReturnValue(shell, htmlel.GetAttribute(name));
            return XMLSReturn.Success;
        }

        /// <summary>
        /// Name (attribute 0) and value (attribute 1) must both be read before the element is
        /// changed, so a missing value leaves the element untouched. No return value is set.
        /// </summary>
        public static XMLSReturn SetAttribute(XMLSShell shell, XMLSNode node)
        {
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;
            string name;
            if (!node.TryGetAttribute(shell, 0, out name))
                return XMLSReturn.Failure;
            string value;
            if (!node.TryGetAttribute(shell, 1, out value))
                return XMLSReturn.Failure;

            htmlel.SetAttribute(name, value);
            return XMLSReturn.Success;
        }

        /// <summary>
        /// The lookup result is returned to the script without being checked. A lookup that finds
        /// nothing passes through as whatever the element returns.
        /// </summary>
        public static XMLSReturn GetElementById(XMLSShell shell, XMLSNode node)
        {
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;
            string value;
            if (!node.TryGetAttribute(shell, 0, out value))
                return XMLSReturn.Failure;
            node.SetReturnValue(shell, htmlel.GetElementById(value));
            return XMLSReturn.Success;
        }

        public static XMLSReturn GetElementByName(XMLSShell shell, XMLSNode node)
        {
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;
            string value;
            if (!node.TryGetAttribute(shell, 0, out value))
                return XMLSReturn.Failure;
            node.SetReturnValue(shell, htmlel.GetElementByName(value));
            return XMLSReturn.Success;
        }

        /// <summary>
        /// This is the plural form, storing the element's collection result. GetElementByTagName
        /// below uses the same attribute but the single-element call.
        /// </summary>
        public static XMLSReturn GetElementsByTagName(XMLSShell shell, XMLSNode node)
        {
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;
            string value;
            if (!node.TryGetAttribute(shell, 0, out value))
                return XMLSReturn.Failure;
            node.SetReturnValue(shell, htmlel.GetElementsByTagName(value));
            return XMLSReturn.Success;
        }

        public static XMLSReturn GetElementByTagName(XMLSShell shell, XMLSNode node)
        {
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;
            string value;
            if (!node.TryGetAttribute(shell, 0, out value))
                return XMLSReturn.Failure;
            node.SetReturnValue(shell, htmlel.GetElementByTagName(value));
            return XMLSReturn.Success;
        }

        public static XMLSReturn GetBodyText(XMLSShell shell, XMLSNode node)
        {
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;
            node.SetReturnValue(shell, htmlel.GetBodyText());
            return XMLSReturn.Success;
        }

        /// <summary>
        /// Both attributes are required: attribute 0 names the button and attribute 1 is the
        /// target. Both are read before the element is used.
        /// </summary>
        public static XMLSReturn Next(XMLSShell shell, XMLSNode node)
        {
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            string button;
            if (!node.TryGetAttribute(shell, 0, out button))
                return XMLSReturn.Failure;
            string urlTo;
            if (!node.TryGetAttribute(shell, 1, out urlTo))
                return XMLSReturn.Failure;
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;
            // The target is made absolute with GetAbsoluteWebPath, not GetAbsoluteFilePath, so it
            // is resolved as a web location rather than a file path.
            htmlel.Next(button, shell.Environ.GetAbsoluteWebPath(urlTo));
            return XMLSReturn.Success;
        }

        public static XMLSReturn GetElementsLength(XMLSShell shell, XMLSNode node)
        {
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;
            node.SetReturnValue(shell, htmlel.GetElementsLength());
            return XMLSReturn.Success;
        }

        /// <summary>
        /// Attribute 0 is an integer index passed to GetAt unchanged. No range check is made here,
        /// so out-of-range handling is left to the element.
        /// </summary>
        public static XMLSReturn GetAt(XMLSShell shell, XMLSNode node)
        {
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;
            int i;
            if (!node.TryGetAttribute(shell, 0, out i))
                return XMLSReturn.Failure;
            node.SetReturnValue(shell, htmlel.GetAt(i));
            return XMLSReturn.Success;
        }

        /// <summary>
        /// Takes no attributes and sets no return value.
        /// </summary>
        public static XMLSReturn Click(XMLSShell shell, XMLSNode node)
        {
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;
            htmlel.Click();
            return XMLSReturn.Success;
        }

        public static XMLSReturn GetInputValue(XMLSShell shell, XMLSNode node)
        {
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;
            node.SetReturnValue(shell, htmlel.GetInputValue());
            return XMLSReturn.Success;
        }

        /// <summary>
        /// Attribute 0 is the new value. It is required, and nothing is returned to the script.
        /// </summary>
        public static XMLSReturn SetInputValue(XMLSShell shell, XMLSNode node)
        {
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;
            string value;
            if (!node.TryGetAttribute(shell, 0, out value))
                return XMLSReturn.Failure;
            htmlel.SetInputValue(value);
            return XMLSReturn.Success;
        }

        public static XMLSReturn GetInputChecked(XMLSShell shell, XMLSNode node)
        {
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;
            node.SetReturnValue(shell, htmlel.GetInputChecked());
            return XMLSReturn.Success;
        }

        /// <summary>
        /// The checked state arrives as an integer rather than a boolean.
        /// </summary>
        public static XMLSReturn SetInputChecked(XMLSShell shell, XMLSNode node)
        {
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;

            int b;
            if (!node.TryGetAttribute(shell, 0, out b))
                return XMLSReturn.Failure;
            // Convert.ToBoolean maps 0 to false and any nonzero value to true, so 1, 2 and -1 all
            // check the input.
            htmlel.SetInputChecked(Convert.ToBoolean(b));
            return XMLSReturn.Success;
        }

        public static XMLSReturn GetSelectIndex(XMLSShell shell, XMLSNode node)
        {
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;
            node.SetReturnValue(shell, htmlel.GetSelectIndex());
            return XMLSReturn.Success;
        }

        /// <summary>
        /// Attribute 0 is an integer index passed to SetSelectIndex unchanged, with no range check
        /// here.
        /// </summary>
        public static XMLSReturn SetSelectIndex(XMLSShell shell, XMLSNode node)
        {
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;
            int i;
            if (!node.TryGetAttribute(shell, 0, out i))
                return XMLSReturn.Failure;
            htmlel.SetSelectIndex(i);
            return XMLSReturn.Success;
        }

        /// <summary>
        /// The script text is read before the reference is resolved. A missing code attribute
        /// therefore fails before the element is ever looked up.
        /// </summary>
        public static XMLSReturn InsertScript(XMLSShell shell, XMLSNode node)
        {
            string code;
            if (!node.TryGetAttribute(shell, 0, out code))
                return XMLSReturn.Failure;
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;
            htmlel.InsertScript(code);
            return XMLSReturn.Success;
        }

        /// <summary>
        /// Attribute 0 names the script function, and every further attribute becomes one argument,
        /// in attribute order.
        /// </summary>
        public static XMLSReturn InvokeScript(XMLSShell shell, XMLSNode node)
        {
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;
            string scriptName;
            if (!node.TryGetAttribute(shell, 0, out scriptName))
                return XMLSReturn.Failure;
            // The attribute count minus one is the argument count. For example, three attributes
            // give two arguments, taken from attributes 1 and 2.
            int length = node.GetAttributeCount();
            object ret = null;
            length--;
            // With only the name present, null is passed instead of an empty array.
            if (length == 0)
            {
                ret = htmlel.InvokeScript(scriptName, null);
            }
            else
            {
                object[] parameters = new object[length];
                for (int i = 0; i < length; i++)
                {
                    object param;
                    // The i+1 offset skips attribute 0, which holds the script name. A failed read
                    // of any argument abandons the call before anything runs.
                    if (!node.TryGetAttribute(shell, i+1, out param))
                        return XMLSReturn.Failure;
                    parameters[i] = param;
                }
                ret = htmlel.InvokeScript(scriptName, parameters);
            }
            // The script's result is stored even when it is null, so a call always replaces the
            // node's return value.
            node.SetReturnValue(shell, ret);
            return XMLSReturn.Success;
        }

        /// <summary>
        /// The HTML and text getters differ only in which element call supplies the stored value.
        /// </summary>
        public static XMLSReturn GetInnerHtml(XMLSShell shell, XMLSNode node)
        {
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;
            node.SetReturnValue(shell, htmlel.GetInnerHtml());
            return XMLSReturn.Success;
        }

        public static XMLSReturn GetOuterHtml(XMLSShell shell, XMLSNode node)
        {
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;
            node.SetReturnValue(shell, htmlel.GetOuterHtml());
            return XMLSReturn.Success;
        }

        public static XMLSReturn GetInnerText(XMLSShell shell, XMLSNode node)
        {
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;
            node.SetReturnValue(shell, htmlel.GetInnerText());
            return XMLSReturn.Success;
        }

        public static XMLSReturn GetOuterText(XMLSShell shell, XMLSNode node)
        {
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;
            node.SetReturnValue(shell, htmlel.GetOuterText());
            return XMLSReturn.Success;
        }

        /// <summary>
        /// The four setters below read attribute 0 before resolving the reference. A missing value
        /// therefore fails first, and none of them sets a return value.
        /// </summary>
        public static XMLSReturn SetInnerHtml(XMLSShell shell, XMLSNode node)
        {
            string value;
            if (!node.TryGetAttribute(shell, 0, out value))
                return XMLSReturn.Failure;
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;
            htmlel.SetInnerHtml(value);
            return XMLSReturn.Success;
        }

        public static XMLSReturn SetOuterHtml(XMLSShell shell, XMLSNode node)
        {
            string value;
            if (!node.TryGetAttribute(shell, 0, out value))
                return XMLSReturn.Failure;
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;
            htmlel.SetOuterHtml(value);
            return XMLSReturn.Success;
        }

        public static XMLSReturn SetOuterText(XMLSShell shell, XMLSNode node)
        {
            string value;
            if (!node.TryGetAttribute(shell, 0, out value))
                return XMLSReturn.Failure;
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;
            htmlel.SetOuterText(value);
            return XMLSReturn.Success;
        }

        public static XMLSReturn SetInnerText(XMLSShell shell, XMLSNode node)
        {
            string value;
            if (!node.TryGetAttribute(shell, 0, out value))
                return XMLSReturn.Failure;
            object elem;
            if (!node.TryGetRef(shell, out elem))
                return XMLSReturn.Failure;
            if (!(elem is XMLSHtmlElement))
                return shell.ThrowRef(node, XMLSError.TypeUnmatched);
            XMLSHtmlElement htmlel = elem as XMLSHtmlElement;
            htmlel.SetInnerText(value);
            return XMLSReturn.Success;
        }

    }
}
