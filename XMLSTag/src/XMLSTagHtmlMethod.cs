/*
 * Exposes HTML extraction and rewriting to scripts. Nearly every method reads the HTML text and
 * one or more strings from the node's positional attributes, passes them to the matching
 * XMLSHtmlExtract method and stores its result with SetReturnValue. Each method returns Error as
 * soon as a required attribute cannot be read. Optional attributes are checked with
 * ContainsAttribute first and default to null, or to 1 for the GetStrip flag. GetBlockView instead
 * normalizes a '|'-separated tag list, obtains an XMLSTextFormat and hands off to the private
 * BlockView, which walks nested blocks recursively and renders each kept element through the
 * format.
 */
using System;
using System.Text;
using XMLSCore;
using WELVINIA;
using System.Collections;

namespace XMLSTag
{
    class XMLSTagHtmlMethod
    {
        public static XMLSReturn OuterHtml(XMLSShell shell, XMLSNode node)
        {
            string html, tag;
            if (!node.TryGetAttribute(shell, 0, out html)) { return XMLSReturn.Error; }
            if (!node.TryGetAttribute(shell, 1, out tag)) { return XMLSReturn.Error; }

            // None of these wrappers has a try block, so an exception from XMLSHtmlExtract is not
            // converted into a script error here.
            node.SetReturnValue(shell, XMLSHtmlExtract.OuterHtml(html, tag));

            return XMLSReturn.Normal;
        }
        public static XMLSReturn OuterHtmlEx(XMLSShell shell, XMLSNode node)
        {
            string html, tag, id;
            if (!node.TryGetAttribute(shell, 0, out html)) { return XMLSReturn.Error; }
            if (!node.TryGetAttribute(shell, 1, out tag)) { return XMLSReturn.Error; }
            // id stays null when attribute 2 is absent, and OuterHtmlEx receives that null as it
            // is.
            id = null;
            if (node.ContainsAttribute(2))
            {
                if (!node.TryGetAttribute(shell, 2, out id)) { return XMLSReturn.Error; }
            }

            node.SetReturnValue(shell, XMLSHtmlExtract.OuterHtmlEx(html, tag, id));

            return XMLSReturn.Normal;
        }
        public static XMLSReturn GetTagAttribute(XMLSShell shell, XMLSNode node)
        {
            string html, tag, attName;
            if (!node.TryGetAttribute(shell, 0, out html)) { return XMLSReturn.Error; }
            if (!node.TryGetAttribute(shell, 1, out tag)) { return XMLSReturn.Error; }
            if (!node.TryGetAttribute(shell, 2, out attName)) { return XMLSReturn.Error; }

            node.SetReturnValue(shell, XMLSHtmlExtract.GetTagAttribute(html, tag, attName));

            return XMLSReturn.Normal;
        }
        public static XMLSReturn SetTagAttribute(XMLSShell shell, XMLSNode node)
        {
            string html, tag, attName;
            object attObject;
            if (!node.TryGetAttribute(shell, 0, out html)) { return XMLSReturn.Error; }
            if (!node.TryGetAttribute(shell, 1, out tag)) { return XMLSReturn.Error; }
            if (!node.TryGetAttribute(shell, 2, out attName)) { return XMLSReturn.Error; }
            // Attribute 3 is read as a plain object so that its runtime type can be checked next.
            if (!node.TryGetAttribute(shell, 3, out attObject)) { return XMLSReturn.Error; }

            ArrayList list;
            if (attObject is ArrayList)
            {
                list = (ArrayList)attObject;
            }
            else
            {
                // The 3 passed here matches the attribute index that held the value of the wrong
                // type.
                return shell.ThrowError(node, XMLSError.RefError, 3);   // 参数型别错误！
            }

            node.SetReturnValue(shell, XMLSHtmlExtract.SetTagAttribute(html, tag, attName, list));

            return XMLSReturn.Normal;
        }
        public static XMLSReturn InnerHtml(XMLSShell shell, XMLSNode node)
        {
            string html, tag;
            if (!node.TryGetAttribute(shell, 0, out html)) { return XMLSReturn.Error; }
            if (!node.TryGetAttribute(shell, 1, out tag)) { return XMLSReturn.Error; }

            node.SetReturnValue(shell, XMLSHtmlExtract.InnerHtml(html, tag));

            return XMLSReturn.Normal;
        }
        public static XMLSReturn InnerHtmlEx(XMLSShell shell, XMLSNode node)
        {
            string html, tag, id;
            if (!node.TryGetAttribute(shell, 0, out html)) { return XMLSReturn.Error; }
            if (!node.TryGetAttribute(shell, 1, out tag)) { return XMLSReturn.Error; }
            // As in OuterHtmlEx, id stays null when attribute 2 is missing.
            id = null;
            if (node.ContainsAttribute(2)) 
            { 
                if (!node.TryGetAttribute(shell, 2, out id)) { return XMLSReturn.Error; }
            }

            node.SetReturnValue(shell, XMLSHtmlExtract.InnerHtmlEx(html, tag, id));

            return XMLSReturn.Normal;
        }
        public static XMLSReturn OuterHtmlList(XMLSShell shell, XMLSNode node)
        {
            string html, tag;
            if (!node.TryGetAttribute(shell, 0, out html)) { return XMLSReturn.Error; }
            if (!node.TryGetAttribute(shell, 1, out tag)) { return XMLSReturn.Error; }

            node.SetReturnValue(shell, XMLSHtmlExtract.OuterHtmlList(html, tag));

            return XMLSReturn.Normal;
        }
        public static XMLSReturn InnerHtmlList(XMLSShell shell, XMLSNode node)
        {
            string html, tag;
            if (!node.TryGetAttribute(shell, 0, out html)) { return XMLSReturn.Error; }
            if (!node.TryGetAttribute(shell, 1, out tag)) { return XMLSReturn.Error; }

            node.SetReturnValue(shell, XMLSHtmlExtract.InnerHtmlList(html, tag));

            return XMLSReturn.Normal;
        }
        public static XMLSReturn GetAttribute(XMLSShell shell, XMLSNode node)
        {
            string html, attName;
            if (!node.TryGetAttribute(shell, 0, out html)) { return XMLSReturn.Error; }
            if (!node.TryGetAttribute(shell, 1, out attName)) { return XMLSReturn.Error; }

            node.SetReturnValue(shell, XMLSHtmlExtract.GetAttribute(html, attName));

            return XMLSReturn.Normal;
        }
        public static XMLSReturn GetTagName(XMLSShell shell, XMLSNode node)
        {
            string html;
            if (!node.TryGetAttribute(shell, 0, out html)) { return XMLSReturn.Error; }

            // BlockView uses this same XMLSHtmlExtract.GetTagName call to decide whether an
            // element's tag is in its list.
            node.SetReturnValue(shell, XMLSHtmlExtract.GetTagName(html));

            return XMLSReturn.Normal;
        }
        public static XMLSReturn GetBlock(XMLSShell shell, XMLSNode node)
        {
            string html;
            string tag;
            if (!node.TryGetAttribute(shell, 0, out html)) { return XMLSReturn.Error; }
            if (!node.TryGetAttribute(shell, 1, out tag)) { return XMLSReturn.Error; }

            // The return value is the ArrayList from XMLSHtmlExtract.GetBlock, which BlockView
            // treats as having no blocks when it is null.
            node.SetReturnValue(shell, XMLSHtmlExtract.GetBlock(html, tag));

            return XMLSReturn.Normal;
        }
        public static XMLSReturn GetBlockHtml(XMLSShell shell, XMLSNode node)
        {
            string html;
            string tag, keep;
            if (!node.TryGetAttribute(shell, 0, out html)) { return XMLSReturn.Error; }
            if (!node.TryGetAttribute(shell, 1, out tag)) { return XMLSReturn.Error; }
            if (!node.TryGetAttribute(shell, 2, out keep)) { return XMLSReturn.Error; }

            node.SetReturnValue(shell, XMLSHtmlExtract.GetBlockHtml(html, tag, keep));

            return XMLSReturn.Normal;
        }
        public static XMLSReturn GetText(XMLSShell shell, XMLSNode node)
        {
            string html;
            if (!node.TryGetAttribute(shell, 0, out html)) { return XMLSReturn.Error; }

            node.SetReturnValue(shell, XMLSHtmlExtract.GetText(html));

            return XMLSReturn.Normal;
        }
        public static XMLSReturn ClearAttribute(XMLSShell shell, XMLSNode node)
        {
            string html, attNameList;
            if (!node.TryGetAttribute(shell, 0, out html)) { return XMLSReturn.Error; }
            if (!node.TryGetAttribute(shell, 1, out attNameList)) { return XMLSReturn.Error; }
            // The list is given a trailing separator, so "class|style" is passed on as
            // "class|style|", and a value that already ends in '|' is left alone.
            if (!attNameList.EndsWith("|")) { attNameList += "|"; }
            node.SetReturnValue(shell, XMLSHtmlExtract.ClearAttribute(html, attNameList));

            return XMLSReturn.Normal;
        }
        public static XMLSReturn GetClear(XMLSShell shell, XMLSNode node)
        {
            string html, clear;
            if (!node.TryGetAttribute(shell, 0, out html)) { return XMLSReturn.Error; }
            if (!node.TryGetAttribute(shell, 1, out clear)) { return XMLSReturn.Error; }

            node.SetReturnValue(shell, XMLSHtmlExtract.GetClear(html, clear));

            return XMLSReturn.Normal;
        }
        public static XMLSReturn ClearRemark(XMLSShell shell, XMLSNode node)
        {
            string html;
            if (!node.TryGetAttribute(shell, 0, out html)) { return XMLSReturn.Error; }

            node.SetReturnValue(shell, XMLSHtmlExtract.ClearRemark(html));

            return XMLSReturn.Normal;
        }

        public static XMLSReturn GetBlockView(XMLSShell shell, XMLSNode node)
        {
            string html, tag, keep;
            object formatObject;
            if (!node.TryGetAttribute(shell, 0, out html)) { return XMLSReturn.Error; }
            if (!node.TryGetAttribute(shell, 1, out tag)) { return XMLSReturn.Error; }
            // BlockView checks each element with tag.IndexOf(tagName + "|"), so the last name also
            // needs a trailing '|'. For example, "div|span" becomes "div|span|", which lets
            // "span|" be found.
            if (!tag.EndsWith("|")) { tag += "|"; }
            if (!node.TryGetAttribute(shell, 2, out keep)) { return XMLSReturn.Error; }
            // Attribute 3 may already be an XMLSTextFormat or any value whose string form is a
            // format text; Convert.ToString turns the latter into a new XMLSTextFormat.
            if (!node.TryGetAttribute(shell, 3, out formatObject)) { return XMLSReturn.Error; }

            XMLSTextFormat format;
            if (formatObject is XMLSTextFormat)
            {
                format = (XMLSTextFormat)formatObject;
            }
            else
            {
                format = new XMLSTextFormat(Convert.ToString(formatObject));
            }

            // The recursion starts with an empty location and an empty layer, so top-level
            // elements get layers "0", "1" and so on.
            node.SetReturnValue(shell, BlockView(shell, node, html, tag, "", "", keep, format));

            return XMLSReturn.Normal;
        }
        /// <summary>
        /// Splits html into blocks and formats each one with the shared varList through
        /// format.Parse into strb. Elements whose tag is in the list are stripped of their own tag
        /// and processed recursively, so the formatted text of their children becomes their
        /// content. Other elements are only filtered with GetKeep.
        /// </summary>
        static string BlockView(XMLSShell shell, XMLSNode node, string html, string tag, string location, string layer, string keep, XMLSTextFormat format)
        {
            string tagName, attValue, childHtml;
            string thisLayer;

            ArrayList list = XMLSHtmlExtract.GetBlock(html, tag);
            // This is the end of the recursion: HTML with no blocks is reduced with GetKeep and
            // returned as plain text.
            if (list == null) { return XMLSHtmlExtract.GetKeep(html, keep); }
            // location, layer and id are rewritten for every element. tag is set only for listed
            // elements and content only when it is non-empty, so otherwise these keys keep values
            // from an earlier element.
            Hashtable varList = new Hashtable();
            StringBuilder strb = new StringBuilder();
            for (int i = 0; i < list.Count; i++)
            {
                // --------- 写入標准变数 ---------
                varList["location"] = location;
                thisLayer = layer;
                // The layer path grows by one index per nesting level. For example, parent layer
                // "" with i=0 gives "0", and parent layer "0" with i=2 gives "0|2".
                if (thisLayer != "") { thisLayer += "|" + i; }
                else { thisLayer = i.ToString(); }
                varList["layer"] = thisLayer;
                varList["id"] = "";
                // --------------------------------
                childHtml = Convert.ToString(list[i]);
                tagName = XMLSHtmlExtract.GetTagName(childHtml);
                attValue = "";
                // A null tag name, for example when the element's tag cannot be found, sends the
                // element down the keep-only branch below.
                if (tagName != null && tag.IndexOf(tagName + "|") >= 0)
                {
                    varList["tag"] = tagName;
                    try
                    {
                        attValue = XMLSHtmlExtract.GetAttribute(childHtml, "id");
                        varList["id"] = attValue;
                        // TrimTag replaces childHtml with the element's inner HTML; when it
                        // returns false, the element is skipped and nothing is formatted for it.
                        if (XMLSHtmlExtract.TrimTag(childHtml, out childHtml))
                        {
                            if (!string.IsNullOrEmpty(attValue))       // 指定记录位置坐标
                            {
                                // An element with an id starts a new coordinate: its location
                                // becomes, for example, "div.id=main", its own layer is blanked,
                                // and its children restart at layers "0", "1" under that location.
                                varList["layer"] = "";
                                varList["location"] = tagName + ".id=" + attValue;
                                childHtml = BlockView(shell, node, childHtml, tag, tagName + ".id=" + attValue, "", keep, format);
                                childHtml = childHtml.Trim();
                                // An element whose formatted children trim to an empty string is
                                // skipped entirely, so empty containers leave no output.
                                if (childHtml != "") { varList["content"] = childHtml; }
                                else { continue; }
                            }
                            else
                            {
                                // Without an id, the inherited location is kept and this element's
                                // layer becomes the parent path for its children.
                                childHtml = BlockView(shell, node, childHtml, tag, location, thisLayer, keep, format);
                                childHtml = childHtml.Trim();
                                if (childHtml != "") { varList["content"] = childHtml; }
                                else { continue; }

                            }
                        }
                        else { continue; }
                    }
                    catch { continue; }
                }
                else
                {
                    // Elements not in the tag list are not descended into; only what GetKeep
                    // retains of them is used, and the element is skipped when that text trims to
                    // empty.
                    childHtml = XMLSHtmlExtract.GetKeep(childHtml, keep);
                    childHtml = childHtml.Trim();
                    if (childHtml == "") { continue; }

                    varList["content"] = childHtml;
                }
                // format.Parse receives the same StringBuilder on every iteration, and its
                // accumulated text is what this call returns to its caller.
                format.Parse(shell, node, varList, strb);
            }

            return strb.ToString();
        }

        public static XMLSReturn GetKeep(XMLSShell shell, XMLSNode node)
        {
            string html, tag;
            // tag stays null when attribute 1 is absent, and GetKeep receives that null.
            tag = null;
            if (!node.TryGetAttribute(shell, 0, out html)) { return XMLSReturn.Error; }
            if(node.ContainsAttribute(1))
            {
                if (!node.TryGetAttribute(shell, 1, out tag)) { return XMLSReturn.Error; }
            }


            node.SetReturnValue(shell, XMLSHtmlExtract.GetKeep(html, tag));

            return XMLSReturn.Normal;
        }
        public static XMLSReturn GetStrip(XMLSShell shell, XMLSNode node)
        {
            string html, strip;
            strip = null;
            // The flag defaults to 1, which Convert.ToBoolean turns into true, so the strip is
            // recursive unless attribute 2 gives 0.
            int recursive = 1;
            if (!node.TryGetAttribute(shell, 0, out html)) { return XMLSReturn.Error; }
            // Although strip is first set to null, attribute 1 is required and a failed read
            // returns Error.
            if (!node.TryGetAttribute(shell, 1, out strip)) { return XMLSReturn.Error; }
            if (node.ContainsAttribute(2))
            {
                if (!node.TryGetAttribute(shell, 2, out recursive)) { return XMLSReturn.Error; }
            }

            node.SetReturnValue(shell, XMLSHtmlExtract.GetStrip(html, strip, Convert.ToBoolean(recursive))); 

            return XMLSReturn.Normal;
        }
        public static XMLSReturn GetSkip(XMLSShell shell, XMLSNode node)
        {
            string html, tag;
            // tag defaults to null when attribute 1 is missing, as in GetKeep.
            tag = null;
            if (!node.TryGetAttribute(shell, 0, out html)) { return XMLSReturn.Error; }
            if (node.ContainsAttribute(1))
            {
                if (!node.TryGetAttribute(shell, 1, out tag)) { return XMLSReturn.Error; }
            }


            node.SetReturnValue(shell, XMLSHtmlExtract.GetSkip(html, tag));

            return XMLSReturn.Normal;
        }
        public static XMLSReturn GetTag(XMLSShell shell, XMLSNode node)
        {
            string html, path;
            if (!node.TryGetAttribute(shell, 0, out html)) { return XMLSReturn.Error; }
            if (!node.TryGetAttribute(shell, 1, out path)) { return XMLSReturn.Error; }

            // path is passed to XMLSHtmlExtract.GetTag unchanged.
            node.SetReturnValue(shell, XMLSHtmlExtract.GetTag(html, path));

            return XMLSReturn.Normal;
        }
        public static XMLSReturn GetTagList(XMLSShell shell, XMLSNode node)
        {
            string html, path;
            if (!node.TryGetAttribute(shell, 0, out html)) { return XMLSReturn.Error; }
            if (!node.TryGetAttribute(shell, 1, out path)) { return XMLSReturn.Error; }

            node.SetReturnValue(shell, XMLSHtmlExtract.GetTagList(html, path));

            return XMLSReturn.Normal;
        }
        public static XMLSReturn SetTagList(XMLSShell shell, XMLSNode node)
        {
            string html, tagText;
            if (!node.TryGetAttribute(shell, 0, out html)) { return XMLSReturn.Error; }
            if (!node.TryGetAttribute(shell, 1, out tagText)) { return XMLSReturn.Error; }

            node.SetReturnValue(shell, XMLSHtmlExtract.GetTagList(html, tagText));

            return XMLSReturn.Normal;
        }
    }
}
