namespace Minolin.MicroService.Device.DataManagement.SqlLite;

using System.Reflection;

/// <summary>
/// class IndexColumn Store Data Of Columns
/// </summary>
public class IndexColumn
{
    /// <summary>
    /// Index is the reader ordinal used by GetValue and IsDBNull. It stays valid only for the
    /// reader whose schema built it.
    /// </summary>
    public IndexColumn(int index, string name, PropertyInfo property)
    {
        Index = index;
        Name = name;
        Property = property;
    }
    /// <summary>
    /// Index of Column
    /// </summary>
    public int Index { get; }
    /// <summary>
    /// Name of Column
    /// </summary>
    public string Name { get; }
    /// <summary>
    /// Property Of Column
    /// </summary>
    public PropertyInfo Property { get; }
}
