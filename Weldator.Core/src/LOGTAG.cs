namespace Weldator.Core;

/// <summary>
/// Tag names of a log entry as Logger writes them; LoggerReader matches tags by these names.
/// </summary>
internal enum LOGTAG
{
    LOG,
    PERFIX,
    DATETIME,
    MESSAGE,
    EXCEPTION,
    TYPE,
    STACKTRACE,
    INNEREXCEPTION,
    DETAIL,
    ARRAY,
    ITEM
}
