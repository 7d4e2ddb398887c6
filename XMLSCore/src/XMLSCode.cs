/*
 * Codes the core gives its own nodes and the tags it names: a function node (never dispatched),
 * the page layout statement LoadHtml builds (content.html), the variable types that
 * GetContentObject indexes, and the method codes the var and format tags dispatch on.
 */
namespace XMLSCore
{
    public static class FunctionCode
    {
        public const int Code = 10;
    }

    public static class MethodCode
    {
        public const int None = 0;
        public const int Layout = 8;
    }

    public static class HtmlCode
    {
        public const int Layout = 350;
    }

    public static class VarType
    {
        public const int Hashtable = 310;
        public const int ArrayList = 320;
        public const int DataRow = 340;
    }

    public static class XMLSKeyword
    {
        public const int KEY_XML = 90;
        public const int KEY_MODEL = 210;
    }

    public enum XMLSVarMethod
    {
        New,
    }

    public enum XMLSTextFormatMethod
    {
        New,
        SetIndex,
        ToString,
        SetIndexName,
        SetIndexId,
    }
}
