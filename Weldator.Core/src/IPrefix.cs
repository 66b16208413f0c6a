/*
 * Groups information and error loggers, adds overloads that take a prefix string, and defines
 * logging state flags.
 */
namespace Weldator.Core;
public interface IPrefix
{
    IInformation Info{get;}
    IError Error{get;}
}
public interface IPrefixInformation:IInformation
{
    void AddLog(string Prefix, string value, object Detail);
}
public interface IPrefixError:IError
{
    void AddLog(string Prefix, string value, Exception exception, object Detail);
}
/// <summary>
/// Each member is a distinct bit, from LOG at 4096 down to PROPERTY at 1, so states combine.
/// </summary>
[Flags]
internal enum LogState
{
    NONE = 0,
    LOG = 1 << 12,
    PERFIX = 1 << 11,
    DATETIME = 1 << 10,
    MESSAGE = 1 << 9,
    EXCEPTION = 1 << 8,
    ETYPE = 1 << 7,
    EMESSAGE = 1 << 6,
    ESTACKTRACE = 1 << 5,
    INNEREXCEPTION = 1 << 4,
    DETAIL = 1 << 3,
    ARRAY = 1 << 2,
    ITEM = 1 << 1,
    PROPERTY = 1
}
