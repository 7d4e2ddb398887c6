using System;

namespace WELVINIA
{
    /// <summary>
    /// Html 节点路径的一层：tag 或 tag.attr=value
    /// </summary>
    public class XMLSHtmlTagPath
    {
        public string TagName;
        public XMLSHtmlTagAttribute TagAttribute;
    }

    /// <summary>
    /// Html 节点属性条件
    /// </summary>
    public class XMLSHtmlTagAttribute
    {
        public string Name;
        public string Value;
    }
}
