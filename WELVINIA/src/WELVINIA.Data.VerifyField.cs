using System;

namespace WELVINIA
{
    /// <summary>
    /// 验证字段
    /// </summary>
    public class XMLSVerifyField
    {
        /// <summary>
        /// 数据类型
        /// </summary>
        public XMLSDataType Type = XMLSDataType.String;

        /// <summary>
        /// 最大长度(0 不限)
        /// </summary>
        public int Length;

        /// <summary>
        /// 空值处理($false/$empty/$null 或默认值)
        /// </summary>
        public string Empty;

        /// <summary>
        /// 正则匹配
        /// </summary>
        public string Match;

        /// <summary>
        /// 字段说明
        /// </summary>
        public string Text;
    }
}
