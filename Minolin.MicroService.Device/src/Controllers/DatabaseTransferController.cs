/*
 * Manages stored database-transfer configurations over HTTP, and also browses a SQL Server
 * target's databases, tables and columns. Stored rows from
 * DeviceManagementBackgroundService.Storage are mapped into DatabaseTransferModel objects at three
 * levels: the transfer, its field mappings, and each field's conversion list. The PUT endpoint
 * writes those same three levels back, and the DELETE endpoint removes them in order: conversions,
 * then fields, then the transfer. A static default configuration is cached by LoadDefault, which
 * runs from the static constructor and again after a PUT that touches the cached ID. The lookup
 * endpoints build a throwaway model from request values, open a SqlConnection through
 * CreateConnectionString and query the server's catalog.
 */
using Microsoft.AspNetCore.Http;
using Minolin.MicroService.Device.DataManagement.DataBase;
using Minolin.MicroService.Device.DataManagement.DataBase.Model;
using Minolin.MicroService.Device.Definitions;
using Minolin.MicroService.Device.Models;
using Minolin.MicroService.ServiceModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using HttpGetAttribute = Minolin.MicroService.ServiceModel.HttpGetAttribute;

namespace Minolin.MicroService.Device.Controllers
{
    /// <summary>
    /// Every endpoint sits under the "databasetransfer" route; the attribute on each method adds
    /// its verb and, for the lookup endpoints, a sub-path and content type.
    /// </summary>
    [Controller("databasetransfer")]
    public class DatabaseTransferController
    {
        /// <summary>
        /// Kept from the constructor; the storage calls in this class all go through the static
        /// DeviceManagementBackgroundService.Storage.
        /// </summary>
        private readonly DeviceManagementBackgroundService prvService;
        /// <summary>
        /// Starts as an empty model, so Default never returns null even when storage is unavailable
        /// or holds no transfer.
        /// </summary>
        static DatabaseTransferModel _Default = new DatabaseTransferModel();
        public static DatabaseTransferModel Default
        {
            get
            {
                return _Default;
            }
        }

        /// <summary>
        /// Runs on first use of the type, so Storage must already be set by then; otherwise the
        /// default stays empty until LoadDefault is called again.
        /// </summary>
        static DatabaseTransferController()
        {
            LoadDefault();
        }
        public static void LoadDefault()
        {
            // Reset first, so a failed or empty lookup leaves a blank default rather than the
            // previously cached one.
            _Default = new DatabaseTransferModel();
            int? ID = null;
            if (DeviceManagementBackgroundService.Storage != null)
            {
                // Blocks on the async call with .Result; setting 6, named
                // "DefaultDatabaseTransfer", holds the default transfer's ID as text.
                var resultS = DeviceManagementBackgroundService.Storage.GetSettingAsync(6, "DefaultDatabaseTransfer").Result;
                if (resultS != null
                    && resultS.Result == DBOperationResult.Successfull)
                {
                    var Value = resultS.Output?.FirstOrDefault()?.Value;
                    if (!string.IsNullOrEmpty(Value))
                    {
                        // int.Parse throws on non-numeric text; a missing or empty value leaves ID
                        // null.
                        ID = int.Parse(Value);
                    }
                }
                // With ID still null, the lookup is made with a null ID, and the first row it
                // returns becomes the default.
                var result = DeviceManagementBackgroundService.Storage.GetDatabaseTransferAsync(ID).Result;
                if (result != null
                    && result.Result == DBOperationResult.Successfull)
                {
                    if (result.Output != null)
                    {
                        var database = result.Output.FirstOrDefault();
                        if (database != null)
                        {
                            _Default = new DatabaseTransferModel();
                            _Default.ID = database.ID;
                            _Default.Enabled = database.Enabled;
                            _Default.ServerName = database.ServerName;
                            _Default.IsWindowsAuthentication = database.IsWindowsAuthentication;
                            _Default.UserName = database.UserName;
                            _Default.Password = database.Password;
                            _Default.DatabaseName = database.DatabaseName;
                            _Default.TableName = database.TableName;
                            // Field mappings are fetched by the transfer's ID; the enum-typed
                            // properties are stored as ints and cast back on the next lines.
                            var resultGDTF = DeviceManagementBackgroundService.Storage.GetDatabaseTransferFieldAsync(_Default.ID).Result;
                            if (resultGDTF != null
                                && resultGDTF.Result == DBOperationResult.Successfull)
                            {
                                if (resultGDTF.Output != null)
                                {
                                    _Default.Fields = new List<DatabaseTransferFieldModel>();
                                    foreach (var field in resultGDTF.Output)
                                    {
                                        _Default.Fields.Add(new DatabaseTransferFieldModel() { IfNull = field.IfNull, IsNullable = field.IsNullable, IsUnique = field.IsUnique, DestinationField = field.DestinationField, DestinationFieldType = (SqlDbType?)field.DestinationFieldType, SqlTypeLength = field.SqlTypeLength, FieldName = (AttendanceLogField?)field.FieldName, FillingChar = field.FillingChar, FillingDirection = (FillingDirection?)field.FillingDirection, FixedLength = field.FixedLength, Formatting = field.Formatting, LeftAdditive = field.LeftAdditive, RightAdditive = field.RightAdditive, ID = field.ID, ConstantValue = field.ConstantValue });
                                    }
                                    // A second pass loads the conversions for each field; a field
                                    // without an ID is queried with 0.
                                    foreach (var field in _Default.Fields)
                                    {
                                        var resultGDTFC = DeviceManagementBackgroundService.Storage.GetDatabaseTransferFieldConversionAsync(field.ID ?? 0).Result;
                                        if (resultGDTFC != null
                                            && resultGDTFC.Result == DBOperationResult.Successfull)
                                        {
                                            if (resultGDTFC.Output != null)
                                            {
                                                // The list is replaced only when storage returns
                                                // output; otherwise ConversionModel stays as the
                                                // model constructed it.
                                                field.ConversionModel = new List<ConversionItem>();
                                                foreach (var item in resultGDTFC.Output)
                                                {
                                                    field.ConversionModel.Add(new ConversionItem()
                                                    {
                                                        key = item.Value,
                                                        Value = item.Conversion ?? ""
                                                    });
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // When no setting existed, the chosen row's ID is saved under setting
                            // 6 so later loads resolve the same transfer directly. For example, if
                            // the first row has ID 3, the value "3" is stored, and the next load
                            // parses 3.
                            if (ID == null)
                            {
                                DeviceManagementBackgroundService.Storage.AddSettingAsync(new Setting() { ID = 6, Name = "DefaultDatabaseTransfer", Value = _Default.ID.ToString() }).Wait();

                            }
                        }
                    }
                }
            }
        }
        public DatabaseTransferController(DeviceManagementBackgroundService service)
        {
            prvService = service;
        }
        /// <summary>
        /// Fills the out list with every stored transfer plus its fields and conversions, using the
        /// same null-ID lookup as LoadDefault. The status is always Ok; if storage is missing or
        /// the lookup fails, the list is simply empty.
        /// </summary>
        [HttpGet]
        public IResult GetDatabaseTransferSettings(out List<DatabaseTransferModel> databaseTransfers)
        {
            databaseTransfers = new List<DatabaseTransferModel>();
            if (DeviceManagementBackgroundService.Storage != null)
            {
                var result = DeviceManagementBackgroundService.Storage.GetDatabaseTransferAsync(null).Result;
                if (result != null
                    && result.Result == DBOperationResult.Successfull)
                {
                    if (result.Output != null)
                    {
                        // Declared outside the loop but rebuilt on every iteration, so each added
                        // entry is a distinct instance.
                        DatabaseTransferModel DatabaseTransfer = null;
                        foreach (var database in result.Output)
                        {
                            DatabaseTransfer = new DatabaseTransferModel();
                            DatabaseTransfer.ID = database.ID;
                            // Unlike LoadDefault, this mapping also copies Name.
                            DatabaseTransfer.Name = database.Name;
                            DatabaseTransfer.Enabled = database.Enabled;
                            DatabaseTransfer.ServerName = database.ServerName;
                            DatabaseTransfer.IsWindowsAuthentication = database.IsWindowsAuthentication;
                            DatabaseTransfer.UserName = database.UserName;
                            DatabaseTransfer.Password = database.Password;
                            DatabaseTransfer.DatabaseName = database.DatabaseName;
                            DatabaseTransfer.TableName = database.TableName;
                            var resultGDTF = DeviceManagementBackgroundService.Storage.GetDatabaseTransferFieldAsync(DatabaseTransfer.ID).Result;
                            if (resultGDTF != null
                                && resultGDTF.Result == DBOperationResult.Successfull)
                            {
                                if (resultGDTF.Output != null)
                                {
                                    DatabaseTransfer.Fields = new List<DatabaseTransferFieldModel>();
                                    foreach (var field in resultGDTF.Output)
                                    {
                                        DatabaseTransfer.Fields.Add(new DatabaseTransferFieldModel() { IfNull = field.IfNull, IsNullable = field.IsNullable, IsUnique = field.IsUnique, DestinationField = field.DestinationField, DestinationFieldType = (SqlDbType?)field.DestinationFieldType, SqlTypeLength = field.SqlTypeLength, FieldName = (AttendanceLogField?)field.FieldName, FillingChar = field.FillingChar, FillingDirection = (FillingDirection?)field.FillingDirection, FixedLength = field.FixedLength, Formatting = field.Formatting, LeftAdditive = field.LeftAdditive, RightAdditive = field.RightAdditive, ID = field.ID, ConstantValue = field.ConstantValue });
                                    }
                                    foreach (var field in DatabaseTransfer.Fields)
                                    {
                                        // As in LoadDefault, a field with no ID is queried for
                                        // conversions with 0.
                                        var resultGDTFC = DeviceManagementBackgroundService.Storage.GetDatabaseTransferFieldConversionAsync(field.ID ?? 0).Result;
                                        if (resultGDTFC != null
                                            && resultGDTFC.Result == DBOperationResult.Successfull)
                                        {
                                            if (resultGDTFC.Output != null)
                                            {
                                                field.ConversionModel = new List<ConversionItem>();
                                                foreach (var item in resultGDTFC.Output)
                                                {
                                                    field.ConversionModel.Add(new ConversionItem() { key = item.Value, Value = item.Conversion ?? "" });
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // The transfer is added even when its fields or conversions failed to
                            // load; in that case Fields keeps the model's initial value.
                            databaseTransfers.Add(DatabaseTransfer);
                        }
                    }
                }
            }
            return Results.Ok();
        }
        /// <summary>
        /// Upserts the transfer, then synchronises its field mappings and their conversions with
        /// the request. The status is Ok whatever the storage outcome.
        /// </summary>
        [HttpPut]
        public async Task<IResult> SetDatabaseTransferSettings(DatabaseTransferModel databaseTransfer)
        {
            if (databaseTransfer != null
                && DeviceManagementBackgroundService.Storage != null)
            {
                // A null incoming ID maps to 0, and 0 is what selects AddDatabaseTransferAsync on
                // the next line.
                DatabaseTransfer table = new DatabaseTransfer() { Enabled = databaseTransfer.Enabled, Name = databaseTransfer.Name, DatabaseName = databaseTransfer.DatabaseName, ID = databaseTransfer.ID ?? 0, IsWindowsAuthentication = databaseTransfer.IsWindowsAuthentication, Password = databaseTransfer.Password, UserName = databaseTransfer.UserName, ServerName = databaseTransfer.ServerName, TableName = databaseTransfer.TableName, };
                var result = table.ID == 0 ? await DeviceManagementBackgroundService.Storage!.AddDatabaseTransferAsync(table) : await DeviceManagementBackgroundService.Storage!.EditDatabaseTransferAsync(table);
                if (result != null
                    && result.Result == DBOperationResult.Successfull)
                {
                    // Fields are synchronised only when storage returned a nonzero Output and the
                    // transfer is not 1 or 2. For those two IDs the header edit is saved but their
                    // stored fields are left as they are.
                    if (result.Output != default
                        && databaseTransfer.ID != 1
                        && databaseTransfer.ID != 2)
                    {
                        // Snapshot of the field IDs stored before this request. Each incoming
                        // field that carries an ID is struck off, and the rest are deleted
                        // afterwards. For example, stored fields 5, 7 and 9 with incoming IDs 5
                        // and 9 leave 7 to delete.
                        List<int>? existIDs = null;
                        // A new transfer has no stored fields yet, so existIDs stays null and
                        // nothing is deleted later.
                        if (table.ID > 0)
                        {
                            var gfeResult = await DeviceManagementBackgroundService.Storage!.GetDatabaseTransferFieldAsync(table.ID);
                            if (gfeResult != null
                                && gfeResult.Result == DBOperationResult.Successfull)
                            {
                                existIDs = gfeResult.Output?.Select(n => n.ID).ToList();
                            }
                        }
                        if (table.ID == 0)
                        {
                            // A newly added transfer takes its ID from the Add output before any
                            // field references it through DatabaseTransferID.
                            table.ID = result.Output;
                        }
                        if (databaseTransfer.Fields != null)
                        {
                            foreach (var Field in databaseTransfer.Fields)
                            {
                                DatabaseTransferField dataBase = new DatabaseTransferField()
                                {
                                    ID = Field.ID ?? 0,
                                    DatabaseTransferID = table.ID,
                                    FieldName = (int?)Field.FieldName,
                                    FillingDirection = (int?)Field.FillingDirection,
                                    FillingChar = Field.FillingChar,
                                    FixedLength = Field.FixedLength,
                                    Formatting = Field.Formatting,
                                    LeftAdditive = Field.LeftAdditive,
                                    RightAdditive = Field.RightAdditive,
                                    DestinationField = Field.DestinationField,
                                    SqlTypeLength = Field.SqlTypeLength,
                                    IfNull = Field.IfNull,
                                    IsNullable = Field.IsNullable,
                                    IsUnique = Field.IsUnique,
                                    DestinationFieldType = (int?)Field.DestinationFieldType,
                                    ConstantValue = Field.ConstantValue
                                };
                                // A field with an ID is edited and kept off the deletion list; a
                                // field without one is inserted.
                                if (Field.ID != null)
                                {
                                    if(existIDs!=null)
                                    existIDs.Remove(Field.ID.Value);
                                    result = await DeviceManagementBackgroundService.Storage!.EditDatabaseTransferFieldAsync(dataBase);
                                }
                                else
                                {
                                    result = await DeviceManagementBackgroundService.Storage!.AddDatabaseTransferFieldAsync(dataBase);
                                    // Always true here, because Field.ID was null; the Add output
                                    // becomes the field's ID so its conversions link to the new
                                    // row.
                                    if (dataBase.ID == 0)
                                    {
                                        dataBase.ID = result.Output;
                                    }
                                }
                                // A null ConversionModel leaves stored conversions untouched. A
                                // non-null list, even an empty one, replaces them for an existing
                                // field, so an empty list clears them.
                                if (Field.ConversionModel != null)
                                {
                                    if (Field.ID != null)
                                    {
                                        // The field's ID goes in the first argument and null in
                                        // the second, so only this field's conversions are removed
                                        // before the new list is added.
                                        await DeviceManagementBackgroundService.Storage!.DeleteDatabaseTransferFieldConversionAsync(dataBase.ID, null);
                                    }
                                    // Each item is stored with key as Value and Value as
                                    // Conversion, the reverse of the mapping used when loading.
                                    foreach (var item in Field.ConversionModel)
                                    {
                                        await DeviceManagementBackgroundService.Storage!.AddDatabaseTransferFieldConversionAsync(new TransferConversion()
                                        {
                                            DatabaseTransferFieldID = dataBase.ID,
                                            Conversion = item.Value,
                                            Value = item.key
                                        });
                                    }
                                }
                            }
                        }
                        // For each field no longer in the request, its conversions are deleted
                        // first, and the field row is deleted only if that succeeds. A failed
                        // conversion delete therefore keeps the field.
                        if (existIDs != null)
                        {
                            foreach (var id in existIDs)
                            {
                                var resultDDTF = await DeviceManagementBackgroundService.Storage.DeleteDatabaseTransferFieldConversionAsync(id, null);
                                if (resultDDTF.Result == DBOperationResult.Successfull)
                                {
                                    resultDDTF = await DeviceManagementBackgroundService.Storage.DeleteDatabaseTransferFieldAsync(null, id);
                                }
                            }
                        }
                    }
                }
                // Reloads the cache when the edited transfer is the current default. This also
                // happens when both IDs are null, for example a new transfer posted while no
                // default is loaded.
                if (_Default.ID == databaseTransfer.ID)
                {
                    LoadDefault();
                }
            }
            return Results.Ok();
        }
        /// <summary>
        /// Deletes a transfer and its dependent rows in order: conversions, then fields, then the
        /// transfer itself.
        /// </summary>
        [HttpDelete]
        public async Task<IResult> DeleteDatabaseTransferSettings(int? ID)
        {
            DBResult<int> IsDelete = null;
            if (ID != null
                && DeviceManagementBackgroundService.Storage != null)
            {
                // Transfers 1 and 2 are refused outright with "Undeletable resource".
                if (ID != 1 && ID != 2)
                {
                    // Here the transfer ID goes in the second argument to remove all of its
                    // conversions, and then in the first argument of the field delete to remove
                    // all of its fields.
                    var result = await DeviceManagementBackgroundService.Storage.DeleteDatabaseTransferFieldConversionAsync(null, ID);
                    if (result.Result == DBOperationResult.Successfull)
                    {
                        result = await DeviceManagementBackgroundService.Storage.DeleteDatabaseTransferFieldAsync(ID.Value, null);
                        // A positive count means fields were removed, so the transfer row is
                        // deleted next.
                        if (result.Result == DBOperationResult.Successfull
                            && result.Output > 0)
                        {
                            IsDelete = await DeviceManagementBackgroundService.Storage.DeleteDatabaseTransferAsync(ID.Value);
                        }
                        else
                        {
                            // If no field rows were removed, the transfer is deleted only when a
                            // check confirms none remain, as for a transfer that never had
                            // mappings.
                            var IsExist = await DeviceManagementBackgroundService.Storage.IsDatabaseTransferFieldExistAsync(ID.Value, null);
                            if (IsExist.Result == DBOperationResult.Successfull
                                && IsExist.Output == false)
                            {
                                IsDelete = await DeviceManagementBackgroundService.Storage.DeleteDatabaseTransferAsync(ID.Value);
                            }
                        }
                    }
                }
                else
                    return Results.UnprocessableEntity("Undeletable resource");
            }
            // Ok only when the transfer delete reported success with a positive count. A null ID,
            // missing storage or any failed step leaves IsDelete null or failing, and the result
            // is UnprocessableEntity.
            return IsDelete?.Result == DBOperationResult.Successfull
                && IsDelete?.Output > 0 ? Results.Ok() : Results.UnprocessableEntity("con not delete resource");
        }
        /// <summary>
        /// Opens and immediately closes a connection built from the posted model; any exception
        /// from Open is returned through ToUnprocessable instead of Ok.
        /// </summary>
        [HttpGet("checkconnection", "application/json")]
        public IResult CheckConnection(DatabaseTransferModel model)
        {
            SqlConnection connect = new(model.CreateConnectionString(false));
            try
            {
                connect.Open();
            }
            catch (Exception ex)
            {
                return ex.ToUnprocessable();
            }
            connect.Close();
            return Results.Ok();
        }
        /// <summary>
        /// Fills the out list with the target table's columns as field models carrying only the
        /// destination name, type and nullability.
        /// </summary>
        [HttpGet("columns", "application/json")]
        public IResult GetTableColumns(string ServerName, bool IsWindowsAuthentication, string UserName, string Password, string databaseName, string tableName, out List<DatabaseTransferFieldModel> columns)
        {
            columns = null;
            DatabaseTransferModel model = new DatabaseTransferModel() { ServerName = ServerName, IsWindowsAuthentication = IsWindowsAuthentication, UserName = UserName, Password = Password, DatabaseName = databaseName, TableName = tableName };
            SqlConnection connect = new(model.CreateConnectionString(false));
            try
            {
                connect.Open();
            }
            catch (Exception ex)
            {
                return ex.ToUnprocessable();
            }
            // Matches the table by its "schema.table" form, for example "dbo.Logs", which is the
            // same form GetTableList returns.
            SqlCommand command = new SqlCommand(@"SELECT  COLUMN_NAME AS [Name], DATA_TYPE AS [Type], CAST(CASE WHEN IS_NULLABLE = 'YES' THEN 1 ELSE 0 END AS BIT) AS Nullable FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_SCHEMA + N'.' + TABLE_NAME = @TableName", connect);
            // The name is sent as a parameter of up to 100 characters instead of being spliced
            // into the SQL text.
            var paramTableName = command.Parameters.Add("@TableName", SqlDbType.NVarChar, 100);
            paramTableName.Value = model.TableName;
            try
            {
                SqlDataReader? reader = command.ExecuteReader();
                columns = new List<DatabaseTransferFieldModel>();
                while (reader.Read())
                {

                    // DATA_TYPE is parsed case-insensitively into SqlDbType, so "int" becomes Int
                    // and "nvarchar" becomes NVarChar. A type with no matching member, such as
                    // "numeric", gives a null DestinationFieldType.
                    columns.Add(new DatabaseTransferFieldModel() { DestinationField = reader.GetString(0), DestinationFieldType = Enum.TryParse<SqlDbType>(reader.GetString(1), true, out var type) ? type : null, IsNullable = reader.GetBoolean(2) });
                }
                reader.Close();
            }
            catch (Exception ex)
            {
                return ex.ToUnprocessable();
            }
            finally
            {
                connect.Close();
            }
            return Results.Ok();
        }
        /// <summary>
        /// Lists the target database's tables as "schema.table" strings through the out parameter.
        /// </summary>
        [HttpGet("tables", "application/json")]
        public IResult GetTableList(string? ServerName, bool IsWindowsAuthentication, string? UserName, string? Password, string? databaseName, out List<string> tables)
        {
            DatabaseTransferModel model = new DatabaseTransferModel() { ServerName = ServerName, IsWindowsAuthentication = IsWindowsAuthentication, UserName = UserName, Password = Password, DatabaseName = databaseName };
            tables = null;
            SqlConnection connect = new(model.CreateConnectionString(false));
            try
            {
                connect.Open();
            }
            catch (Exception ex)
            {
                return ex.ToUnprocessable();
            }
            // Only base tables are listed, so views are excluded.
            SqlCommand command = new SqlCommand(@"SELECT TABLE_SCHEMA + N'.' + TABLE_NAME AS [Name] FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE=N'BASE TABLE'", connect);
            try
            {

                SqlDataReader? reader = command.ExecuteReader();
                tables = new List<string>();
                while (reader.Read())
                {
                    tables.Add((string)reader[0]);
                }
                reader.Close();
            }
            catch (Exception ex)
            {
                return ex.ToUnprocessable();
            }
            finally
            {
                connect.Close();
            }
            return Results.Ok();
        }
        /// <summary>
        /// Lists the databases on the server named in the request through the out parameter.
        /// </summary>
        [HttpGet("databases", "application/json")]
        public IResult GetDatabaseList(string? ServerName, bool IsWindowsAuthentication, string? UserName, string? Password, out List<string> databases)
        {
            databases = null;
            DatabaseTransferModel model = new DatabaseTransferModel() { ServerName = ServerName, IsWindowsAuthentication = IsWindowsAuthentication, UserName = UserName, Password = Password };
            // This is the only call that passes true to CreateConnectionString; the others pass
            // false.
            SqlConnection connect = new(model.CreateConnectionString(true));
            try
            {
                connect.Open();
            }
            catch (Exception ex)
            {
                return ex.ToUnprocessable();
            }
            // Runs the sp_databases stored procedure and reads its DATABASE_NAME column from each
            // row.
            SqlCommand command = new SqlCommand(@"sp_databases", connect);
            command.CommandType = CommandType.StoredProcedure;
            try
            {
                using (SqlDataReader? reader = command.ExecuteReader())
                {
                    databases = new List<string>();
                    while (reader.Read())
                    {
                        var db = reader["DATABASE_NAME"].ToString();
                        if (db != null)
                            databases.Add(db);
                    }
                }
            }
            catch (Exception ex)
            {
                return ex.ToUnprocessable();
            }
            finally
            {
                connect.Close();
            }
            return Results.Ok();
        }
    }
}
