/*
 * Lets the rows of an open SqliteDataReader be read with foreach, with one wrapper for classes
 * that have a parameterless constructor and one for value types. Every GetEnumerator call builds a
 * new enumerator over the same stored reader.
 */
using System.Collections.Generic;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Minolin.MicroService.Device.DataManagement.SqlLite;

public class SQLEnumerable<T> : IEnumerable<T> where T : class, new()
{
    private SqliteDataReader prvReader;

    public SQLEnumerable(SqliteDataReader reader)
    {
        prvReader = reader;
    }

    public IEnumerator<T> GetEnumerator()
    {
        return new SQLEnumerator<T>(prvReader);
    }
    /// <summary>
    /// The non-generic interface forwards to the generic enumerator.
    /// </summary>
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
public class SQLEnumerableValueType<T> : IEnumerable<T> where T : struct
{
    private SqliteDataReader prvReader;

    public SQLEnumerableValueType(SqliteDataReader reader)
    {
        prvReader = reader;
    }

    public IEnumerator<T> GetEnumerator()
    {
        return new SQLEnumeratorValueType<T>(prvReader);
    }
    /// <summary>
    /// Forwards to the generic enumerator, as above.
    /// </summary>
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
