using System;

namespace WELVINIA
{
    public delegate string XMLSFormatProcess(XMLSFormatValue f, object v);

    //返回当前执行结果状态
    public enum XMLSReturn
    {
        Continue,
        Break,
        Return,
        End,
        Jump,
        Error,
    }

    public enum XMLSNodeType
    {
        Code,
        Html,
        Text,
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
    }

    public enum XMLSMode
    {
        Standard,
        Task
    }

    public enum ImageMode
    {
        Extrude,   //扩展
        Width,   //横向拉伸
        Height,    //纵向拉伸
        Cut,       //切割
        Max,       //最大等比放缩 
        First,
        None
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
    }

    public enum XMLSDbType
    {
        SQL,
        MSSql,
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
        None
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
    }

    internal enum XMLSFuncType
    {
        Function,
        Sub,
        Control,
    }
}
