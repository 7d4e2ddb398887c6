/*
 * Dispatch tables for the Browser script tag, which drives a web page through
 * XMLSTagBrowserMethod. GetMethodCode turns a method name into a code pair, GetParameters lists
 * the attribute names for that code, and Parse routes node.MethodCode to its handler. All page and
 * element work happens in XMLSTagBrowserMethod, none of it here. The three switches share codes 0
 * to 35 and must stay aligned, because a name, its attribute list and its handler all hang off the
 * same number. Adding a method therefore means adding the same code to all three.
 */
using WELVINIA;
using XMLSCore;

namespace XMLSTag
{
    public class XMLSTagBrowser
    {
        #region 核心方法

        /// <summary>
        /// A code with no case, such as one above 35, returns 0 converted to XMLSReturn without
        /// reaching any handler.
        /// </summary>
        public static XMLSReturn Parse(XMLSShell shell, XMLSNode node)
        {
            switch (node.MethodCode)
            {
                // Code 0 is what the empty method name maps to, and its attributes are cmdType and
                // domain.
                case 0:
                    return XMLSTagBrowserMethod.New(shell, node);
                case 1:
                    return XMLSTagBrowserMethod.Open(shell, node);
                case 2:
                    return XMLSTagBrowserMethod.SetAttribute(shell, node);
                case 3:
                    return XMLSTagBrowserMethod.GetAttribute(shell, node);
                // Codes 4, 5, 15, 16 and 29 are the element lookups, and GetMethodCode gives them
                // the same second element, 1003, as the empty name.
                case 4:
                    return XMLSTagBrowserMethod.GetElementById(shell, node);
                case 5:
                    return XMLSTagBrowserMethod.GetElementByName(shell, node);
                case 6:
                    return XMLSTagBrowserMethod.Click(shell, node);
                case 7:
                    return XMLSTagBrowserMethod.InsertScript(shell, node);
                case 8:
                    return XMLSTagBrowserMethod.Close(shell, node);
                case 9:
                    return XMLSTagBrowserMethod.SetInputValue(shell, node);
                case 10:
                    return XMLSTagBrowserMethod.GetInputValue(shell, node);
                // The checked and select-index methods at codes 11 to 14 each take one value
                // attribute when setting and none when getting.
                case 11:
                    return XMLSTagBrowserMethod.SetInputChecked(shell, node);
                case 12:
                    return XMLSTagBrowserMethod.GetInputChecked(shell, node);
                case 13:
                    return XMLSTagBrowserMethod.SetSelectIndex(shell, node);
                case 14:
                    return XMLSTagBrowserMethod.GetSelectIndex(shell, node);
                case 15:
                    return XMLSTagBrowserMethod.GetElementsByTagName(shell, node);
                case 16:
                    return XMLSTagBrowserMethod.GetAt(shell, node);
                case 17:
                    return XMLSTagBrowserMethod.GetElementsLength(shell, node);
                case 18:
                    return XMLSTagBrowserMethod.InvokeScript(shell, node);
                // SaveImage is the only handler given seven attributes; it reads path at 0, width
                // at 1, height at 2 and quality at 4.
                case 19:
                    return XMLSTagBrowserMethod.SaveImage(shell, node);
                case 20:
                    return XMLSTagBrowserMethod.GetLocationName(shell, node);
                case 21:
                    return XMLSTagBrowserMethod.GetInnerHtml(shell, node);
                case 22:
                    return XMLSTagBrowserMethod.SetInnerHtml(shell, node);
                case 23:
                    return XMLSTagBrowserMethod.GetInnerText(shell, node);
                case 24:
                    return XMLSTagBrowserMethod.SetInnerText(shell, node);
                // Codes 21 to 28 run in get/set pairs over inner and outer HTML and text. Each odd
                // code is a getter with no attributes, and each even code is a setter that reads
                // value.
                case 25:
                    return XMLSTagBrowserMethod.GetOuterHtml(shell, node);
                case 26:
                    return XMLSTagBrowserMethod.SetOuterHtml(shell, node);
                case 27:
                    return XMLSTagBrowserMethod.GetOuterText(shell, node);
                case 28:
                    return XMLSTagBrowserMethod.SetOuterText(shell, node);
                case 29:
                    return XMLSTagBrowserMethod.GetElementByTagName(shell, node);
                case 30:
                    return XMLSTagBrowserMethod.GetBodyText(shell, node);
                // Next is the only code past 30 with two attributes, text at index 0 and url at
                // index 1.
                case 31:
                    return XMLSTagBrowserMethod.Next(shell, node);
                case 32:
                    return XMLSTagBrowserMethod.GetName(shell, node);
                case 33:
                    return XMLSTagBrowserMethod.GetUrl(shell, node);
                case 34:
                    return XMLSTagBrowserMethod.Show(shell, node);
                case 35:
                    return XMLSTagBrowserMethod.Exist(shell, node);
            }
            return 0;
        }
        #endregion

        #region GetMethodCode GetParameters方法

        /// <summary>
        /// Each result pairs the Parse code with a second number that this class only returns and
        /// never reads. Matching is exact and case-sensitive, as a C# switch on string uses ordinal
        /// equality, so "Open" gives null.
        /// </summary>
        public static int[] GetMethodCode(string name)
        {
            switch (name)
            {
                // An empty name maps to code 0 instead of falling through to null.
                case "":
                    return new int[] { 0, 1003 };
                case "open":
                    return new int[] { 1, -1 };
                case "setAttribute":
                    return new int[] { 2, -1 };
                case "getAttribute":
                    // The get names that are not lookups split into two groups. getAttribute,
                    // getInputValue, the inner and outer getters, getBodyText, getName and getUrl
                    // share 270, while getInputChecked, getSelectIndex, getElementsLength and
                    // exist share 280.
                    return new int[] { 3, 270 };
                case "getElementById":
                    return new int[] { 4, 1003 };
                case "getElementByName":
                    return new int[] { 5, 1003 };
                case "click":
                    return new int[] { 6, -1 };
                case "insertScript":
                    return new int[] { 7, -1 };
                case "close":
                    return new int[] { 8, -1 };
                case "setInputValue":
                    return new int[] { 9, -1 };
                case "getInputValue":
                    return new int[] { 10, 270 };
                case "setInputChecked":
                    return new int[] { 11, -1 };
                case "getInputChecked":
                    return new int[] { 12, 280 };
                case "setSelectIndex":
                    return new int[] { 13, -1 };
                case "getSelectIndex":
                    return new int[] { 14, 280 };
                case "getElementsByTagName":
                    return new int[] { 15, 1003 };
                case "getAt":
                    return new int[] { 16, 1003 };
                case "getElementsLength":
                    return new int[] { 17, 280 };
                case "invokeScript":
                    // invokeScript is the only name given 260.
                    return new int[] { 18, 260 };
                case "saveImage":
                    return new int[] { 19, -1 };
                case "getLocationName":
                    return new int[] { 20, 270 };
                case "getInnerHtml":
                    return new int[] { 21, 270 };
                case "setInnerHtml":
                    return new int[] { 22, -1 };
                case "getInnerText":
                    return new int[] { 23, 270 };
                case "setInnerText":
                    return new int[] { 24, -1 };
                case "getOuterHtml":
                    return new int[] { 25, 270 };
                case "setOuterHtml":
                    return new int[] { 26, -1 };
                case "getOuterText":
                    return new int[] { 27, 270 };
                case "setOuterText":
                    return new int[] { 28, -1 };
                case "getElementByTagName":
                    return new int[] { 29, 1003 };
                case "getBodyText":
                    return new int[] { 30, 270 };
                case "next":
                    return new int[] { 31, -1 };
                case "getName":
                    return new int[] { 32, 270 };
                case "getUrl":
                    return new int[] { 33, 270 };
                case "show":
                    return new int[] { 34, -1 };
                case "exist":
                    return new int[] { 35, 280 };
            }
            return null;
        }

        /// <summary>
        /// Returns attribute names in the index order the handlers read them. Null is returned both
        /// for methods listed without attributes and for unknown codes, so a caller cannot tell the
        /// two apart from the result.
        /// </summary>
        public static string[] GetParameters(int methodCode)
        {
            switch (methodCode)
            {
                case 0://XMLSTagBrowserMethod::New	
                    return new string[2] { "cmdType", "domain" };
                case 1://XMLSTagBrowserMethod::Open	
                    return new string[2] { "url", "times" };
                case 2://XMLSTagBrowserMethod::SetAttribute	
                    return new string[2] { "name", "value" };
                case 3://XMLSTagBrowserMethod::GetAttribute	
                    return new string[1] { "name" };
                case 4://XMLSTagBrowserMethod::GetElementById	
                    return new string[1] { "id" };
                case 5://XMLSTagBrowserMethod::GetElementByName	
                    return new string[1] { "name" };
                case 6://XMLSTagBrowserMethod::Click	
                    return null;
                case 7://XMLSTagBrowserMethod::InsertScript	
                    return new string[1] { "script" };
                case 8://XMLSTagBrowserMethod::Close	
                    return null;
                case 9://XMLSTagBrowserMethod::SetInputValue	
                    return new string[1] { "value" };
                case 10://XMLSTagBrowserMethod::GetInputValue	
                    return null;
                case 11://XMLSTagBrowserMethod::SetInputChecked	
                    return new string[1] { "value" };
                case 12://XMLSTagBrowserMethod::GetInputChecked	
                    return null;
                case 13://XMLSTagBrowserMethod::SetSelectIndex	
                    return new string[1] { "value" };
                case 14://XMLSTagBrowserMethod::GetSelectIndex	
                    return null;
                case 15://XMLSTagBrowserMethod::GetElementsByTagName	
                    return new string[1] { "name" };
                case 16://XMLSTagBrowserMethod::GetAt	
                    return new string[1] { "index" };
                case 17://XMLSTagBrowserMethod::GetElementsLength	
                    return null;
                case 18://XMLSTagBrowserMethod::InvokeScript	
                    // The second name for InvokeScript is the literal "?", matched as it stands.
                    return new string[2] { "method", "?" };
                case 19://XMLSTagBrowserMethod::SaveImage	
                    return new string[7] { "path", "width", "height", "mode", "quality", "srcW", "srcH" };
                case 20://XMLSTagBrowserMethod::GetLocationName	
                    return null;
                case 21://XMLSTagBrowserMethod::GetInnerHtml	
                    return null;
                case 22://XMLSTagBrowserMethod::SetInnerHtml	
                    return new string[1] { "value" };
                case 23://XMLSTagBrowserMethod::GetInnerText	
                    return null;
                case 24://XMLSTagBrowserMethod::SetInnerText	
                    return new string[1] { "value" };
                case 25://XMLSTagBrowserMethod::GetOuterHtml	
                    return null;
                case 26://XMLSTagBrowserMethod::SetOuterHtml	
                    return new string[1] { "value" };
                case 27://XMLSTagBrowserMethod::GetOuterText	
                    return null;
                case 28://XMLSTagBrowserMethod::SetOuterText	
                    return new string[1] { "value" };
                case 29://XMLSTagBrowserMethod::GetElementByTagName	
                    return new string[1] { "name" };
                case 30://XMLSTagBrowserMethod::GetBodyText	
                    return null;
                case 31://XMLSTagBrowserMethod::Next	
                    return new string[2] { "text", "url" };
                case 32://XMLSTagBrowserMethod::GetName	
                    return null;
                case 33://XMLSTagBrowserMethod::GetUrl	
                    return null;
                case 34://XMLSTagBrowserMethod::Show	
                    return null;
                case 35://XMLSTagBrowserMethod::Exist	
                    // Exist is read with a single value attribute, the same name the setters use.
                    return new string[1] { "value" };
            }
            return null;
        }
        #endregion
    }
}
