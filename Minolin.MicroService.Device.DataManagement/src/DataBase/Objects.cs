namespace Minolin.MicroService.Device.DataManagement.DataBase;

/// <summary>
/// The attribute classes below only mark properties for a storage implementation; none of them
/// enforce anything on their own.
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
public class NotNullAttribute : Attribute
{
    public NotNullAttribute() { }
    public object DefaultValue { get; set; }
}
/// <summary>
/// Without an AttributeUsage, this attribute may be placed on any target and is inherited, unlike
/// NotNull and Ignore.
/// </summary>
public class PrimaryKeyAttribute : Attribute
{
    public PrimaryKeyAttribute() { }
    public bool AutoIncrement { get; set; }
}
/// <summary>
/// The table and column are given as plain strings, so renaming a referenced class or property does
/// not update them.
/// </summary>
public class ForeignKeyAttribute : Attribute
{
    private string _TableName;
    private string _ColumnName;
    /// <summary>
    /// Names are stored exactly as given, with no check that the referenced table or column exists.
    /// </summary>
    public ForeignKeyAttribute(string tableName, string columnName)
    { _TableName = tableName; _ColumnName = columnName; }
    public string TableName { get { return _TableName; } }
    public string ColumnName { get { return _ColumnName; } }
}

[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
public class IgnoreAttribute : Attribute
{
    public IgnoreAttribute() { }
}
/// <summary>
/// Represents a device with a unique identifier, name, serial number, and enabled status.
/// </summary>
/// <remarks>The <see cref="Device"/> class is typically used to manage and represent hardware devices in a
/// system. Each device is uniquely identified by its <see cref="ID"/>, which is marked as an auto-incremented primary
/// key. The <see cref="IsEnable"/> property indicates whether the device is enabled, and the
/// <see cref="Serial"/> property stores the device's serial number for identification purposes.</remarks>
public class Device
{
    /// <summary>
    /// Gets or sets the unique identifier for the entity.
    /// </summary>
    [NotNull]
    [PrimaryKey(AutoIncrement = true)]
    public int ID { get; set; }

    /// <summary>
    /// Gets or sets the name associated with this instance.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the serial number associated with the object.
    /// </summary>
    public string Serial { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the feature or device is enabled.
    /// </summary>
    public bool IsEnable { get; set; }
}

/// <summary>
/// Represents a file export operation, including its unique identifier, name, encryption status, and delimiters for
/// records and fields.
/// </summary>
/// <remarks>The <see cref="FileExport"/> class is typically used to define configurations for exporting data
/// to a file. The <see cref="IsEncrypted"/> property determines whether the exported file should be encrypted. The
/// <see cref="RecordSeparator"/> and <see cref="FieldSeparator"/> properties specify the characters used to separate
/// records and fields, respectively, in the exported file.</remarks>
public class FileExport
{
    /// <summary>
    /// Gets or sets the unique identifier for the entity.
    /// </summary>
    [NotNull]
    [PrimaryKey(AutoIncrement = true)]
    public int ID { get; set; }

    /// <summary>
    /// Gets or sets the name of the entity.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the stored data is encrypted.
    /// </summary>
    public bool IsEncrypted { get; set; }

    /// <summary>
    /// Gets or sets the character or string used to separate records in a data set.
    /// </summary>
    public string RecordSeparator { get; set; }

    /// <summary>
    /// Gets or sets the character or string used to separate fields within a record.
    /// </summary>
    public string FieldSeparator { get; set; }
}

/// <summary>
/// Represents the configuration of a field to be exported, including its name, fixed length, formatting, and other
/// export-related properties.
/// </summary>
/// <remarks>The <see cref="FileExportField"/> class is typically used in the context of defining how fields
/// are exported, such as in data export operations. It provides properties to control the name, length, and formatting
/// of the exported field, as well as constant values.</remarks>
public class FileExportField
{
    /// <summary>
    /// Gets or sets the unique identifier for the entity.
    /// </summary>
    [NotNull]
    [PrimaryKey(AutoIncrement = true)]
    public int ID { set; get; }

    /// <summary>
    /// Gets or sets the unique identifier of the associated file export.
    /// </summary>
    [NotNull]
    [ForeignKey("FileExport", "ID")]
    public int FileExportID { get; set; }

    /// <summary>
    /// Name of field
    /// FNXXXXXX, or string
    /// </summary>
    public int? FieldName { get; set; }

    /// <summary>
    /// If it has a fixed length, the length is equal to this field
    /// </summary>
    public int? FixedLength { get; set; }

    /// <summary>
    /// The character used to fill in leftover space
    /// </summary>
    public string FillingChar { get; set; }

    /// <summary>
    /// Gets or sets the direction in which the field will be filled.
    /// </summary>
    public int? FillingDirection { get; set; }

    /// <summary>
    /// Gets or sets the formatting string used to determine the appearance of the object.
    /// </summary>
    public string Formatting { get; set; }

    /// <summary>
    /// Right additive, a string that is added to the to the right of the record (only string can be added)
    /// </summary>
    public string RightAdditive { get; set; }

    /// <summary>
    /// Left additive, a string that is added to the to the left of the record (only string can be added)
    /// </summary>
    public string LeftAdditive { get; set; }

    /// <summary>
    /// Constant value, a value that will goes into all fields (not recorded) 
    /// </summary>
    public string ConstantValue { get; set; }
}

/// <summary>
/// Represents a conversion configuration for exporting data, including the field value and conversion.
/// </summary>
/// <remarks>The <see cref="ExportConversion"/> class is used to define how specific fields in a data export
/// operation are converted or modified during the export process. It encapsulates the compared value and
/// the conversion to apply.</remarks>
public class ExportConversion
{
    /// <summary>
    /// Gets or sets the unique identifier of the associated file export field.
    /// </summary>
    [NotNull]
    [ForeignKey("FileExportField", "ID")]
    public int FileExportFieldID { get; set; }

    /// <summary>
    /// Gets or sets the value to be compared for the specified field.
    /// </summary>
    public long Value { get; set; }

    /// <summary>
    /// Gets or sets the conversion that will be performed.
    /// </summary>
    public string Conversion { get; set; }
}

/// <summary>
/// Represents a configuration for transferring data between a source and a destination database.
/// </summary>
/// <remarks>The <see cref="DatabaseTransfer"/> class provides properties to define the server, authentication
/// method, credentials, target database, and table for a transfer operation. It is typically used in scenarios where
/// data needs to be migrated or synchronized between databases.</remarks>
public class DatabaseTransfer
{
    /// <summary>
    /// Unique identifier
    /// </summary>
    [NotNull]
    [PrimaryKey(AutoIncrement = true)]
    public int ID { get; set; }

    /// <summary>
    /// Name to find transfer
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Transfer Enabled
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Server name
    /// </summary>
    public string ServerName { get; set; }

    /// <summary>
    /// Is the connection made through Windows Authentication ?
    /// </summary>
    public bool IsWindowsAuthentication { get; set; }

    /// <summary>
    /// User name is used for login to SQL server
    /// </summary>
    public string UserName { get; set; }

    /// <summary>
    /// Password is used for login to SQL server
    /// </summary>
    public string Password { get; set; }

    /// <summary>
    /// Databse name to select
    /// </summary>
    public string DatabaseName { get; set; }

    /// <summary>
    /// Table name
    /// </summary>
    public string TableName { get; set; }
}

/// <summary>
/// Represents a field mapping configuration for database transfer operations, defining how a field is transferred or
/// transformed between source and destination databases.
/// </summary>
public class DatabaseTransferField
{
    /// <summary>
    /// Gets or sets the unique identifier for the entity.
    /// </summary>
    [NotNull]
    [PrimaryKey(AutoIncrement = true)]
    public int ID { set; get; }

    /// <summary>
    /// Gets or sets the identifier of the associated database transfer.
    /// </summary>
    [NotNull]
    [ForeignKey("DatabaseTransfer", "ID")]
    public int DatabaseTransferID { set; get; }

    /// <summary>
    /// Gets or sets the data length of the data type passed to the database
    /// For instance, xVarChar (50), the length is 50
    /// </summary>
    public int? SqlTypeLength { set; get; }

    /// <summary>
    /// Name of the table field in the destination data base that the data is transferred to it.
    /// </summary>
    public string DestinationField { set; get; }

    /// <summary>
    /// Gets or sets the destination field's desired type.
    /// The record type is based on this field, and if the field can be converted to this type,
    /// its value will be returned; otherwise, its value will be cleared.
    /// </summary>
    public int? DestinationFieldType { set; get; }

    /// <summary>
    /// Gets or sets a value indicating whether the field is allowed to hold null values.
    /// </summary>
    public bool IsNullable { set; get; }

    /// <summary>
    /// Gets or sets the name of the source field.
    /// </summary>
    public int? FieldName { set; get; }

    /// <summary>
    /// Gets or sets the formatting string used to determine the appearance of the object.
    /// </summary>
    public string Formatting { set; get; }

    /// <summary>
    /// If it has a fixed length, the length is equal to this field
    /// </summary>
    public int? FixedLength { get; set; }

    /// <summary>
    /// The character used to fill in leftover space
    /// </summary>
    public string FillingChar { get; set; }

    /// <summary>
    /// Gets or sets the direction in which the field will be filled.
    /// </summary>
    public int? FillingDirection { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the field must have a unique value.
    /// </summary>
    public bool IsUnique { get; set; }

    /// <summary>
    /// Gets or sets a value to be used when the field is null or empty.
    /// </summary>
    public string IfNull { set; get; }

    /// <summary>
    /// Gets or sets a string value that is appended to the right side of the current string.
    /// </summary>
    public string RightAdditive { set; get; }

    /// <summary>
    /// Gets or sets a string value that is appended to the left side of the current string.
    /// </summary>
    public string LeftAdditive { set; get; }

    /// <summary>
    /// Constant value, a value that will goes into all fields (not recorded) 
    /// </summary>
    public string ConstantValue { get; set; }
}

/// <summary>
/// Represents a conversion configuration for transferring data between systems, including the field value and the
/// conversion type.
/// </summary>
/// <remarks>The <see cref="TransferConversion"/> class is used to define how specific fields should be
/// converted during data transfer operations. It includes properties to specify the field being converted, its value,
/// and the conversion to apply.</remarks>
public class TransferConversion
{
    /// <summary>
    /// Gets or sets the unique identifier of the associated database transfer field.
    /// </summary>
    [NotNull]
    [ForeignKey("DatabaseTransferField", "ID")]
    public int DatabaseTransferFieldID { get; set; }

    /// <summary>
    /// Gets or sets the value to be compared for the specified field.
    /// </summary>
    public long Value { get; set; }

    /// <summary>
    /// Gets or sets the conversion that will be performed.
    /// </summary>
    public string Conversion { get; set; }
}

/// <summary>
/// Represents a configuration setting with a unique identifier, a name, and an associated value.
/// </summary>
/// <remarks>The <see cref="Setting"/> class is typically used to store and retrieve application-specific
/// configuration data. Each instance can be assigned a unique <see cref="ID"/>, allowing it to be easily referenced or
/// managed within a collection or database. The <see cref="Name"/> property provides a descriptive label for the
/// setting, while <see cref="Value"/> holds the actual configuration data.</remarks>
public class Setting
{
    /// <summary>
    /// Gets or sets the unique identifier for the entity.
    /// </summary>
    public int ID { get; set; }

    /// <summary>
    /// Gets or sets the name associated with this instance.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the data value associated with this instance.
    /// </summary>
    public string Value { get; set; }
}

/// <summary>
/// Represents result for database
/// </summary>
/// <typeparam name="T">Type of return object</typeparam>
public class DBResult<T> : IResult
{
    /// <summary>
    /// Gets or sets the result code returned by the operation.
    /// </summary>
    public int Result { get; set; }

    /// <summary>
    /// The output is of the type selected.
    /// </summary>
    public T Output { get; set; }
}
