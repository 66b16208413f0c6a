/*
 * Holds exception type name, message and stack trace, linked to a nested instance through
 * InnerException.
 */
using System;

namespace Weldator.Core
{
    public class LogItemExceptionData
    {
        public String TypeName { get; set; }
        public String Message { get; set; }
        public String StackTrace { get; set; }
        public LogItemExceptionData InnerException { get; set; }
    }
}
