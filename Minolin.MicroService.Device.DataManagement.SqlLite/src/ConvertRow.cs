/*
 * Maps each row of a SqliteDataReader onto a new T by matching column names to T's public
 * properties. The constructor pairs column indexes with properties once, from the reader's schema.
 * Value then reads the reader's current row through those pairs, so the reader must already be
 * positioned on a row.
 */
namespace Minolin.MicroService.Device.DataManagement.SqlLite;

using Microsoft.Data.Sqlite;
using System.Linq;
using System.Reflection;

/// <summary>
/// class ConvertRow Map Reader Data To Generic Type
/// </summary>
/// <typeparam name="T"></typeparam>
public class ConvertRow<T> where T : class, new()
{
    private Type prvType;
    private SqliteDataReader prvReader;
    private List<IndexColumn> prvColumns;

    /// <summary>
    /// Convert Row To T
    /// </summary>
    /// <param name="reader"></param>
    public ConvertRow(SqliteDataReader reader)
    {
        prvType = typeof(T);
        prvColumns = new List<IndexColumn>();
        prvReader = reader;
        for (int i = 0; i < reader.FieldCount; i++)
        {
            var TempName = prvReader.GetName(i);
            // GetProperty matches the column name to a public property with exact case, and
            // columns without a match are skipped.
            var Property = prvType.GetProperty(TempName);
            if (Property != null)
                prvColumns.Add(new IndexColumn(i, TempName, Property));
        }
    }

    /// <summary>
    /// Convert Value To T
    /// </summary>
    public T Value()
    {
        var Temp = new T();
        foreach (var index in prvColumns)
        {
            // A database null leaves the property as new T set it.
            if (!prvReader.IsDBNull(index.Index))
            {
                var Value = prvReader.GetValue(index.Index);
                index.Property.SetValue(Temp, ChangeType(Value!, index.Property!.PropertyType!));
            }
        }
        return Temp;
    }

    private object ChangeType(object value, Type type)
    {
        // Convert.ChangeType cannot produce Nullable<>, so int? is converted as int.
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
