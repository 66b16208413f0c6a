namespace Minolin.MicroService.Device.DataManagement.SqlLite;

using System.Collections;
using Microsoft.Data.Sqlite;

/// <summary>
/// class SQLEnumerator map type to IEnumerator
/// </summary>
/// <typeparam name="T"></typeparam>
public class SQLEnumerator<T> : ConvertRow<T>, IEnumerator<T>
    where T : class, new()
{
    /// <summary>
    /// The enumerator shares this reader with the base class, so closing it here ends both row
    /// reading and conversion.
    /// </summary>
    private SqliteDataReader prvReader;

    /// <summary>
    /// AsyncIEnumerator Constructor, Convert Type Row To T
    /// </summary>
    /// <param name="reader"></param>
    public SQLEnumerator(SqliteDataReader reader) : base(reader)
    {
        prvReader = reader;
    }

    /// <summary>
    /// Current in T
    /// </summary>
    public T Current => Value();

    /// <summary>
    /// Each read of Current builds a new T from the current row, so two reads give two distinct
    /// objects.
    /// </summary>
    object IEnumerator.Current => Value();

    /// <summary>
    /// Close Reader
    /// </summary>
    public void Dispose()
    {
        prvReader.Close();
    }

    /// <summary>
    /// Move Reader To Next Row and convert a current value to T, if has value return true else return false
    /// </summary>
    /// <returns></returns>
    public bool MoveNext()
    {
        // No conversion happens here, only in Current, so rows skipped without reading Current are
        // never mapped.
        return prvReader.Read();
    }

    /// <summary>
    /// Not Support Method
    /// </summary>
    /// <exception cref="NotSupportedException"></exception>
    public void Reset()
    {
        throw new NotSupportedException("SQLAsyncIEnumerator not Support Reset Method");
    }
}
