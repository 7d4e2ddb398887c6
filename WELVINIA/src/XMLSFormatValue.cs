using System;
using System.Collections.Generic;

namespace WELVINIA
{
    /// <summary>
    /// 格式化片段：Type 为片段类型，Value 为文本或名称，Instance 缓存解析后的节点
    /// </summary>
    public class XMLSFormatValue
    {
        public XMLSFormatType Type;
        public string Value;
        public object Instance;
    }

    /// <summary>
    /// 格式化实例体：{=Name} 之后的片段列表
    /// </summary>
    public class XMLSFormatObject
    {
        public string Name;
        public List<XMLSFormatValue> Value;
    }
}
