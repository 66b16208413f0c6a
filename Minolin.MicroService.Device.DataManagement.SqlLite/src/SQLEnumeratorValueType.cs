namespace Minolin.MicroService.Device.DataManagement.SqlLite;
using System.Collections;
using System.Linq;
using Microsoft.Data.Sqlite;

/// <summary>
/// class SQLEnumerator map type to IEnumerator
/// </summary>
/// <typeparam name="T"></typeparam>
public class SQLEnumeratorValueType<T> : IEnumerator<T> where T : struct
{
    private SqliteDataReader prvReader;
    private Type prvType;

    /// <summary>
    /// Only the first column of each row is read; any further columns are ignored.
    /// </summary>
    public SQLEnumeratorValueType(SqliteDataReader reader)
    {
        prvReader = reader;
        prvType = typeof(T);
    }

    /// <summary>
    /// A database null in column 0 gives the default T.
    /// </summary>
    public T Current => (T)ChangeType(prvReader.GetValue(0), prvType);

    /// <summary>
    /// Returns the converted value boxed, without the cast to T.
    /// </summary>
    object IEnumerator.Current => ChangeType(prvReader.GetValue(0), prvType);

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

    /// <summary>
    /// The Nullable branch cannot be reached for T itself, because T is a non-nullable struct.
    /// </summary>
    private object ChangeType(object value, Type type)
    {
        if (value is DBNull) return default(T);
        if (type.IsGenericType && type.GetGenericTypeDefinition().IsAssignableFrom(typeof(Nullable<>)))
        {
            type = type.GetGenericArguments().First();
            return Convert.ChangeType(value, type);
        }
        else
        {
            return Convert.ChangeType(value, type);
        }
    }
}
