namespace Minolin.MicroService.Device.DataManagement.DataBase;

/// <summary>
/// Provides methods for managing data storage, including database initialization, table creation, and
/// record retrieval, insertion, update and deletion.
/// </summary>
/// <remarks>Most methods in this interface are asynchronous and return results wrapped in Task<TResult>. Callers
/// should use 'await' when invoking these methods.</remarks>
public interface IStorageData
{
    /// <summary>
    /// Configures the current object using the specified configuration information.
    /// </summary>
    /// <param name="ConfigurationInformation">An object containing the configuration details to be applied. The required properties and format depend on
    /// the implementation. Must not be null.</param>
    /// <returns>An integer value indicating the result of the configuration operation. Returns 0 if the configuration is
    /// successful; otherwise, returns a non-zero error code.</returns>
    int Configuration(object ConfigurationInformation);

    /// <summary>
    /// Creates a new database using the current configuration settings.
    /// </summary>
    /// <returns>An integer value indicating the result of the database creation operation. Returns 0 if the database is created
    /// successfully; otherwise, returns a non-zero error code.</returns>
    int CreateDatabase();

    /// <summary>
    /// Creates a new data table with the specified name to store records of type T.
    /// </summary>
    /// <param name="Name">The name of the table to create. This value must be unique within the database and not null or empty.</param>
    /// <returns>An integer value indicating the result of the table creation operation. Returns 0 if the table is created
    /// successfully; otherwise, returns a non-zero error code.</returns>
    int CreateTable<T>(string Name) where T : class;

    /// <summary>
    /// Inserts a new device record asynchronously.
    /// </summary>
    /// <param name="device">The device to add. Cannot be null.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a DBResult object with information
    /// about the operation outcome, including the number of records affected.</returns>
    Task<DBResult<int>> AddDeviceAsync(Device device);

    /// <summary>
    /// Retrieves the collection of all devices.
    /// </summary>
    /// <returns>A task that represents the asynchronous operation. The task result contains a DBResult with an enumerable
    /// collection of Device objects.</returns>
    Task<DBResult<IEnumerable<Device>>> GetDevicesAsync();

    /// <summary>
    /// Retrieve information about the device by the identifier.
    /// </summary>
    /// <param name="ID">The unique identifier of the device. Must be a valid device ID.</param>
    /// <returns>A task representing the asynchronous operation. The task result contains a DBResult with the matching Device
    /// object if found.</returns>
    Task<DBResult<Device>> GetDeviceAsync(int ID);

    /// <summary>
    /// Deletes one or more device records with the specified identifier asynchronously.
    /// </summary>
    /// <param name="ID">The unique identifier of the device to delete.</param>
    /// <returns>A task that represents the asynchronous delete operation. The task result contains a DBResult with the number of
    /// devices deleted.</returns>
    Task<DBResult<int>> DeleteDevicesAsync(int ID);

    /// <summary>
    /// Updates the specified device record in the data storage asynchronously.
    /// </summary>
    /// <param name="device">The device object to update. The device must exist in the data storage and contain a valid identifier.</param>
    /// <returns>A task that represents the asynchronous update operation. The task result contains a DBResult object with
    /// information about the update outcome.</returns>
    Task<DBResult<int>> EditDeviceAsync(Device device);

    /// <summary>
    /// Inserts a new export definition into the data export configuration table.
    /// </summary>
    /// <param name="fileExport">The file export definition to insert. Must not be null.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a DBResult object with the unique ID
    /// of the newly created export definition.</returns>
    Task<DBResult<int>> AddFileExportAsync(FileExport fileExport);

    /// <summary>
    /// Inserts a new file export field definition into the data export configuration table.
    /// </summary>
    /// <param name="fileExportField">The file export field definition to add. Must not be null.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a DBResult object with the unique ID
    /// of the newly created file export field definition.</returns>
    Task<DBResult<int>> AddFileExportFieldAsync(FileExportField fileExportField);

    /// <summary>
    /// Inserts a new ExportConversion into the data export configuration table.
    /// </summary>
    /// <param name="fileExportFieldConversion">The file export field conversion definition to insert. Must not be null.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a DBResult object with the number of
    /// records affected (1 if the insertion is successful).</returns>
    Task<DBResult<int>> AddFileExportFieldConversionAsync(ExportConversion fileExportFieldConversion);

    /// <summary>
    /// Updates an existing export definition in the data export configuration table.
    /// </summary>
    /// <param name="fileExport">The file export definition to update. Must not be null.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a DBResult object with information
    /// about the update outcome.</returns>
    Task<DBResult<int>> EditFileExportAsync(FileExport fileExport);

    /// <summary>
    /// Deletes the specified file export from the data export configuration table asynchronously.
    /// </summary>
    /// <param name="fileExportID">The unique identifier of the file export to delete. Must correspond to an existing file export record.</param>
    /// <returns>A task that represents the asynchronous delete operation. The task result contains a DBResult with an integer
    /// indicating the number of records deleted.</returns>
    Task<DBResult<int>> DeleteFileExportAsync(int fileExportID);

    /// <summary>
    /// Deletes a file export field from the database for the specified file export.
    /// </summary>
    /// <param name="fileExportID">The unique identifier of the file export containing the field to delete.</param>
    /// <param name="fileExportFieldID">The unique identifier of the file export field to delete. </param>
    /// <returns>A task that represents the asynchronous delete operation. The task result contains the number of file export
    /// fields deleted. Returns 0 if no matching field is found.</returns>
    Task<DBResult<int>> DeleteFileExportFieldAsync(int? fileExportID, int? fileExportFieldID);

    /// <summary>
    /// Edits the properties of an existing file export field asynchronously.
    /// </summary>
    /// <param name="fileExportField">The file export field object containing updated values. The object must exist in the data export
    /// configuration table.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a DBResult object with information
    /// about the number of records affected.</returns>
    Task<DBResult<int>> EditFileExportFieldAsync(FileExportField fileExportField);

    /// <summary>
    /// Deletes a file export field conversion for the specified file export field.
    /// </summary>
    /// <param name="FileExportFieldID">The identifier of the file export field whose conversion will be deleted. Must be a valid file export field ID.</param>
    /// <param name="fileExportID">The identifier of the file export containing the field. Used to ensure the conversion belongs to the correct
    /// file export.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the number of file export field
    /// conversions deleted.</returns>
    Task<DBResult<int>> DeleteFileExportFieldConversionAsync(int? FileExportFieldID, int? fileExportID);

    /// <summary>
    /// Retrieves the export file definition for the specified identifier.
    /// </summary>
    /// <param name="ID">The unique identifier of the export file definition to retrieve.</param>
    /// <returns>A task representing the asynchronous operation. The task result contains a DBResult with the export file
    /// definitions.</returns>
    Task<DBResult<IEnumerable<FileExport>>> GetFileExportAsync(int? ID);

    /// <summary>
    /// Asynchronously retrieves the collection of field export definitions associated with the specified file export
    /// identifier.
    /// </summary>
    /// <param name="FileExportID">The unique identifier of the file export for which to retrieve field definitions.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a DBResult object with an enumerable
    /// collection of FileExportField objects that define how fields are exported for the specified file.</returns>
    Task<DBResult<IEnumerable<FileExportField>>> GetFileExportFieldsAsync(int? FileExportID);

    /// <summary>
    /// Retrieves the enumerable collection of export conversions for the specified file export field.
    /// </summary>
    /// <param name="FileExportFieldID">The unique identifier of the file export field for which to retrieve export conversions.</param>
    /// <returns>A task representing the asynchronous operation. The task result contains a DBResult with an enumerable
    /// collection of ExportConversion objects for the specified file export field.</returns>
    Task<DBResult<IEnumerable<ExportConversion>>> GetFileExportFieldConversionAsync(int FileExportFieldID);

    /// <summary>
    /// Inserts a new database transfer definition into the data export configuration table.
    /// </summary>
    /// <param name="databaseTransfer">The database transfer definition to insert. Must not be null.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a DBResult object with a unique 
    /// ID (the ID field of DatabaseTransfer) of the newly created transfer.</returns>
    Task<DBResult<int>> AddDatabaseTransferAsync(DatabaseTransfer databaseTransfer);

    /// <summary>
    /// Inserts a new DatabaseTransferField definition into the data export configuration table.
    /// </summary>
    /// <param name="databaseTransferField">The DatabaseTransferField definition to insert. Must not be null.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a DBResult object with a unique ID
    /// (ID field of DatabaseTransferField) of the newly created DatabaseTransferField object.</returns>
    Task<DBResult<int>> AddDatabaseTransferFieldAsync(DatabaseTransferField databaseTransferField);

    /// <summary>
    /// Inserts a new TransferConversion definition into the data export configuration table.
    /// </summary>
    /// <param name="transferConversion">The TransferConversion definition to insert. Must not be null.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a DBResult object with a the number 
    /// of records that added by this function (1: Operation was successfull).</returns>
    Task<DBResult<int>> AddDatabaseTransferFieldConversionAsync(TransferConversion transferConversion);

    /// <summary>
    /// Updates the specified database transfer record in the data storage asynchronously.
    /// </summary>
    /// <param name="databaseTransfer">The database transfer object to update. The object must exist in the data storage and contain a valid identifier.</param>
    /// <returns>A task that represents the asynchronous update operation. The task result contains a DBResult object with
    /// information about the update outcome (number of records updated).</returns>
    Task<DBResult<int>> EditDatabaseTransferAsync(DatabaseTransfer databaseTransfer);

    /// <summary>
    /// Edit a specific DatabaseTransferField record.
    /// </summary>
    /// <param name="databaseTransferField">The DatabaseTransferField object containing updated field data. The object must exist in the database and be valid for the update operation.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a DBResult object with the number 
    /// of records updated.</returns>
    Task<DBResult<int>> EditDatabaseTransferFieldAsync(DatabaseTransferField databaseTransferField);

    /// <summary>
    /// Deletes the specified database transfer asynchronously.
    /// </summary>
    /// <param name="databaseTransferID">The unique identifier of the database transfer to delete.</param>
    /// <returns>A task that represents the asynchronous delete operation. The task result contains a DBResult with an integer
    /// indicating the number of records deleted.</returns>
    Task<DBResult<int>> DeleteDatabaseTransferAsync(int databaseTransferID);

    /// <summary>
    /// Deletes a database transfer field from the database for the specified transfer.
    /// </summary>
    /// <param name="databaseTransferID">The unique identifier of the database transfer that contains the field to delete. Must be a valid
    /// transfer ID.</param>
    /// <param name="databaseTransferFieldID">The unique identifier of the database transfer field to delete. Must be a valid field ID within the
    /// specified transfer.</param>
    /// <returns>A task that represents the asynchronous delete operation. The task result contains the number of database
    /// transfer fields deleted. Returns 0 if no matching field is found.</returns>
    Task<DBResult<int>> DeleteDatabaseTransferFieldAsync(int? databaseTransferID, int? databaseTransferFieldID);

    /// <summary>
    /// Determines whether a field with the specified identifiers exists in the related database transfer configuration.
    /// </summary>
    /// <param name="databaseTransferID">The unique identifier of the database transfer configuration to check.</param>
    /// <param name="databaseTransferFieldID">The unique identifier of the field within the transfer configuration to check.</param>
    /// <returns>A task representing the asynchronous operation. The task result contains a DBResult with <see langword="true"/>
    /// if the specified field exists in the transfer configuration; otherwise, <see langword="false"/>.</returns>
    Task<DBResult<bool>> IsDatabaseTransferFieldExistAsync(int? databaseTransferID, int? databaseTransferFieldID);

    /// <summary>
    /// Deletes a database transfer field conversion for the specified transfer record.
    /// </summary>
    /// <param name="databaseTransferFieldID">The unique identifier of the database transfer field whose conversion will be deleted. Must be a valid
    /// field ID within the specified transfer record.</param>
    /// <param name="databaseTransferID">The unique identifier of the database transfer record containing the field conversion. Must be a valid
    /// transfer ID.</param>
    /// <returns>A task that represents the asynchronous delete operation. The task result contains the number of database
    /// transfer field conversions that were deleted.</returns>
    Task<DBResult<int>> DeleteDatabaseTransferFieldConversionAsync(int? databaseTransferFieldID, int? databaseTransferID);

    /// <summary>
    /// Retrieves the database transfer definition for the specified identifier.
    /// </summary>
    /// <param name="DatabaseTransferID">The unique identifier of the database transfer object to retrieve.</param>
    /// <returns>A task representing the asynchronous operation. The task result contains a DBResult with the database transfer
    /// definitions.</returns>
    Task<DBResult<IEnumerable<DatabaseTransfer>>> GetDatabaseTransferAsync(int? DatabaseTransferID);

    /// <summary>
    /// Asynchronously retrieves the collection of database transfer field definitions associated with the specified
    /// database transfer identifier.
    /// </summary>
    /// <param name="DatabaseTransferID">The unique identifier of the database transfer for which to retrieve field definitions.</param>
    /// <returns>A task representing the asynchronous operation. The task result contains a collection of
    /// DatabaseTransferField instances associated with the specified database transfer.</returns>
    Task<DBResult<IEnumerable<DatabaseTransferField>>> GetDatabaseTransferFieldAsync(int? DatabaseTransferID);

    /// <summary>
    /// Retrieves the collection of conversions associated with the specified database transfer field.
    /// </summary>
    /// <param name="DatabaseTransferFieldID">The unique identifier of the database transfer field for which to retrieve conversions.</param>
    /// <returns>A task representing the asynchronous operation. The task result contains a collection of TransferConversion
    /// objects for the specified field.</returns>
    Task<DBResult<IEnumerable<TransferConversion>>> GetDatabaseTransferFieldConversionAsync(int DatabaseTransferFieldID);

    /// <summary>
    /// Asynchronously retrieves setting records that match the specified identifier or name.
    /// </summary>
    /// <param name="ID">The unique identifier of the setting to retrieve.</param>
    /// <param name="Name">The name of the setting to retrieve.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a DBResult object with an enumerable
    /// collection of setting records.</returns>
    Task<DBResult<IEnumerable<Setting>>> GetSettingAsync(int? ID, string Name);

    /// <summary>
    /// Edit a specific setting.
    /// </summary>
    /// <param name="setting">The setting to be updated. </param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a DBResult object with the number of records
    /// affected.</returns>
    Task<DBResult<int>> UpdateSettingAsync(Setting setting);

    /// <summary>
    /// Instert a new setting to database.
    /// </summary>
    /// <param name="setting">Setting class.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a DBResult object with the number of records
    /// affected (1 if the insertion successfull).</returns>
    Task<DBResult<int>> AddSettingAsync(Setting setting);
}
