/*
 * Holds one log entry's prefix, message, time, exception data and detail tree as settable
 * properties.
 */
using System;

namespace Weldator.Core
{
    public class LogItem
    {
        public String Prefix { get; set; }
        public String Message { get; set; }
        public DateTime DateTime { get; set; }
        public LogItemExceptionData Exception { get; set; }
        public LOGDetail Detail { get; set; }
    }
}
