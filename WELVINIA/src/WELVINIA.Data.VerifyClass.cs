/*
 * Validates and formats string field values against rules kept in a map keyed by field name. Rules
 * are added with the AddField overloads, parsed from a rule string by TryParse, or set directly
 * with SetVerifyField. Test checks a value against its rule in a fixed order (presence of the
 * rule, emptiness, type, length, regex) and records any failure in the public Error and Message
 * fields. Nothing resets Error after a successful call, so IsError reports any failure since
 * construction unless Error is cleared by hand. GetDbValue turns a value into an SQL literal
 * chosen by the rule's type and by DbType.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace WELVINIA
{
    /// <summary>
    /// 输入验证类
    /// <pkey>WELVINIA.Data.XMLSVerify(输入验证类)</pkey>
    /// </summary>
    public class XMLSVerify
    {
        #region 变量
        /// <summary>
        /// 数据库类型
        /// </summary>
        public XMLSDbType DbType;

        /// <summary>
        /// 验证表
        /// </summary>
        private Dictionary<string, XMLSVerifyField> _VerifyMap = new Dictionary<string, XMLSVerifyField>();

        /// <summary>
        /// 错误类型
        /// </summary>
        public XMLSError Error = XMLSError.None;

        /// <summary>
        /// 错误说明
        /// </summary>
        public string Message;
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public XMLSVerify()
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dbType"></param>
        public XMLSVerify(XMLSDbType dbType)
        {
            // DbType only affects GetDbValue, where OleDb makes date literals use '#' delimiters
            // instead of quotes.
            DbType = dbType;
        }
        #endregion

        #region AddField
        /// <summary>
        /// 增加一个字段
        /// </summary>
        /// <param name="name"></param>
        /// <param name="dataType"></param>
        /// <param name="length"></param>
        /// <param name="empty"></param>
        /// <param name="match"></param>
        /// <param name="text"></param>
        public void AddField(string name, XMLSDataType dataType, int length, string empty, string match, string text)
        {
            // Dictionary.Add throws ArgumentException for a name that is already registered,
            // whereas TryParse and SetVerifyField overwrite existing rules.
            XMLSVerifyField field = new XMLSVerifyField();

            field.Type = dataType;
            field.Length = length;
            field.Empty = empty;
            field.Match = match;
            field.Text = text;

            _VerifyMap.Add(name, field);
        }

        /// <summary>
        /// 增加一个字段
        /// </summary>
        /// <param name="name"></param>
        /// <param name="dataType"></param>
        /// <param name="length"></param>
        /// <param name="empty"></param>
        /// <param name="match"></param>
        public void AddField(string name, XMLSDataType dataType, int length, string empty, string match)
        {
            // Without an explicit text, the field name is used as the label that appears in
            // Message.
            XMLSVerifyField field = new XMLSVerifyField();

            field.Type = dataType;
            field.Length = length;
            field.Empty = empty;
            field.Match = match;
            field.Text = name;

            _VerifyMap.Add(name, field);
        }

        /// <summary>
        /// 增加一个字段
        /// </summary>
        /// <param name="name"></param>
        /// <param name="dataType"></param>
        public void AddField(string name, XMLSDataType dataType)
        {
            // Length, Empty and Match are left as XMLSVerifyField initialises them.
            XMLSVerifyField field = new XMLSVerifyField();

            field.Type = dataType;
            field.Text = name;

            _VerifyMap.Add(name, field);
        }

        /// <summary>
        /// 增加一个字段
        /// </summary>
        /// <param name="name"></param>
        /// <param name="dataType"></param>
        /// <param name="length"></param>
        public void AddField(string name, XMLSDataType dataType, int length)
        {
            XMLSVerifyField field = new XMLSVerifyField();

            field.Type = dataType;
            field.Length = length;
            field.Text = name;

            _VerifyMap.Add(name, field);
        }

        /// <summary>
        /// 增加一个字段
        /// </summary>
        /// <param name="name"></param>
        /// <param name="dataType"></param>
        /// <param name="length"></param>
        /// <param name="empty"></param>
        public void AddField(string name, XMLSDataType dataType, int length, string empty)
        {
            XMLSVerifyField field = new XMLSVerifyField();

            field.Type = dataType;
            field.Length = length;
            field.Empty = empty;
            field.Text = name;

            _VerifyMap.Add(name, field);
        }
        #endregion

        #region TryParse
        /// <summary>
        /// 尝试解析验证规则
        /// </summary>
        /// <param name="test"></param>
        /// <returns></returns>
        public bool TryParse(string test)
        {
            // Rule syntax: rules separated by '|', each "key:$type" followed by '&'-joined options
            // "empty:", "text:", "length:" or "match:". Example
            // "age:$number&empty:$false&text:Age|$string&length:20" defines rule "age" and a
            // second rule under the empty key. A regex in match: cannot contain '|' or '&', since
            // those split the string first.
            string[] rules = test.Split('|');

            string key;

            XMLSVerifyField field;
            string[] testType;
            string[] testValue;

            for (int i=0;i<rules.Length;i++)
            {
                field = new XMLSVerifyField();

                testType = rules[i].Split('&');
                if (testType.Length < 1)
                {
                    this.Error = XMLSError.Match;
                    this.Message = rules[i];

                    return false;
                }

                //类型解析
                testValue = testType[0].Split(':');

                // Without "key:", the rule is stored under the empty key used by Test(ref value)
                // and GetDbValue(value); the type token is read as given and unknown tokens become
                // String.
                if (testValue.Length > 1)
            {
                    key = testValue[0];
                    field.Type = GetDataType(testValue[1]);
            }
            else
            {
                    key = string.Empty;
                    field.Type = GetDataType(testType[0]);
                }

                //逐层解析
                for (int j = 1; j < testType.Length; j++)
                {
                    // The split keeps at most two pieces, so everything after the first ':' is the
                    // option value and a regex may contain ':'.
                    testValue = testType[j].Split(new char[] { ':' }, 2);

                    if (testValue.Length < 2)
                    {
                        this.Error = XMLSError.Match;
                        this.Message = testType[j];

                        return false;
                    }

                    // Unknown option names are ignored without an error.
                    switch (testValue[0])
                    {
                        case "empty":
                            field.Empty = testValue[1];
                            break;

                        case "text":
                            field.Text = testValue[1];
                            break;

                        case "length":
                            try
            {
                                // A non-integer length fails the whole call with a Type error, but
                                // rules parsed before this one stay in the map.
                                field.Length = System.Convert.ToInt32(testValue[1]);
                            }
                            catch
                            {
                                this.Error = XMLSError.Type;
                                this.Message = testType[j];

                                return false;
                            }
                            break;

                        case "match":
                            field.Match = testValue[1];
                            break;
                    }
                }

                // Without a text option, the rule key becomes the label in messages.
                if (string.IsNullOrEmpty(field.Text))
                {
                    field.Text = key;
                }

                _VerifyMap[key] = field;
            }

            return true;
        }
        #endregion

        #region GetDataType
        /// <summary>
        /// 获取类型
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public XMLSDataType GetDataType(string value)
        {
            // Any token other than the four listed, including one without '$', maps to String.
            switch (value)
            {
                case "$number":
                    return XMLSDataType.Number;
                case "$string":
                    return XMLSDataType.String;
                case "$datetime":
                    return XMLSDataType.Datetime;
                case "$var":
                    return XMLSDataType.Object;
                default:
                    return XMLSDataType.String;
            }
        }
        #endregion

        #region GetVerifyField/SetVerifyField
        /// <summary>
        /// 获取验证字段
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public XMLSVerifyField GetVerifyField(string key)
        {
            XMLSVerifyField value;
            if (_VerifyMap.TryGetValue(key, out value))
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// 设置验证字段
        /// </summary>
        /// <param name="key"></param>
        /// <param name="fld"></param>
        public void SetVerifyField(string key, XMLSVerifyField fld)
        {
            _VerifyMap[key] = fld;
        }
        #endregion

        #region Test
        //字段检查
        public bool Test(ref string value)
        {
            // Checks against the rule stored under the empty key, the one TryParse creates for
            // rules without a "key:" prefix.
            return Test(string.Empty,ref value);
        }

        /// <summary>
        /// 字段检查
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool Test(string key, ref string value)
        {
            // A missing rule gives an Exist error. An empty or null value is settled entirely by
            // field.Empty: "$false" fails, "$empty" and "$null" normalise the value, any other
            // non-null text replaces the value, and null leaves it unchanged; in every case except
            // "$false" the type and match checks are skipped.
            XMLSVerifyField field;
            if (_VerifyMap.TryGetValue(key, out field))
            {
                if (string.IsNullOrEmpty(value))
                {
                    switch (field.Empty)
                    {
                        case "$false":

                            this.Error = XMLSError.Empty;
                            this.Message = field.Text + "(" + value + ")";
                            return false;

                        case "$empty":
                            value = string.Empty;
                            return true;

                        case "$null":
                            value = null;
                            return true;

                    }

                    if (field.Empty != null)
                    {
                        // The default is written back through the ref parameter without
                        // validation: with Empty "0", an empty value becomes "0" and passes.
                        value = field.Empty;
                    }
                    return true;
                }

                // Object values pass without a type check; Length is enforced only for String, and
                // only when it is positive.
                switch (field.Type)
                {
                    case XMLSDataType.Number:

                        if (IsNumeric(value) == false)
                        {
                            this.Error = XMLSError.Number;
                            // Messages take the form label(value), for example "Age(abc)".
                            this.Message = field.Text + "(" + value + ")";
                            return false;
                        }
                        break;

                    case XMLSDataType.Datetime:

                        if (IsDateTime(value) == false)
                        {
                            this.Error = XMLSError.Datetime;
                            this.Message = field.Text + "(" + value + ")";
                            return false;
                        }
                        break;

                    case XMLSDataType.String:

                        if (field.Length > 0)
                        {
                            if (value.Length > field.Length)
                            {
                                this.Error = XMLSError.Length;
                                this.Message = field.Text + "(" + value + ")";
                                return false;
                            }
                        }
                        break;
                }

                // Regex.IsMatch succeeds on a match anywhere in the value, so the pattern needs ^
                // and $ to constrain the whole value.
                if (field.Match != null)
                {
                    if (Regex.IsMatch(value, field.Match) == false)
                    {
                        this.Error = XMLSError.Match;
                        this.Message = field.Text + "(" + value + ")";
                        return false;
                    }
                }

                return true;
            }

            this.Error = XMLSError.Exist;
            this.Message = key + "(" + value + ")";

            return false;
        }
        #endregion

        #region GetDbValue
        /// <summary>
        /// Formats with the empty-key rule.
        /// </summary>
        public string GetDbValue(string value)
        {
            return GetDbValue(string.Empty, value);
        }

        /// <summary>
        /// 获取数据库格式值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public string GetDbValue(string key, string value)
        {
            // String doubles single quotes and wraps the value in them ("O'Neil" gives 'O''Neil'),
            // and null gives ''. Number gives "NULL" for non-numeric text and returns null
            // unchanged. Datetime doubles quotes, removes '#', and wraps in '#' for OleDb or in
            // quotes otherwise. Object is returned as given.
            XMLSVerifyField field;
            if (_VerifyMap.TryGetValue(key, out field))
            {
                switch (field.Type)
                {
                    case XMLSDataType.String:
                        if (value == null)
                        {
                            return "''";
                        }
                        return "'" + value.Replace("'", "''") + "'";

                    case XMLSDataType.Number:
                        if (value != null && IsNumeric(value) == false)
                        {
                            return "NULL";
                        }
                        return value;

                    case XMLSDataType.Datetime:
                        string dateValue = value == null ? null : value.Replace("'", "''").Replace("#", "");
                        if (DbType == XMLSDbType.OleDb)
                        {
                            return "#" + dateValue + "#";
                        }
                        return "'" + dateValue + "'";

                    case XMLSDataType.Object:
                        return value;
                }
            }

            // When the key has no rule, the empty-key rule is tried; if that is also missing the
            // result is null, and the retry passes "" so it recurses once at most.
            if (key != "")
            {
                return GetDbValue("", value);
            }

            return null;
        }
        #endregion

        #region GetErrorMessage
        /// <summary>
        /// 获取错误信息
        /// </summary>
        /// <returns></returns>
        public string GetErrorMessage()
        {
            // The prefix is looked up in resource.xml under the lower-cased error name, for
            // example "number" for XMLSError.Number, and Message is appended to it.
            return XMLSXmlMap.GetKeyValue(XMLSHelper.GetAbsoluteFilePath("resource.xml"), Error.ToString().ToLower()) + Message;
        }
        #endregion

        #region 数据类型检查
        /// <summary>
        /// 数字类型检查
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsNumeric(string value)
        {
            if (value == null)
            {
                return false;
            }

            // Accepts an optional '-', digits, an optional '.', then optional digits: "-12.5" and
            // "12." pass, while ".5", "+1" and "1e3" fail.
            Regex rule = new Regex("^[-]?\\d+[.]?\\d*$");
            return rule.IsMatch(value);
        }

        /// <summary>
        /// 日期类型检查
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsDateTime(string value)
        {
            DateTime dt;

            // DateTime.TryParse uses the current culture, so whether a value passes can depend on
            // the machine's culture settings; null fails.
            if (DateTime.TryParse(value, out dt))
            {
                return true;
            }

            return false;
        }
        #endregion

        #region 错误测试
        /// <summary>
        /// 测试是否有错误
        /// </summary>
        /// <returns></returns>
        public bool IsError()
        {
            // Any value other than None counts, including one left from an earlier failed Test or
            // TryParse.
            if (XMLSError.None != Error)
            {
                return true;
            }

            return false;
        }
        #endregion
    }
}
