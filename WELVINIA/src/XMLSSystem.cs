/*
 * Declares the shared enumerations and a formatting delegate. Most enums give several names to one
 * value, so differently named members compare equal and can be used interchangeably. When such a
 * value is turned into text, .NET may print any of its names. XMLSVarType, XMLSValueType and
 * EAppCommand carry explicit codes; the others number their distinct members from zero.
 */
using System;

namespace WELVINIA
{
    /// <summary>
    /// Takes an XMLSFormatValue and any object and returns the text produced for them.
    /// </summary>
    public delegate string XMLSFormatProcess(XMLSFormatValue f, object v);

    //返回当前执行结果状态
    public enum XMLSReturn
    {
        /// <summary>
        /// Continue is 0, so default(XMLSReturn) means Continue, as do OK, Success and the other
        /// aliases set to it.
        /// </summary>
        Continue,
        Break,
        Return,
        End,
        Jump,
        Error,
        Try,
        Null,
        Warn,
        None = Continue, Normal = Continue, NORMAL = Continue, OK = Continue, Ok = Continue, Success = Continue,
        SUCCESS = Continue, Succeed = Continue, XMLS_OK = Continue, Ready = Continue,
        Thunder = Jump, Abort = Jump,
        BREAK = Break, XMLS_ON_BREAK = Break,
        END = End, Exit = End,
        ERROR = Error, Failure = Error, Failed = Error, KO = Error, SyntaxError = Error, ParameterNotEnough = Error,
        /// <summary>
        /// Wait is an alias of Error, so a check for Error also matches Wait. Likewise, Abort
        /// equals Jump and Exit equals End.
        /// </summary>
        INVALID = Error, EmptyArgument = Error, Wait = Error,
        XMLS_ERROR_CONTINUE = Try, ErrorIgnore = Try,
    }

    public enum XMLSNodeType
    {
        Code,
        Html,
        Node,
        Jump,
        New,
        Variable,
        Value,
        RefMethod,
        Method,
        Set,
        Format,
        Compute,
        Construct,
        Xmlc,
        Test,
        Function,
        XMLSElement,
        VariableMethod,
        VariableFormat,
        XmlData,
        Data,
        /// <summary>
        /// Text, Constant and XMLSString are all Value, and Xml and XMLSStringVar are both Xmlc.
        /// </summary>
        Text = Value, XMLSMethod = Method, XMLSString = Value, Constant = Value, Ref = RefMethod, VariableRef = RefMethod,
        Xml = Xmlc, XMLSStringVar = Xmlc, XMLSGuidVar = VariableFormat, Str = VariableFormat,
        FormatComputer = Compute, XMLSNumberVar = Compute, Math = Compute, XMLSBoolVar = Format, XMLSObjVar = Test,
        XML_NODE_ELEMENT = Html, ELEMENT = Html, Pages = Html,
    }

    public enum XMLSMode
    {
        Standard,
        Task,
        Debug,
        /// <summary>
        /// Static, Request and Download share Task's value.
        /// </summary>
        Core = Standard, Dynamic = Standard, Static = Task, Request = Task, Download = Task,
    }

    public enum ImageMode
    {
        Extrude,   //扩展
        Width,   //横向拉伸
        Height,    //纵向拉伸
        Cut,       //切割
        Max,       //最大等比放缩 
        First,
        None,
        Fill,      //等比缩放到框内，空白补底色
        Percent,   //按百分比缩放
        /// <summary>
        /// Auto is Max, and HW is Extrude.
        /// </summary>
        Auto = Max, W = Width, H = Height, HW = Extrude,
    }

    public enum ImagePosition
    {
        LeftTop,
        LeftBottom,
        RightTop,
        RightBottom,
        TopMiddle,
        BottomMiddle,
        Center,
        Random,
        TopLeft = LeftTop, TopCenter = TopMiddle, TopRight = RightTop,
        BottomLeft = LeftBottom, BottomCenter = BottomMiddle, BottomRight = RightBottom,
    }

    public enum XMLSDbType
    {
        SQL,
        MSSql,
        MsSql = MSSql,
        OleDb,
        MySql,
        Orcale,
        DB2,
    }

    public enum XMLSDataType
    {
        Number,
        Datetime,
        String,
        Object
    }

    public enum XMLSError
    {
        Exist,
        Type,
        Match,
        IO,
        Define,
        Range,
        General,
        Database,
        Grammar,
        Number,
        Datetime,
        Length,
        Empty,
        /// <summary>
        /// None is 13, not zero, so default(XMLSError) is Exist. The later members continue the
        /// numbering.
        /// </summary>
        None,
        ArgumentType, ConversionFailed, CsvException, DB, ERROR, EXTERROR, Exception,
        File, FileStreamError, Format, FoundTypeRef, Generic, IMAGE, Index, Internal,
        InvalidCast, LogicError, MAIL, Method, MethodNotFound, NameNotFoundMethod, NoFunctionName, NotDataTable,
        NotFindFile, NotFound, NotXMLFormat, NumberComputeError, Operate, OutOfIndex, OutOfMatch, ParameterCount,
        Parse, ParseError, RefError, RefNotExists, RefType, RefTypeError, StateFaliure,
        System, SystemError, TagRender, TypeConvert, TypeNotMatch, TypeUnmatched, URLError,
        UndefinedVar, Value, VarConflict, VariableNotEnough, XMLS_ERROR_OTHER, Xml,
        ERROR_E10040, ERROR_E10080, ERROR_E10100,
    }

    public enum XMLSFormatType
    {
        Value,
        Function,
        Edit,
        System,
        Escape,
        Variable,
        Symbol,
        Interior,
        Url,
        Shll,
        Warn,
        Text = Value, XML_FORMAT_STRING = Value, Var = Symbol, XML_FORMAT_VALUE = Symbol, Env = Interior,
        XML_FORMAT_INCLUDE = Interior, XML_FORMAT_TEMPLATE = Variable, Method = Function, XML_FORMAT_METHOD = Function,
        XML_FORMAT_XML = Shll, Nop = Edit, XML_FORMAT_DATA = Edit, XML_FORMAT_LEXER = Warn,
    }

    //方法返回值的类型：返回值所属标签的代码
    public enum XMLSVarType
    {
        /// <summary>
        /// NONE is -1, so the default value 0 matches no named member.
        /// </summary>
        NONE = -1,
        MATCH = 241,
        /// <summary>
        /// STRING, BOOL and ARRAY share codes with String, Boolean and ArrayList in XMLSValueType,
        /// so a cast between the two enums keeps those meanings.
        /// </summary>
        STRING = 270,
        BOOL = 280,
        DATETIME = 290,
        MAP = 310,
        ARRAY = 320,
        FTP = 460,
    }

    //方法返回值的类型：返回值所属标签的代码
    public enum XMLSValueType
    {
        Object = 260,
        String = 270,
        Boolean = 280,
        ArrayList = 320,
    }

    //XMLSWebRequest 下载时发给 XMLSGlobal.AppCommand 的命令(值为 Program.AppCommand 的代码)
    public enum EAppCommand
    {
        PaintProgress = 4,     //加入下载行
        PaintStatus = 5,       //更新下载行
        DownloadCompleted = 6, //移除下载行
    }

    internal enum XMLSFuncType
    {
        Function,
        Sub,
        Control,
    }
}
