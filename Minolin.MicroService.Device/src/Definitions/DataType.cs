/*
 * Kinds of data a value can hold, with None first as the default.
 */
using System;

namespace Minolin.MicroService.Device.Definitions
{
    public enum DataType
    {
        None,
        String,
        Boolean,
        Integer,
        Float,
        Date,
        Time,
        TimeSpan,
        Binary,
        Selective,
    }
}
