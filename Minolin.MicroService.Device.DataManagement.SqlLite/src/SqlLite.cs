/*
 * Stores and reads device, file-export, database-transfer and setting records in a SQLite file by
 * running SQL scripts embedded in the assembly. A static constructor loads each embedded .sql
 * resource into a shared dictionary keyed by the script's base name. Each data method calls one of
 * four private runners, which find the script by the calling member's name plus an optional
 * overload number. The runners share one lazily opened connection per instance, an optional
 * transaction and a queue of readers left open by list results; a delegate from the data method
 * supplies a value for each parameter name the script declares. Errors met while running a script
 * come back as a numeric Result code rather than as exceptions, while CreateDatabase and
 * CreateTable prepare the file and tables on connections of their own.
 */
using Microsoft.Data.Sqlite;
using Minolin.MicroService.Device.DataManagement.DataBase;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace Minolin.MicroService.Device.DataManagement.SqlLite
{
    using Device = global::Minolin.MicroService.Device.DataManagement.DataBase.Device;

    /// <summary>
    /// کلاس ارتباط به پایگاه داده
    /// </summary>
    [PlugIn("SqLite", "SqLiteDescription")]
    public class SqlLite : IStorageData
    {
        /// <summary>
        /// Shared by every instance: the static constructor points it at Devices.db in the
        /// application base directory and Configuration replaces it. prvConnection reads it only
        /// once, when an instance first creates that connection, so a later change does not reach
        /// it; CreateDatabase and CreateTable read it on every call.
        /// </summary>
        private static string PrivateConnectionString;
        /// <summary>
        /// Maps a script key, the embedded resource name without its namespace prefix and ".sql"
        /// extension, to the parsed Query; it is filled in the static constructor and only read
        /// afterwards.
        /// </summary>
        private static Dictionary<string, Query> PrivateQueries;

        /// <summary>
        /// One connection per instance, created and opened by the first runner call and reused by
        /// every later one; the runners never close it.
        /// </summary>
        private SqliteConnection prvConnection;
        /// <summary>
        /// Each command gets this value as its Transaction, null included; a missing script, or a
        /// failure in the list, row or scalar runner, rolls it back and clears it.
        /// </summary>
        private SqliteTransaction prvTransaction;
        /// <summary>
        /// Read only while the connection is being opened; since the connection then stays open,
        /// setting it later has no effect on an instance that has already run a command.
        /// </summary>
        private bool prvStartByTransaction;
        /// <summary>
        /// Created on first use by RunCommand; the row and scalar runners do not add to it, but
        /// their failure paths also close every reader in it that is still open.
        /// </summary>
        private ConcurrentQueue<IDataReader> prvQueueReader;

        /// <summary>
        /// A static constructor runs once, before the first instance is made or a static member is
        /// used, so the default connection string and the script table exist before any runner
        /// looks them up.
        /// </summary>
        static SqlLite()
        {
            // The base directory is joined without adding a separator, e.g. a base of "/app/"
            // gives "Data Source=/app/Devices.db".
            PrivateConnectionString = "Data Source=" + AppDomain.CurrentDomain.BaseDirectory + "Devices.db";
            var assembly = Assembly.GetExecutingAssembly();
            // Names are matched lower-cased, so both ".SQL" and ".sql" endings qualify, but the
            // key taken later keeps the name's original case.
            var resourceFiles = assembly.GetManifestResourceNames()
            .Where(n => n.ToLower().EndsWith(".sql")).ToArray();
            // The default string comparer is case-sensitive, so a runner's member name must match
            // the key's case exactly.
            PrivateQueries = new Dictionary<string, Query>();
            // Each qualifying resource adds at most one entry.
            foreach (var file in resourceFiles)
            {
                byte[] fileBytes = null;
                using (var stream = assembly.GetManifestResourceStream(file))
                {
                    // A null stream leaves fileBytes null, so that resource is skipped below.
                    if (stream != null)
                    {
                        // The whole resource is read into one array sized from the stream length.
                        fileBytes = new byte[stream.Length];
                        stream.Read(fileBytes, 0, (int)stream.Length);
                    }
                }
                if (fileBytes != null)
                {
                    // The full script text, decoded as UTF-8, is handed to the Query constructor.
                    var script = Encoding.UTF8.GetString(fileBytes);
                    // Searches backwards, starting at the character just before ".sql", for the
                    // previous dot. Example: "NS.Q.sql" (length 8) starts at 3 and finds index 2,
                    // so the key is Substring(3, 8 - 7) = "Q"; a name with no earlier dot gives
                    // index -1, and the key is the whole name minus ".sql".
                    int index = file.LastIndexOf('.', file.Length - 5);
                    try
                    {
                        // A duplicate key, or any exception from the Query constructor, is
                        // swallowed, so the first script with a given key wins and a rejected one
                        // is simply absent; a runner asked for an absent key reports 0x10002.
                        PrivateQueries.Add(file.Substring(index + 1, file.Length - (index + 5)), new(script));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Reports through IsNullable whether the runtime type of value is a constructed
        /// Nullable&lt;&gt;; in that case it returns the inner Value when HasValue reads true and
        /// null otherwise. Any other value, null included, comes back unchanged with IsNullable
        /// false.
        /// </summary>
        private static object ChangeType(object value, out bool IsNullable)
        {
            var typeIn = value?.GetType();
            // IsAssignableFrom between two open generic definitions holds here when the definition
            // is Nullable<> itself.
            if (typeIn?.IsGenericType == true && (typeIn?.GetGenericTypeDefinition()?.IsAssignableFrom(typeof(Nullable<>)) ?? false))
            {
                IsNullable = true;
                if ((bool?)(typeIn?.GetProperty("HasValue")?.GetValue(value)) == true)
                {
                    return typeIn?.GetProperty("Value")?.GetValue(value);
                }
                return null;
            }
            IsNullable = false;
            return value;
        }

        /// <summary>
        /// Converts a value read from SQLite to the CLR type the scalar runner asks for. For
        /// Nullable&lt;U&gt; a null stays null and anything else is converted to U; for other types
        /// a non-null value is converted, and a null gives the zero value of a value type or null
        /// for a reference type. Conversion errors, such as an Int64 too large for int, throw and
        /// are caught by the caller's try.
        /// </summary>
        private static object ChangeType(object value, Type type)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition().IsAssignableFrom(typeof(Nullable<>)))
            {
                // The target becomes the underlying type, e.g. int? becomes int, because
                // Convert.ChangeType needs a plain type; a boxed int then serves as the int?
                // result.
                type = type.GetGenericArguments().First();

                if (value != null)
                {
                    // SQLite hands integers back as Int64, so a stored 7 arrives as 7L and leaves
                    // as a boxed int 7.
                    return Convert.ChangeType(value, type);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                if (value != null)
                {
                    return Convert.ChangeType(value, type);
                }
                else if (type.IsValueType)
                {
                    // The zero value (0 for int, false for bool) is needed because the caller's
                    // (T) cast cannot unbox null into a non-nullable value type.
                    return Activator.CreateInstance(type);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// فراخوانی یک متد برای داده های خطی
        /// </summary>
        /// <typeparam name="T">کلاس خروجی نتایج اجرای دستور</typeparam>
        /// <param name="parameters">توابعی برای تزریق مقدار پارامتر به دستور</param>
        /// <param name="name">نام رکورد درخواست شده یا همان نام دستور</param>
        /// <returns>نتایج اجرای دستور</returns>
        private async Task<DBResult<IEnumerable<T>>> RunCommand<T>(Func<string, object> parameters = null, int? over = null, [CallerMemberName] string name = "") where T : class, new()
        {
            // Runs the script keyed by the calling member's name and returns a lazy sequence of T
            // read through a reader that stays open after this method returns. The connection is
            // created from the connection string current at this moment and kept for every later
            // call on this instance.
            if (prvConnection == null)
            {
                prvConnection = new(PrivateConnectionString);
            }

            // Opening errors are swallowed; the command then runs on a closed connection, throws
            // inside the try below, and the call returns 0x10001.
            if (prvConnection.State != ConnectionState.Open)
            {
                try
                {
                    await prvConnection.OpenAsync();
                    // A transaction is begun only here, when the connection is being opened. After
                    // a rollback clears prvTransaction, the still-open connection skips this
                    // branch, so later commands on this instance run without a transaction.
                    if (prvStartByTransaction)
                    {
                        if (prvTransaction == null)
                        {
                            prvTransaction = prvConnection.BeginTransaction();
                        }
                    }
                }
                catch
                {
                }
            }

            try
            {
                // Selects an overload's script: name "GetDevicesAsync" with over 2 becomes
                // "GetDevicesAsync(2)". Because name comes from CallerMemberName, renaming a
                // public data method breaks its link to the embedded script.
                if (over != null) name = $"{name}({over})";
                // A name with no script runs nothing and falls through to the 0x10002 result
                // below.
                if (PrivateQueries?.ContainsKey(name) ?? false)
                {
                    var query = PrivateQueries[name];
                    SqliteCommand command = new SqliteCommand(query.Command, prvConnection);
                    // With a null prvTransaction the command runs outside any transaction.
                    command.Transaction = prvTransaction;
                    // With no delegate no parameters are bound at all. With one, each parameter
                    // the script declares is asked for by name, and a name the delegate does not
                    // know gets null, which is bound as SQL NULL.
                    if (parameters != null)
                    {
                        foreach (var Parameter in query.Parameters)
                        {
                            SqliteParameter sqlParameter = new SqliteParameter();
                            // The bound name carries the @ prefix, e.g. declared parameter ID is
                            // bound as @ID.
                            sqlParameter.ParameterName = "@" + Parameter.Name;
                            object value = parameters(Parameter.Name);
                            // Type and optional size come from the script's parameter declaration,
                            // not from the runtime value.
                            sqlParameter.SqliteType = Parameter.Type;
                            if (Parameter.Length != null)
                            {
                                sqlParameter.Size = Parameter.Length.Value;
                            }
                            // SQL NULL is passed as DBNull.Value; this is also how a null id, such
                            // as in GetFileExportAsync(null), reaches the script.
                            if (value == null)
                            {
                                sqlParameter.Value = DBNull.Value;
                            }
                            else
                            {
                                sqlParameter.Value = value;
                            }
                            command.Parameters.Add(sqlParameter);
                        }
                    }

                    // The reader is neither closed nor disposed here; the returned sequence reads
                    // from it and the queue below tracks it.
                    var reader = await command.ExecuteReaderAsync();
                    if (prvQueueReader == null)
                    {
                        prvQueueReader = new();
                    }
                    // Readers handed out as lazy results are kept in a queue so that a later
                    // failing command can close any still open on this connection; those already
                    // closed at its head are dropped.
                    while (prvQueueReader.TryPeek(out var old) && old.IsClosed) prvQueueReader.TryDequeue(out _);
                    prvQueueReader.Enqueue(reader);

                    // Only Output is set on success; Result is left as DBResult initializes it.
                    return new DBResult<IEnumerable<T>>() { Output = new SQLEnumerable<T>(reader) };
                }
                // A missing script rolls back the whole pending transaction, not only this call's
                // work, and returns 0x10002 with no output.
                prvTransaction?.Rollback();
                prvTransaction = null;
                return new DBResult<IEnumerable<T>>() { Result = 0x10002, Output = null };
            }
            catch
            {
                // On any failure, every queued reader that is still open is closed, the
                // transaction is rolled back and dropped, and 0x10001 is returned. Closed readers
                // leave the queue when the next list is read.
                if (prvQueueReader != null)
                {
                    // Closing readers also cuts short any sequence returned by an earlier list
                    // query that the caller has not finished reading.
                    foreach (var r in prvQueueReader)
                    {
                        if (!r.IsClosed)
                        {
                            r.Close();
                        }
                    }
                }
                prvTransaction?.Rollback();
                prvTransaction = null;
                return new DBResult<IEnumerable<T>>() { Result = 0x10001, Output = null };
            }
        }

        private async Task<DBResult<T>> RunCommandRow<T>(Func<string, object> parameters = null, int? over = null, [CallerMemberName] string name = "") where T : class, new()
        {
            // Runs the keyed script and maps at most its first row to a T; connection, lookup and
            // parameter binding work as in RunCommand, but the reader is disposed before returning
            // instead of being queued.
            if (prvConnection == null)
            {
                prvConnection = new(PrivateConnectionString);
            }

            if (prvConnection.State != ConnectionState.Open)
            {
                try
                {
                    await prvConnection.OpenAsync();
                    if (prvStartByTransaction)
                    {
                        if (prvTransaction == null)
                        {
                            prvTransaction = prvConnection.BeginTransaction();
                        }
                    }
                }
                catch
                {
                }
            }

            try
            {
                if (over != null) name = $"{name}({over})";
                if (PrivateQueries?.ContainsKey(name) ?? false)
                {
                    var query = PrivateQueries[name];
                    SqliteCommand command = new SqliteCommand(query.Command, prvConnection);
                    command.Transaction = prvTransaction;
                    if (parameters != null)
                    {
                        foreach (var Parameter in query.Parameters)
                        {
                            SqliteParameter sqlParameter = new SqliteParameter();
                            sqlParameter.ParameterName = "@" + Parameter.Name;
                            object value = parameters(Parameter.Name);
                            sqlParameter.SqliteType = Parameter.Type;
                            if (Parameter.Length != null)
                            {
                                sqlParameter.Size = Parameter.Length.Value;
                            }
                            if (value == null)
                            {
                                sqlParameter.Value = DBNull.Value;
                            }
                            else
                            {
                                sqlParameter.Value = value;
                            }
                            command.Parameters.Add(sqlParameter);
                        }
                    }

                    // SingleRow tells the provider only one row is needed; the using declaration
                    // disposes the reader however the method leaves.
                    using var reader = await command.ExecuteReaderAsync(CommandBehavior.SingleRow);
                    DBResult<T> Result = new DBResult<T>();
                    // With no row, Output keeps its initial value and Result is not set, so a
                    // missing record is not reported through Result.
                    if (await reader.ReadAsync())
                    {
                        // ConvertRow<T> builds the T from the reader's current row.
                        Result.Output = new ConvertRow<T>(reader).Value();
                    }
                    // Closed explicitly before returning; the using then disposes the already
                    // closed reader.
                    reader.Close();

                    return Result;
                }
                prvTransaction?.Rollback();
                prvTransaction = null;
                // Output is default, which is null for the class T.
                return new DBResult<T>() { Result = 0x10002, Output = default };
            }
            catch
            {
                // This call's own reader is already disposed by the using; the loop closes readers
                // left open by earlier list queries.
                if (prvQueueReader != null)
                {
                    foreach (var r in prvQueueReader)
                    {
                        if (!r.IsClosed)
                        {
                            r.Close();
                        }
                    }
                }
                prvTransaction?.Rollback();
                prvTransaction = null;
                return new DBResult<T>() { Result = 0x10001, Output = default };
            }
        }

        /// <summary>
        /// فراخوانی دستوری که خروجی ندارد
        /// </summary>
        /// <param name="parameters">توابعی برای تزریق مقدار پارامتر به دستور</param>
        private async Task<DBResult<int>> RunCommandNone(Func<string, object> parameters = null, int? over = null, [CallerMemberName] string name = "")
        {
            // Runs the keyed script for its effect only, with connection, lookup and binding as in
            // RunCommand. Its codes differ from the other runners: 1 for an unknown key and 2 for
            // any exception.
            if (prvConnection == null)
            {
                prvConnection = new(PrivateConnectionString);
            }

            if (prvConnection.State != ConnectionState.Open)
            {
                try
                {
                    await prvConnection.OpenAsync();
                    if (prvStartByTransaction)
                    {
                        if (prvTransaction == null)
                        {
                            prvTransaction = prvConnection.BeginTransaction();
                        }
                    }
                }
                catch
                {
                }
            }

            try
            {
                if (over != null) name = $"{name}({over})";
                if (PrivateQueries?.ContainsKey(name) ?? false)
                {
                    var query = PrivateQueries[name];
                    SqliteCommand command = new SqliteCommand(query.Command, prvConnection);
                    command.Transaction = prvTransaction;
                    if (parameters != null)
                    {
                        foreach (var Parameter in query.Parameters)
                        {
                            SqliteParameter sqlParameter = new SqliteParameter();
                            sqlParameter.ParameterName = "@" + Parameter.Name;
                            object value = parameters(Parameter.Name);
                            sqlParameter.SqliteType = Parameter.Type;
                            if (Parameter.Length != null)
                            {
                                sqlParameter.Size = Parameter.Length.Value;
                            }
                            if (value == null)
                            {
                                sqlParameter.Value = DBNull.Value;
                            }
                            else
                            {
                                sqlParameter.Value = value;
                            }
                            command.Parameters.Add(sqlParameter);
                        }
                    }

                    // Output carries the count of rows inserted, updated or deleted as SQLite
                    // reports it.
                    var result = await command.ExecuteNonQueryAsync();

                    return new DBResult<int>() { Output = result };
                }
                prvTransaction?.Rollback();
                prvTransaction = null;
                return new DBResult<int>() { Result = 1, Output = 0 };
            }
            catch
            {
                // This catch neither rolls back nor clears prvTransaction and closes no queued
                // readers, so an open transaction stays attached for the next command.
                return new DBResult<int>() { Result = 2, Output = 0 };
            }
        }

        private async Task<DBResult<T>> RunCommandScalar<T>(Func<string, object> parameters = null, int? over = null, [CallerMemberName] string name = "")
        {
            // Runs the keyed script and returns column 0 of its first row converted to T by
            // ChangeType; T is unconstrained so it serves both int ids and bool checks. A missing
            // row and a SQL NULL both give ChangeType(null), e.g. 0 for int or false for bool,
            // which cannot be told apart from a real 0 or false.
            if (prvConnection == null)
            {
                prvConnection = new(PrivateConnectionString);
            }

            if (prvConnection.State != ConnectionState.Open)
            {
                try
                {
                    await prvConnection.OpenAsync();
                    if (prvStartByTransaction)
                    {
                        if (prvTransaction == null)
                        {
                            prvTransaction = prvConnection.BeginTransaction();
                        }
                    }
                }
                catch
                {
                }
            }

            try
            {
                if (over != null) name = $"{name}({over})";
                if (PrivateQueries?.ContainsKey(name) ?? false)
                {
                    var query = PrivateQueries[name];
                    SqliteCommand command = new SqliteCommand(query.Command, prvConnection);
                    command.Transaction = prvTransaction;
                    if (parameters != null)
                    {
                        foreach (var Parameter in query.Parameters)
                        {
                            SqliteParameter sqlParameter = new SqliteParameter();
                            sqlParameter.ParameterName = "@" + Parameter.Name;
                            object value = parameters(Parameter.Name);
                            sqlParameter.SqliteType = Parameter.Type;
                            if (Parameter.Length != null)
                            {
                                sqlParameter.Size = Parameter.Length.Value;
                            }
                            if (value == null)
                            {
                                sqlParameter.Value = DBNull.Value;
                            }
                            else
                            {
                                sqlParameter.Value = value;
                            }
                            command.Parameters.Add(sqlParameter);
                        }
                    }

                    // SingleResult limits the reader to the first result set; the reader is not
                    // queued, and each path below closes it before returning.
                    var reader = await command.ExecuteReaderAsync(CommandBehavior.SingleResult);
                    if (await reader.ReadAsync())
                    {
                        // Reading a NULL would give DBNull.Value, which Convert.ChangeType cannot
                        // turn into a number, so NULL takes the same path as a missing row.
                        if (!reader.IsDBNull(0))
                        {
                            var result = reader.GetValue(0);
                            // Closed before converting, so a conversion exception leaves no open
                            // reader from this call.
                            reader.Close();
                            // Example: 12L in column 0 becomes int 12 for RunCommandScalar<int>.
                            return new DBResult<T>() { Output = (T)ChangeType(result, typeof(T)) };
                        }
                        reader.Close();
                        return new DBResult<T>() { Output = (T)ChangeType(null, typeof(T)) };
                    }
                    reader.Close();
                    return new DBResult<T>() { Output = (T)ChangeType(null, typeof(T)) };
                }
                prvTransaction?.Rollback();
                prvTransaction = null;
                return new DBResult<T>() { Result = 0x10002, Output = default };
            }
            catch
            {
                if (prvQueueReader != null)
                {
                    foreach (var r in prvQueueReader)
                    {
                        if (!r.IsClosed)
                        {
                            r.Close();
                        }
                    }
                }
                prvTransaction?.Rollback();
                prvTransaction = null;
                return new DBResult<T>() { Result = 0x10001, Output = default };
            }
        }

        #region Device

        /// <summary>
        /// ثبت دستگاه جدید
        /// </summary>
        /// <param name="device">اطلاعات دستگاه</param>
        /// <returns>شماره دستگاه جدید</returns>
        public Task<DBResult<int>> AddDeviceAsync(Device device)
        {
            // Maps each declared parameter name to the matching Device property, and any other
            // name to NULL; Output is column 0 of the script's first row as an int. device is used
            // without a null check, so a null device throws when the delegate is first called
            // inside the runner's try and returns 0x10001.
            return RunCommandScalar<int>(parameter =>
            {
                return parameter switch
                {
                    nameof(Device.ID) => device.ID,
                    nameof(Device.Name) => device.Name,
                    nameof(Device.Serial) => device.Serial,
                    nameof(Device.IsEnable) => device.IsEnable,
                    _ => null,
                };
            });
        }

        /// <summary>
        /// تغییر اطلاعات دستگاه
        /// </summary>
        /// <param name="device">اطلاعات دستگاه</param>
        public Task<DBResult<int>> EditDeviceAsync(Device device)
        {
            // Output is the affected-row count; a null device throws in the delegate and, through
            // RunCommandNone, yields Result 2.
            return RunCommandNone(parameter =>
            {
                return parameter switch
                {
                    nameof(Device.ID) => device.ID,
                    nameof(Device.Name) => device.Name,
                    nameof(Device.Serial) => device.Serial,
                    nameof(Device.IsEnable) => device.IsEnable,
                    _ => null,
                };
            });
        }

        /// <summary>
        /// دریافت لیست دستگاه ها
        /// </summary>
        public Task<DBResult<IEnumerable<Device>>> GetDevicesAsync()
        {
            // No delegate, so no parameters are bound. The sequence is read lazily, so a later
            // failing command on this instance closes its reader and ends the sequence early.
            return RunCommand<Device>();
        }

        /// <summary>
        /// دریافت یک دستگاه
        /// </summary>
        public Task<DBResult<Device>> GetDeviceAsync(int ID)
        {
            // The delegate ignores the name, so every parameter the script declares receives ID.
            return RunCommandRow<Device>(n => ID);
        }

        /// <summary>
        /// حذف یک دستگاه
        /// </summary>
        public Task<DBResult<int>> DeleteDevicesAsync(int ID)
        {
            // nameof(ID) is "ID", so only a parameter with that name gets the value; others are
            // bound as NULL.
            return RunCommandNone(n => n switch
            {
                nameof(ID) => ID,
                _ => null,
            });
        }

        /// <summary>
        /// پیکربندی پایگاه داده
        /// </summary>
        /// <param name="ConfigurationInformation">اطلاعات متفاوت بین هر نوع DBMS</param>
        /// <returns>شماره خطا</returns>
        public int Configuration(object ConfigurationInformation)
        {
            // The static string changes for every instance, but a connection already created keeps
            // its old string. A non-string argument throws InvalidCastException to the caller;
            // null is accepted and stored.
            PrivateConnectionString = (string)ConfigurationInformation;

            // Returns 0 without checking the string; a bad one only shows when a connection is
            // made.
            return 0;
        }

        /// <summary>
        /// ایجاد پایگاه داده
        /// </summary>
        /// <returns>شماره خطا</returns>
        public int CreateDatabase()
        {
            // Unless the connection string sets another Mode, opening a Microsoft.Data.Sqlite
            // connection creates the database file when it is missing, so open and close is all
            // that is needed. 1 means the open failed, e.g. an unreachable path.
            try
            {
                SqliteConnection connection = new SqliteConnection(PrivateConnectionString);
                connection.Open();
                connection.Close();
            }
            catch
            {
                return 1;
            }
            return 0;
        }

        public int CreateTable<T>(string Name) where T : class
        {
            // sqlite_master lists schema objects; a row for the name means the table already
            // exists.
            var selectCommand = "SELECT name FROM sqlite_master WHERE type='table' AND name=@name";
            SqliteConnection connection = new SqliteConnection(PrivateConnectionString);
            var select = connection.CreateCommand();
            bool withOpen = false;
            try
            {
                connection.Open();
                withOpen = true;
                select.CommandText = selectCommand;
                // A null Name is bound as NULL, which matches no row, so the code goes on and
                // fails at Name.Replace, returning 1.
                select.Parameters.AddWithValue("@name", (object)Name ?? DBNull.Value);
                select.Connection = connection;
                using (var result = select.ExecuteReader())
                {
                    if (result.Read())
                    {
                        // The SQL = uses SQLite's case-sensitive default collation, so "device"
                        // does not find "Device"; SQLite table names ignore case, though, so the
                        // later CREATE fails and 1 is returned.
                        if (result.GetString(0) == Name)
                        {
                            connection.Close();
                            // An existing table counts as success without comparing its columns
                            // with T.
                            return 0;
                        }
                    }
                }
            }
            catch
            {
                // The connection is closed only if Open succeeded.
                if (withOpen) connection.Close();
                // 2 means the existence check failed, as opposed to 1 for a failed build or
                // CREATE.
                return 2;
            }
            // The second command reuses the connection opened above, which is still open here.
            var Create = connection.CreateCommand();
            try
            {
                // Each public property of T is a candidate column, in the order reflection returns
                // them.
                PropertyInfo[] arrayProperties = typeof(T).GetProperties();
                string columns = string.Empty;
                string foreign = string.Empty;
                foreach (PropertyInfo property in arrayProperties)
                {
                    // A Nullable<> property maps like its underlying type, so int? becomes
                    // INTEGER; only NotNullAttribute adds a NOT NULL clause.
                    Type type = property.PropertyType;
                    if (type.IsGenericType)
                    {
                        if (type.GetGenericTypeDefinition().IsAssignableFrom(typeof(Nullable<>)))
                            type = type.GetGenericArguments()[0];
                    }
                    if (string.IsNullOrEmpty(columns))
                    {
                        // The name is appended before the type is checked.
                        columns += property.Name;
                    }
                    else
                    {
                        columns += "," + property.Name;
                    }
                    // Only exact types match, e.g. List<byte> is not treated as BLOB; DateTime,
                    // TimeSpan and bool are declared INTEGER.
                    if (type == typeof(string))
                    {
                        columns += " TEXT";
                    }
                    else if (type == typeof(sbyte) || type == typeof(short) || type == typeof(int) || type == typeof(long) ||
                        type == typeof(byte) || type == typeof(ushort) || type == typeof(uint) || type == typeof(ulong) ||
                        type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(bool))
                    {
                        columns += " INTEGER";
                    }
                    else if (type == typeof(IEnumerable<byte>) || type == typeof(byte[]))
                    {
                        columns += " BLOB";
                    }
                    else if (type == typeof(double) || type == typeof(float))
                    {
                        columns += " REAL";
                    }
                    else
                    {
                        // For an unsupported type such as decimal, Guid or an enum the name is
                        // already in the list, so the column is still created, only without a
                        // declared type and without key, NOT NULL or foreign key clauses.
                        continue;
                    }

                    // Only the first attribute of each kind counts.
                    var primaryKeyAttribute = property.GetCustomAttributes<PrimaryKeyAttribute>().FirstOrDefault();

                    var foreignKeyAttribute = property.GetCustomAttributes<ForeignKeyAttribute>().FirstOrDefault();

                    var notNullAttribute = property.GetCustomAttributes<NotNullAttribute>().FirstOrDefault();

                    if (primaryKeyAttribute != null)
                    {
                        // SQLite accepts AUTOINCREMENT only on an INTEGER PRIMARY KEY column, so
                        // on a TEXT or REAL key the CREATE fails and 1 is returned.
                        if (primaryKeyAttribute.AutoIncrement)
                        {
                            columns += " PRIMARY KEY AUTOINCREMENT";
                        }
                        else
                        {
                            columns += " PRIMARY KEY";
                        }
                    }
                    // NOT NULL follows any key clause, e.g. "ID INTEGER PRIMARY KEY AUTOINCREMENT"
                    // or "Name TEXT NOT NULL".
                    if (notNullAttribute != null)
                    {
                        columns += " NOT NULL";
                    }

                    // The attribute is used only when both table and column names are non-empty;
                    // each clause begins with a comma so it can follow the column list directly.
                    if (foreignKeyAttribute is not null && !string.IsNullOrEmpty(foreignKeyAttribute.TableName) && !string.IsNullOrEmpty(foreignKeyAttribute.ColumnName))
                    {
                        foreign += $",FOREIGN KEY ({property.Name}) REFERENCES {foreignKeyAttribute.TableName}({foreignKeyAttribute.ColumnName})";
                    }
                }

                // Foreign keys go after all columns because SQLite requires table constraints
                // after the column definitions, e.g. "(ID INTEGER PRIMARY KEY
                // AUTOINCREMENT,DeviceID INTEGER,FOREIGN KEY (DeviceID) REFERENCES Device(ID))".
                if (!string.IsNullOrEmpty(foreign))
                {
                    columns += foreign;
                }

                // Only the table name is quoted, with any embedded double quote doubled; column
                // and referenced names go in as written. If no property produced a column, the
                // list is empty, SQLite rejects "()", and 1 is returned.
                var createCommand = $"Create Table \"{Name.Replace("\"", "\"\"")}\" ({columns})";
                Create.CommandText = createCommand;
                Create.Connection = connection;
                // A syntax error or a name clash here lands in the catch below and returns 1.
                Create.ExecuteNonQuery();
            }
            catch
            {
                if (withOpen) connection.Close();
                return 1;
            }
            if (withOpen)
            {
                connection.Close();
            }
            // 0 here means the table was created.
            return 0;
        }

        #endregion Device

        #region FileExport

        /// <summary>
        /// اضافه کردن اطلاعات پیکربندی خروجی فایل
        /// </summary>
        /// <param name="fileExport">اطلاعات پیکربندی خروجی فایل</param>
        /// <returns>شماره پیکربندی اضافه شده</returns>
        public Task<DBResult<int>> AddFileExportAsync(FileExport fileExport)
        {
            // The ?. operators let a null argument through: every parameter is then bound as NULL
            // and the script still runs. Output is column 0 of the first row as an int.
            return RunCommandScalar<int>(parameter => parameter switch
            {
                nameof(FileExport.IsEncrypted) => fileExport?.IsEncrypted,
                nameof(FileExport.Name) => fileExport?.Name,
                nameof(FileExport.RecordSeparator) => fileExport?.RecordSeparator,
                nameof(FileExport.FieldSeparator) => fileExport?.FieldSeparator,
                _ => null,
            });
        }

        /// <summary>
        /// اضافه کردن ستون به پیکربندی خروجی فایل
        /// </summary>
        /// <param name="fileExportField">اطلاعات ستون</param>
        /// <returns>شماره ستون اضافه شده</returns>
        public Task<DBResult<int>> AddFileExportFieldAsync(FileExportField fileExportField)
        {
            // Same pattern over nine field properties; FileExportID ties the field to its
            // configuration.
            return RunCommandScalar<int>(parameter => parameter switch
            {
                nameof(FileExportField.FieldName) => fileExportField?.FieldName,
                nameof(FileExportField.FileExportID) => fileExportField?.FileExportID,
                nameof(FileExportField.FillingChar) => fileExportField?.FillingChar,
                nameof(FileExportField.FillingDirection) => fileExportField?.FillingDirection,
                nameof(FileExportField.FixedLength) => fileExportField?.FixedLength,
                nameof(FileExportField.Formatting) => fileExportField?.Formatting,
                nameof(FileExportField.LeftAdditive) => fileExportField?.LeftAdditive,
                nameof(FileExportField.RightAdditive) => fileExportField?.RightAdditive,
                nameof(FileExportField.ConstantValue) => fileExportField?.ConstantValue,
                _ => null,
            });
        }

        /// <summary>
        /// اضافه کردن تبدیل به ستون به پیکربندی خروجی فایل
        /// </summary>
        /// <param name="fileExportFieldConversion">اطلاعات تبدیل</param>
        public Task<DBResult<int>> AddFileExportFieldConversionAsync(ExportConversion fileExportFieldConversion)
        {
            // Uses RunCommandNone, so Output is the affected-row count rather than a new id, and a
            // failure gives Result 2 rather than 0x10001.
            return RunCommandNone(parameter => parameter switch
            {
                nameof(ExportConversion.FileExportFieldID) => fileExportFieldConversion?.FileExportFieldID,
                nameof(ExportConversion.Value) => fileExportFieldConversion?.Value,
                nameof(ExportConversion.Conversion) => fileExportFieldConversion?.Conversion,
                _ => null,
            });
        }

        /// <summary>
        /// ویرایش پیکربندی خروجی فایل
        /// </summary>
        /// <param name="fileExport">اطلاعات پیکربندی خروجی فایل</param>
        public Task<DBResult<int>> EditFileExportAsync(FileExport fileExport)
        {
            // ID selects the row, alongside the four editable properties.
            return RunCommandNone(parameter => parameter switch
            {
                nameof(FileExport.ID) => fileExport?.ID,
                nameof(FileExport.IsEncrypted) => fileExport?.IsEncrypted,
                nameof(FileExport.Name) => fileExport?.Name,
                nameof(FileExport.RecordSeparator) => fileExport?.RecordSeparator,
                nameof(FileExport.FieldSeparator) => fileExport?.FieldSeparator,
                _ => null,
            });
        }

        /// <summary>
        /// ویرایش اطلاعات ستون
        /// </summary>
        /// <param name="fileExportField">اطلاعات ستون</param>
        public Task<DBResult<int>> EditFileExportFieldAsync(FileExportField fileExportField)
        {
            // ID selects the row; the other nine names match those bound by
            // AddFileExportFieldAsync.
            return RunCommandNone(parameter => parameter switch
            {
                nameof(FileExportField.ID) => fileExportField?.ID,
                nameof(FileExportField.FieldName) => fileExportField?.FieldName,
                nameof(FileExportField.FileExportID) => fileExportField?.FileExportID,
                nameof(FileExportField.FillingChar) => fileExportField?.FillingChar,
                nameof(FileExportField.FillingDirection) => fileExportField?.FillingDirection,
                nameof(FileExportField.FixedLength) => fileExportField?.FixedLength,
                nameof(FileExportField.Formatting) => fileExportField?.Formatting,
                nameof(FileExportField.LeftAdditive) => fileExportField?.LeftAdditive,
                nameof(FileExportField.RightAdditive) => fileExportField?.RightAdditive,
                nameof(FileExportField.ConstantValue) => fileExportField?.ConstantValue,
                _ => null,
            });
        }

        /// <summary>
        /// حذف تبدیل
        /// </summary>
        /// <param name="FileExportFieldID">شماره ستون</param>
        /// <param name="FileExportID">شماره پیکربندی</param>
        public Task<DBResult<int>> DeleteFileExportFieldConversionAsync(int? FileExportFieldID, int? FileExportID)
        {
            // nameof yields "FileExportFieldID" and "FileExportID", so renaming these C#
            // parameters changes the parameter names the script must declare.
            return RunCommandNone(param => {
                if (param == nameof(FileExportFieldID)) return FileExportFieldID;
                else if (param == nameof(FileExportID)) return FileExportID;
                else return null;
            });
        }

        /// <summary>
        /// دریافت لیست پیکربندی خروجی فایل ها
        /// </summary>
        /// <returns>لیست پیکربندی خروجی فایل</returns>
        public Task<DBResult<IEnumerable<FileExport>>> GetFileExportAsync(int? ID)
        {
            // Every declared parameter gets ID; a null ID is bound as SQL NULL, and what NULL
            // selects is up to the script.
            return RunCommand<FileExport>(n => ID);
        }

        /// <summary>
        /// دریافت لیست ستون های فایل خروجی
        /// </summary>
        /// <param name="FileExportID">شماره پیکربندی خروجی فایل</param>
        /// <returns>لیست ستون های خروجی فایل</returns>
        public Task<DBResult<IEnumerable<FileExportField>>> GetFileExportFieldsAsync(int? FileExportID)
        {
            // Every declared parameter receives FileExportID, null included.
            return RunCommand<FileExportField>(n => FileExportID);
        }

        /// <summary>
        /// دریافت لیست تبدیل های ستون
        /// </summary>
        /// <param name="FileExportFieldID">شماره ستون</param>
        /// <returns>لیست تبدیل های ستون</returns>
        public Task<DBResult<IEnumerable<ExportConversion>>> GetFileExportFieldConversionAsync(int FileExportFieldID)
        {
            // The id is a non-nullable int, so it is never bound as NULL.
            return RunCommand<ExportConversion>(n => FileExportFieldID);
        }

        /// <summary>
        /// حذف پیکربندی خروجی فایل
        /// </summary>
        /// <param name="fileExportID">شماره پیکربندی</param>
        public Task<DBResult<int>> DeleteFileExportAsync(int fileExportID)
        {
            // The delegate ignores the name, so every declared parameter receives fileExportID.
            return RunCommandNone(param =>
            {
                return fileExportID;
            });
        }

        /// <summary>
        /// حذف ستون پیکربندی خروجی فایل
        /// </summary>
        /// <param name="fileExportID">شماره پیکربندی</param>
        /// <param name="fileExportFieldID">شماره ستون در پیکربندی</param>
        public Task<DBResult<int>> DeleteFileExportFieldAsync(int? fileExportID, int? fileExportFieldID)
        {
            return RunCommandNone(param => {
                // Literal names are used here, so renaming the C# parameters does not change the
                // names the script must declare.
                if (param == "FileExportID") return fileExportID;
                else if (param == "FileExportFieldID") return fileExportFieldID;
                else return null;
            });
        }

        #endregion FileExport

        #region DatabaseTransfer

        /// <summary>
        /// اضافه کردن اطلاعات پیکربندی انتقال به پایگاه داده دیگر
        /// </summary>
        /// <param name="databaseTransfer">اطلاعات پیکربندی انتقال به پایگاه داده دیگر</param>
        /// <returns>شماره پیکربندی اضافه شده</returns>
        public Task<DBResult<int>> AddDatabaseTransferAsync(DatabaseTransfer databaseTransfer)
        {
            // Eight DatabaseTransfer properties are mapped by name; Output is column 0 of the
            // first row as an int.
            return RunCommandScalar<int>(parameter => parameter switch
            {
                nameof(DatabaseTransfer.IsWindowsAuthentication) => databaseTransfer?.IsWindowsAuthentication,
                nameof(DatabaseTransfer.Name) => databaseTransfer?.Name,
                nameof(DatabaseTransfer.ServerName) => databaseTransfer?.ServerName,
                nameof(DatabaseTransfer.Password) => databaseTransfer?.Password,
                nameof(DatabaseTransfer.UserName) => databaseTransfer?.UserName,
                nameof(DatabaseTransfer.DatabaseName) => databaseTransfer?.DatabaseName,
                nameof(DatabaseTransfer.Enabled) => databaseTransfer?.Enabled,
                nameof(DatabaseTransfer.TableName) => databaseTransfer?.TableName,
                _ => null,
            });
        }

        /// <summary>
        /// اضافه کردن ستون به پیکربندی انتقال به پایگاه داده دیگر
        /// </summary>
        /// <param name="databaseTransferField">اطلاعات ستون</param>
        /// <returns>شماره ستون اضافه شده</returns>
        public Task<DBResult<int>> AddDatabaseTransferFieldAsync(DatabaseTransferField databaseTransferField)
        {
            // Fifteen field properties are mapped; "nameof (X)" with a space yields the same name
            // as "nameof(X)".
            return RunCommandScalar<int>(parameter => parameter switch
            {
                nameof (DatabaseTransferField.DestinationField) => databaseTransferField?.DestinationField,
                nameof (DatabaseTransferField.DestinationFieldType) => databaseTransferField?.DestinationFieldType,
                nameof (DatabaseTransferField.IsUnique) => databaseTransferField?.IsUnique,
                nameof (DatabaseTransferField.IfNull) => databaseTransferField?.IfNull,
                nameof (DatabaseTransferField.IsNullable) => databaseTransferField?.IsNullable,
                nameof (DatabaseTransferField.SqlTypeLength) => databaseTransferField?.SqlTypeLength,
                nameof(DatabaseTransferField.FieldName) => databaseTransferField?.FieldName,
                nameof(DatabaseTransferField.DatabaseTransferID) => databaseTransferField?.DatabaseTransferID,
                nameof(DatabaseTransferField.FillingChar) => databaseTransferField?.FillingChar,
                nameof(DatabaseTransferField.FillingDirection) => databaseTransferField?.FillingDirection,
                nameof(DatabaseTransferField.FixedLength) => databaseTransferField?.FixedLength,
                nameof(DatabaseTransferField.Formatting) => databaseTransferField?.Formatting,
                nameof(DatabaseTransferField.LeftAdditive) => databaseTransferField?.LeftAdditive,
                nameof(DatabaseTransferField.RightAdditive) => databaseTransferField?.RightAdditive,
                nameof(DatabaseTransferField.ConstantValue) => databaseTransferField?.ConstantValue,
                _ => null,
            });
        }

        /// <summary>
        /// اضافه کردن تبدیل به ستون به پیکربندی انتقال به پایگاه داده دیگر
        /// </summary>
        /// <param name="transferConversion">اطلاعات تبدیل</param>
        public Task<DBResult<int>> AddDatabaseTransferFieldConversionAsync(TransferConversion transferConversion)
        {
            // Output is the affected-row count; there is no new id.
            return RunCommandNone(parameter => parameter switch
            {
                nameof(TransferConversion.DatabaseTransferFieldID) => transferConversion?.DatabaseTransferFieldID,
                nameof(TransferConversion.Value) => transferConversion?.Value,
                nameof(TransferConversion.Conversion) => transferConversion?.Conversion,
                _ => null,
            });
        }

        /// <summary>
        /// ویرایش پیکربندی انتقال به پایگاه داده دیگر
        /// </summary>
        /// <param name="databaseTransfer">اطلاعات پیکربندی انتقال به پایگاه داده دیگر</param>
        public Task<DBResult<int>> EditDatabaseTransferAsync(DatabaseTransfer databaseTransfer)
        {
            // ID selects the row, alongside the eight properties bound on add.
            return RunCommandNone(parameter => parameter switch
            {
                nameof(DatabaseTransfer.ID) => databaseTransfer?.ID,
                nameof(DatabaseTransfer.IsWindowsAuthentication) => databaseTransfer?.IsWindowsAuthentication,
                nameof(DatabaseTransfer.Name) => databaseTransfer?.Name,
                nameof(DatabaseTransfer.ServerName) => databaseTransfer?.ServerName,
                nameof(DatabaseTransfer.Password) => databaseTransfer?.Password,
                nameof(DatabaseTransfer.UserName) => databaseTransfer?.UserName,
                nameof(DatabaseTransfer.DatabaseName) => databaseTransfer?.DatabaseName,
                nameof(DatabaseTransfer.Enabled) => databaseTransfer?.Enabled,
                nameof(DatabaseTransfer.TableName) => databaseTransfer?.TableName,
                _ => null,
            });
        }

        /// <summary>
        /// ویرایش اطلاعات ستون ها
        /// </summary>
        /// <param name="databaseTransferField">اطلاعات ستون</param>
        public Task<DBResult<int>> EditDatabaseTransferFieldAsync(DatabaseTransferField databaseTransferField)
        {
            // ID selects the row; the other fifteen names match those bound by
            // AddDatabaseTransferFieldAsync.
            return RunCommandNone(parameter => parameter switch
            {
                nameof(DatabaseTransferField.ID) => databaseTransferField?.ID,
                nameof(DatabaseTransferField.DestinationField) => databaseTransferField?.DestinationField,
                nameof(DatabaseTransferField.DestinationFieldType) => databaseTransferField?.DestinationFieldType,
                nameof(DatabaseTransferField.IsUnique) => databaseTransferField?.IsUnique,
                nameof(DatabaseTransferField.IfNull) => databaseTransferField?.IfNull,
                nameof(DatabaseTransferField.IsNullable) => databaseTransferField?.IsNullable,
                nameof(DatabaseTransferField.SqlTypeLength) => databaseTransferField?.SqlTypeLength,
                nameof(DatabaseTransferField.FieldName) => databaseTransferField?.FieldName,
                nameof(DatabaseTransferField.DatabaseTransferID) => databaseTransferField?.DatabaseTransferID,
                nameof(DatabaseTransferField.FillingChar) => databaseTransferField?.FillingChar,
                nameof(DatabaseTransferField.FillingDirection) => databaseTransferField?.FillingDirection,
                nameof(DatabaseTransferField.FixedLength) => databaseTransferField?.FixedLength,
                nameof(DatabaseTransferField.Formatting) => databaseTransferField?.Formatting,
                nameof(DatabaseTransferField.LeftAdditive) => databaseTransferField?.LeftAdditive,
                nameof(DatabaseTransferField.RightAdditive) => databaseTransferField?.RightAdditive,
                nameof(DatabaseTransferField.ConstantValue) => databaseTransferField?.ConstantValue,
                _ => null,
            });
        }

        /// <summary>
        /// درستی شماره ستون انتقال به پایگاه داده دیگر در پیکربندی
        /// </summary>
        /// <param name="databaseTransferID">شماره پیکربندی</param>
        /// <param name="databaseTransferFieldID">شماره ستون</param>
        /// <returns>درستی شماره ستون در پیکربندی</returns>
        public Task<DBResult<bool>> IsDatabaseTransferFieldExistAsync(int? databaseTransferID, int? databaseTransferFieldID)
        {
            // Column 0 goes through Convert, so 0 gives false and any other integer true; no row
            // or NULL also gives false. The script must declare parameters named "TransferID" and
            // "TransferFieldID".
            return RunCommandScalar<bool>(param =>
            {
                if (param == "TransferID") return databaseTransferID;
                else if (param == "TransferFieldID") return databaseTransferFieldID;
                else return null;
            });
        }

        /// <summary>
        /// حذف تبدیل
        /// </summary>
        /// <param name="DatabaseTransferFieldID">شماره ستون</param>
        /// <param name="DatabaseTransferID">شماره پیکربندی</param>
        public Task<DBResult<int>> DeleteDatabaseTransferFieldConversionAsync(int? DatabaseTransferFieldID, int? DatabaseTransferID)
        {
            return RunCommandNone(param => {
                // nameof yields "DatabaseTransferFieldID" and "DatabaseTransferID".
                if (param == nameof(DatabaseTransferFieldID)) return DatabaseTransferFieldID;
                else if (param == nameof(DatabaseTransferID)) return DatabaseTransferID;
                else return null;
            });
        }

        /// <summary>
        /// دریافت لیست پیکربندی های انتقال به پایگاه داده دیگر
        /// </summary>
        public Task<DBResult<IEnumerable<DatabaseTransfer>>> GetDatabaseTransferAsync(int? DatabaseTransferID)
        {
            // Every declared parameter receives DatabaseTransferID; null is bound as NULL.
            return RunCommand<DatabaseTransfer>(n => DatabaseTransferID);
        }

        /// <summary>
        /// دریافت لیست ستون های پیکربندی های انتقال به پایگاه داده دیگر
        /// </summary>
        /// <param name="DatabaseTransferID">شماره پیکربندی</param>
        public Task<DBResult<IEnumerable<DatabaseTransferField>>> GetDatabaseTransferFieldAsync(int? DatabaseTransferID)
        {
            // Every declared parameter receives DatabaseTransferID, null included.
            return RunCommand<DatabaseTransferField>(n => DatabaseTransferID);
        }

        /// <summary>
        /// دریافت لیست تبدیل های ستون
        /// </summary>
        /// <param name="DatabaseTransferFieldID">شماره ستون</param>
        /// <returns>لیست تبدیل های ستون</returns>
        public Task<DBResult<IEnumerable<TransferConversion>>> GetDatabaseTransferFieldConversionAsync(int DatabaseTransferFieldID)
        {
            // The id is a non-nullable int, so it is never bound as NULL.
            return RunCommand<TransferConversion>(n => DatabaseTransferFieldID);
        }

        /// <summary>
        /// حذف پیکربندی انتقال به پایگاه داده دیگر
        /// </summary>
        /// <param name="databaseTransferID">شماره پیکربندی</param>
        public Task<DBResult<int>> DeleteDatabaseTransferAsync(int databaseTransferID)
        {
            // Every parameter the script declares receives databaseTransferID.
            return RunCommandNone(param => {
                return databaseTransferID;
            });
        }

        /// <summary>
        /// حذف ستون پیکربندی انتقال به پایگاه داده
        /// </summary>
        /// <param name="databaseTransferID">شماره پیکربندی</param>
        /// <param name="databaseTransferFieldID">شماره ستون در پیکربندی</param>
        public Task<DBResult<int>> DeleteDatabaseTransferFieldAsync(int? databaseTransferID, int? databaseTransferFieldID)
        {
            return RunCommandNone(param => {
                // Uses the same literal names as IsDatabaseTransferFieldExistAsync.
                if (param == "TransferID") return databaseTransferID;
                else if (param == "TransferFieldID") return databaseTransferFieldID;
                else return null;
            });
        }

        #endregion DatabaseTransfer

        #region Setting

        /// <summary>
        /// دریافت پیکربندی
        /// </summary>
        /// <param name="ID">شماره</param>
        /// <param name="Name">نام</param>
        public Task<DBResult<IEnumerable<Setting>>> GetSettingAsync(int? ID, string Name)
        {
            // Either filter may be null and is then bound as NULL; how NULL filters is up to the
            // script.
            return RunCommand<Setting>(n => {
                if (n == nameof(ID)) return ID;
                else if (n == nameof(Name)) return Name;
                else return null;
            });
        }

        /// <summary>
        /// بروزرسانی پیکربندی
        /// </summary>
        /// <param name="setting">اطلاعات پیکربندی</param>
        public Task<DBResult<int>> UpdateSettingAsync(Setting setting)
        {
            // setting is used without a null check, so a null setting throws in the delegate and
            // the call returns Result 2.
            return RunCommandNone(n => {
                if (n == nameof(Setting.ID)) return setting.ID;
                else if (n == nameof(Setting.Name)) return setting.Name;
                else if (n == nameof(Setting.Value)) return setting.Value;
                else return null;
            });
        }

        /// <summary>
        /// اضافه کردن اطلاعات پیکربندی
        /// </summary>
        /// <param name="setting">اطلاعات پیکربندی</param>
        public Task<DBResult<int>> AddSettingAsync(Setting setting)
        {
            // Same mapping as UpdateSettingAsync; only the script chosen by the member name
            // differs, and Output is the affected-row count, not a new id.
            return RunCommandNone(n => {
                if (n == nameof(Setting.ID)) return setting.ID;
                else if (n == nameof(Setting.Name)) return setting.Name;
                else if (n == nameof(Setting.Value)) return setting.Value;
                else return null;
            });
        }

        #endregion

        /// <summary>
        /// کانتسدکتور
        /// </summary>
        public SqlLite()
        {
        }
    }
}
