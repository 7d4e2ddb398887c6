/*
 * Method table and dispatcher for HTML tags. GetMethodCode maps a script method name to a numeric
 * code and the value type it yields. GetParameters gives the attribute names for that code in the
 * order they are read. Parse hands the node to the matching handler in XMLSTagHtmlMethod. The
 * three switches are tied only by the code numbers, so adding or renumbering a method means
 * changing all three together.
 */
using System;
using WELVINIA;
using XMLSCore;
using System.Collections;

namespace XMLSTag
{
    class XMLSTagHtml
    {
        public static XMLSReturn Parse(XMLSShell shell, XMLSNode node)
        {
            // Dispatch uses the numeric code the node already carries, not the name; codes outside
            // 1 to 22 return OK without running a handler.
            switch (node.MethodCode)
            {
                case 1: return XMLSTagHtmlMethod.OuterHtml(shell, node);
                case 2: return XMLSTagHtmlMethod.InnerHtml(shell, node);
                case 3: return XMLSTagHtmlMethod.OuterHtmlList(shell, node);
                case 4: return XMLSTagHtmlMethod.InnerHtmlList(shell, node);
                case 5: return XMLSTagHtmlMethod.GetAttribute(shell, node);
                case 6: return XMLSTagHtmlMethod.GetKeep(shell, node);
                case 7: return XMLSTagHtmlMethod.GetSkip(shell, node);
                case 8: return XMLSTagHtmlMethod.GetTag(shell, node);
                case 9: return XMLSTagHtmlMethod.GetTagList(shell, node);
                case 10: return XMLSTagHtmlMethod.GetStrip(shell, node);
                case 11: return XMLSTagHtmlMethod.InnerHtmlEx(shell, node);
                case 12: return XMLSTagHtmlMethod.OuterHtmlEx(shell, node);
                case 13: return XMLSTagHtmlMethod.GetTagAttribute(shell, node);
                case 14: return XMLSTagHtmlMethod.GetTagName(shell, node);
                case 15: return XMLSTagHtmlMethod.GetBlock(shell, node);
                case 16: return XMLSTagHtmlMethod.GetBlockHtml(shell, node);
                case 17: return XMLSTagHtmlMethod.GetText(shell, node);
                case 18: return XMLSTagHtmlMethod.GetBlockView(shell, node);
                case 19: return XMLSTagHtmlMethod.ClearAttribute(shell, node);
                case 20: return XMLSTagHtmlMethod.GetClear(shell, node);
                case 21: return XMLSTagHtmlMethod.ClearRemark(shell, node);
                case 22: return XMLSTagHtmlMethod.SetTagAttribute(shell, node);
            }

            return XMLSReturn.OK;
        }

        public static int[] GetMethodCode(string name)
        {
            // Unlike the debug and test tables, there is no entry for the empty name, so a bare
            // tag with no method gets null here, like any unknown name.
            switch (name)
            {
                // Return types fall into two groups: the two List methods, getTagList,
                // getTagAttribute and getBlock give an ArrayList, and every other method gives a
                // String.
                case "outerHtml": return new int[] { 1, (int)XMLSValueType.String };
                case "innerHtml": return new int[] { 2, (int)XMLSValueType.String };
                case "outerHtmlList": return new int[] { 3, (int)XMLSValueType.ArrayList };
                case "innerHtmlList": return new int[] { 4, (int)XMLSValueType.ArrayList };
                case "getAttribute": return new int[] { 5, (int)XMLSValueType.String };
                case "getKeep": return new int[] { 6, (int)XMLSValueType.String };
                case "getSkip": return new int[] { 7, (int)XMLSValueType.String };
                case "getTag": return new int[] { 8, (int)XMLSValueType.String };
                case "getTagList": return new int[] { 9, (int)XMLSValueType.ArrayList };
                case "getStrip": return new int[] { 10, (int)XMLSValueType.String };
                case "innerHtmlEx": return new int[] { 11, (int)XMLSValueType.String };
                case "outerHtmlEx": return new int[] { 12, (int)XMLSValueType.String };
                case "getTagAttribute": return new int[] { 13, (int)XMLSValueType.ArrayList };
                case "getTagName": return new int[] { 14, (int)XMLSValueType.String };
                case "getBlock": return new int[] { 15, (int)XMLSValueType.ArrayList };
                case "getBlockHtml": return new int[] { 16, (int)XMLSValueType.String };
                case "getText": return new int[] { 17, (int)XMLSValueType.String };
                case "getBlockView": return new int[] { 18, (int)XMLSValueType.String };
                case "clearAttribute": return new int[] { 19, (int)XMLSValueType.String };
                case "getClear": return new int[] { 20, (int)XMLSValueType.String };
                case "clearRemark": return new int[] { 21, (int)XMLSValueType.String };
                case "setTagAttribute": return new int[] { 22, (int)XMLSValueType.String };
            }
            return null;
        }

        public static string[] GetParameters(int methodCode)
        {
            // Every method takes the HTML text as attribute 0 and the remaining names follow in
            // position order; for code 13 (getTagAttribute), attribute 1 is path and attribute 2
            // is attribute.
            switch (methodCode)
            {
                // Codes 1 to 4 take the same html and path attributes; 1 and 2 yield a String, and
                // 3 and 4 yield an ArrayList.
                case 1: return new string[] { "html", "path" };
                case 2: return new string[] { "html", "path" };
                case 3: return new string[] { "html", "path" };
                case 4: return new string[] { "html", "path" };
                case 5: return new string[] { "html", "name" };
                case 6: return new string[] { "html", "keep" };
                case 7: return new string[] { "html", "skip" };
                case 8: return new string[] { "html", "path" };
                case 9: return new string[] { "html", "path" };
                case 10: return new string[] { "html", "strip", "recursive" };
                // innerHtmlEx and outerHtmlEx add a third find attribute to the html and path pair
                // used by codes 1 and 2.
                case 11: return new string[] { "html", "path", "find" };
                case 12: return new string[] { "html", "path", "find" };
                case 13: return new string[] { "html", "path", "attribute" };
                // getTagName, getText and clearRemark take only the html attribute.
                case 14: return new string[] { "html" };
                case 15: return new string[] { "html", "tags" };
                case 16: return new string[] { "html", "tags", "index" };
                case 17: return new string[] { "html" };
                // getBlockView and setTagAttribute each take four attributes, the most of any
                // method here.
                case 18: return new string[] { "html", "tags", "keep", "format" };
                case 19: return new string[] { "html", "skip" };
                case 20: return new string[] { "html", "skip" };
                case 21: return new string[] { "html" };
                case 22: return new string[] { "html", "path", "attribute", "value" };
            }
            return null;
        }
    }
}
