// Stand-in for Microsoft SQL Server, which can't be had here. It speaks as much TDS as
// System.Data.SqlClient needs for the device service's database transfers: PRELOGIN (encryption not
// supported, so no TLS), LOGIN7 with SQL authentication (the login's database picks the store), SQL
// batches and RPCs (sp_executesql, sp_databases). Each database is a SQLite file in the data folder,
// and every answer is computed from those files: the list of databases, INFORMATION_SCHEMA.TABLES and
// INFORMATION_SCHEMA.COLUMNS of a table, and INSERT INTO [schema].[table] (...) VALUES (@...) run with
// the parameters sent. A UNIQUE violation answers error 2627 and a FOREIGN KEY violation 547.
using Microsoft.Data.Sqlite;
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public class TdsServer
    {
        #region Variables
        private const int PacketSize = 4096;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private readonly TcpListener prvListener;
        private readonly string prvUser;
        private readonly string prvPassword;
        private readonly string prvFolder;
        #endregion

        public TdsServer(int port, string user, string password, string folder)
        {
            // Listens on the loopback address only, so only clients on the same machine can
            // connect, whereas SQL Server listens on whichever addresses it is configured for.
            prvListener = new TcpListener(IPAddress.Loopback, port);
            prvUser = user;
            prvPassword = password;
            prvFolder = folder;
            Directory.CreateDirectory(folder);
        }

        public int Port => ((IPEndPoint)prvListener.LocalEndpoint).Port;

        public string DatabasePath(string database) => Path.Combine(prvFolder, database + ".db");

        /// <summary>
        /// Runs a script in a database, making its file when it is new.
        /// </summary>
        public void RunScript(string database, string script)
        {
            using var connection = new SqliteConnection("Data Source=" + DatabasePath(database));
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = script;
            command.ExecuteNonQuery();
        }

        public void Start()
        {
            prvListener.Start();
            _ = AcceptAsync();
        }

        public void Stop() => prvListener.Stop();

        private async Task AcceptAsync()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await prvListener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => new Session(this, client).RunAsync());
            }
        }

        /// <summary>
        /// One client connection: reads TDS messages and answers each.
        /// </summary>
        private class Session(TdsServer server, TcpClient client)
        {
            private readonly NetworkStream prvStream = client.GetStream();
            /// <summary>
            /// A login that names no database stays in master here, whereas SQL Server opens the
            /// login's default database.
            /// </summary>
            private string prvDatabase = "master";

            public async Task RunAsync()
            {
                using (client)
                {
                    try
                    {
                        while (await ReadMessageAsync() is (byte type, byte[] message))
                        {
                            var response = new Response();
                            bool close = false;
                            switch (type)
                            {
                                case 0x12: PreLogin(response); break;
                                case 0x10: close = !Login(message, response); break;
                                case 0x01: Batch(message, response); break;
                                case 0x03: Rpc(message, response); break;
                                case 0x06: response.Done(0xFD, 0x0020, 0); break;
                                // Any other message type ends the connection, a transaction
                                // manager request among them, whereas SQL Server answers it.
                                default: close = true; break;
                            }
                            await WriteMessageAsync(response.ToArray());
                            if (close) break;
                        }
                    }
                    catch (Exception exception) when (exception is IOException or EndOfStreamException or SocketException or ObjectDisposedException)
                    {
                    }
                }
            }

            #region Packets
            private async Task<(byte, byte[])?> ReadMessageAsync()
            {
                var message = new MemoryStream();
                var header = new byte[8];
                byte type, status;
                do
                {
                    if (!await ReadExactlyAsync(header)) return null;
                    type = header[0];
                    status = header[1];
                    var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
                    if (!await ReadExactlyAsync(body)) return null;
                    message.Write(body);
                } while ((status & 0x01) == 0);
                return (type, message.ToArray());
            }

            private async Task<bool> ReadExactlyAsync(byte[] buffer)
            {
                try
                {
                    await prvStream.ReadExactlyAsync(buffer);
                    return true;
                }
                catch (EndOfStreamException)
                {
                    return false;
                }
            }

            private async Task WriteMessageAsync(byte[] message)
            {
                byte packet = 1;
                for (int offset = 0; offset == 0 || offset < message.Length; offset += PacketSize - 8)
                {
                    int length = Math.Min(PacketSize - 8, message.Length - offset);
                    var header = new byte[8];
                    header[0] = 0x04;
                    header[1] = (byte)(offset + length >= message.Length ? 0x01 : 0x00);
                    BinaryPrimitives.WriteUInt16BigEndian(header.AsSpan(2), (ushort)(length + 8));
                    header[6] = packet++;
                    await prvStream.WriteAsync(header);
                    await prvStream.WriteAsync(message.AsMemory(offset, length));
                }
            }
            #endregion

            #region Login
            private static void PreLogin(Response response)
            {
                // VERSION, ENCRYPTION (2: not supported), INSTOPT, THREADID (empty), MARS (off).
                (byte Token, byte[] Data)[] options = { (0x00, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }), (0x01, new byte[] { 0x02 }), (0x02, new byte[] { 0 }), (0x03, new byte[0]), (0x04, new byte[] { 0 }) };
                int offset = options.Length * 5 + 1;
                foreach (var (token, data) in options)
                {
                    response.Byte(token);
                    response.UShortBigEndian((ushort)offset);
                    response.UShortBigEndian((ushort)data.Length);
                    offset += data.Length;
                }
                response.Byte(0xFF);
                foreach (var (_, data) in options) response.Bytes(data);
            }

            private bool Login(byte[] message, Response response)
            {
                string Text(int at) => Encoding.Unicode.GetString(message, BinaryPrimitives.ReadUInt16LittleEndian(message.AsSpan(at)),
                    BinaryPrimitives.ReadUInt16LittleEndian(message.AsSpan(at + 2)) * 2);
                string user = Text(40);
                var password = message.AsSpan(BinaryPrimitives.ReadUInt16LittleEndian(message.AsSpan(44)), BinaryPrimitives.ReadUInt16LittleEndian(message.AsSpan(46)) * 2).ToArray();
                for (int i = 0; i < password.Length; i++)
                {
                    int b = password[i] ^ 0xA5;
                    password[i] = (byte)((b >> 4) | ((b & 0x0F) << 4));
                }
                string database = Text(68);
                if (user != server.prvUser || Encoding.Unicode.GetString(password) != server.prvPassword)
                {
                    response.Error(18456, 1, 14, $"Login failed for user '{user}'.");
                    response.Done(0xFD, 0x0002, 0);
                    return false;
                }
                if (database.Length > 0 && !File.Exists(server.DatabasePath(database)))
                {
                    response.Error(4060, 1, 11, $"Cannot open database \"{database}\" requested by the login. The login failed.");
                    response.Done(0xFD, 0x0002, 0);
                    return false;
                }
                if (database.Length > 0) prvDatabase = database;
                response.EnvChange(1, Response.BVarChar(prvDatabase), Response.BVarChar("master"));
                response.EnvChange(7, [(byte)Collation.Length, .. Collation], [0]);
                response.EnvChange(2, Response.BVarChar("us_english"), Response.BVarChar(""));
                response.LoginAck();
                // The packet size the client asks for in LOGIN7 is ignored and 4096 is always
                // granted, whereas SQL Server normally grants the size the client requests.
                response.EnvChange(4, Response.BVarChar(PacketSize.ToString()), Response.BVarChar(PacketSize.ToString()));
                response.Done(0xFD, 0x0000, 0);
                return true;
            }
            #endregion

            #region Requests
            private void Batch(byte[] message, Response response)
            {
                int headers = BinaryPrimitives.ReadInt32LittleEndian(message);
                Execute(Encoding.Unicode.GetString(message, headers, message.Length - headers), new Dictionary<string, object>(), response, false);
            }

            private void Rpc(byte[] message, Response response)
            {
                var reader = new BinaryReader(new MemoryStream(message));
                reader.ReadBytes(reader.ReadInt32() - 4);
                int nameLength = reader.ReadUInt16();
                // Of the procedures given by number, only 10 (sp_executesql) is taken; any other
                // number gives an empty name and error 2812, whereas SQL Server also runs the
                // other well-known procedure numbers, such as the cursor procedures.
                string procedure = nameLength == 0xFFFF ? (reader.ReadUInt16() == 10 ? "sp_executesql" : "") : Encoding.Unicode.GetString(reader.ReadBytes(nameLength * 2));
                reader.ReadUInt16();
                var parameters = new List<(string Name, object Value)>();
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    string name = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadByte() * 2));
                    reader.ReadByte();
                    parameters.Add((name, TdsValue.Read(reader)));
                }
                switch (procedure.ToLowerInvariant())
                {
                    case "sp_databases":
                        var databases = Directory.GetFiles(server.prvFolder, "*.db").Select(Path.GetFileNameWithoutExtension).Order().Select(n => new object[] { n }).ToList();
                        response.Rows([("DATABASE_NAME", Response.NVarChar)], databases, true);
                        response.ReturnStatus(0);
                        response.Done(0xFE, 0x0000, 0);
                        break;
                    case "sp_executesql":
                        // The declaration string in the second parameter is skipped and values are
                        // passed as sent, whereas SQL Server converts each value to its declared
                        // type.
                        Execute((string)parameters[0].Value, parameters.Skip(2).ToDictionary(n => n.Name, n => n.Value), response, true);
                        break;
                    default:
                        response.Error(2812, 62, 16, $"Could not find stored procedure '{procedure}'.");
                        response.Done(0xFE, 0x0002, 0);
                        break;
                }
            }

            /// <summary>
            /// Runs one statement of those the device service sends; RPC answers end with DONEPROC.
            /// </summary>
            private void Execute(string sql, Dictionary<string, object> parameters, Response response, bool rpc)
            {
                var insert = Regex.Match(sql, @"^\s*INSERT\s+INTO\s+(?<table>(?:(?:\[(?:[^\]]|\]\])+\]|\w+)\.)*(?:\[(?:[^\]]|\]\])+\]|\w+))\s*\((?<columns>[^)]*)\)\s*VALUES\s*\((?<values>[^)]*)\)\s*;?\s*$",
                    RegexOptions.IgnoreCase | RegexOptions.Singleline);
                try
                {
                    using var connection = new SqliteConnection("Data Source=" + server.DatabasePath(prvDatabase) + ";Mode=ReadWrite");
                    if (insert.Success)
                    {
                        connection.Open();
                        using var command = connection.CreateCommand();
                        var columns = insert.Groups["columns"].Value.Split(',').Select(n => Quote(Unquote(n.Trim())));
                        var values = insert.Groups["values"].Value.Split(',').Select(n => n.Trim()).ToList();
                        // Only the last part of the table name is used, so a schema or database
                        // named before it is ignored, whereas SQL Server resolves the name in that
                        // schema.
                        command.CommandText = $"INSERT INTO {Quote(TableName(insert.Groups["table"].Value))} ({string.Join(",", columns)}) VALUES ({string.Join(",", values)})";
                        foreach (var value in values.Where(n => n.StartsWith('@')))
                            command.Parameters.AddWithValue(value, parameters.TryGetValue(value, out var given) ? given ?? DBNull.Value : DBNull.Value);
                        response.Done(rpc ? (byte)0xFF : (byte)0xFD, (ushort)(rpc ? 0x0011 : 0x0010), command.ExecuteNonQuery());
                    }
                    else if (Regex.IsMatch(sql, @"\bINFORMATION_SCHEMA\.TABLES\b", RegexOptions.IgnoreCase))
                    {
                        // Any query naming INFORMATION_SCHEMA.TABLES gets the same single Name
                        // column of dbo.-prefixed table names, whatever its select list or WHERE
                        // clause, whereas SQL Server returns the columns and rows the query asks
                        // for.
                        var rows = new List<object[]>();
                        if (prvDatabase != "master")
                        {
                            connection.Open();
                            using var command = connection.CreateCommand();
                            command.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%' ORDER BY name";
                            using var reader = command.ExecuteReader();
                            while (reader.Read()) rows.Add(new object[] { "dbo." + reader.GetString(0) });
                        }
                        response.Rows([("Name", Response.NVarChar)], rows, rpc);
                    }
                    else if (Regex.IsMatch(sql, @"\bINFORMATION_SCHEMA\.COLUMNS\b", RegexOptions.IgnoreCase))
                    {
                        var rows = new List<object[]>();
                        // The table comes from the first string parameter only, so a batch, which
                        // has no parameters, always lists no columns, whereas SQL Server evaluates
                        // the query text itself.
                        string table = parameters.Values.OfType<string>().FirstOrDefault() ?? "";
                        if (prvDatabase != "master" && table.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase))
                        {
                            connection.Open();
                            using var command = connection.CreateCommand();
                            command.CommandText = "SELECT name, type, \"notnull\" FROM pragma_table_info(@table) ORDER BY cid";
                            command.Parameters.AddWithValue("@table", table.Substring(4));
                            using var reader = command.ExecuteReader();
                            while (reader.Read()) rows.Add(new object[] { reader.GetString(0), SqlTypeName(reader.GetString(1)), reader.GetInt64(2) == 0 });
                        }
                        response.Rows([("Name", Response.NVarChar), ("Type", Response.NVarChar), ("Nullable", Response.Bit)], rows, rpc);
                    }
                    else
                    {
                        // Every other statement, such as SELECT, UPDATE or a batch of several
                        // statements, gets error 102, SQL Server's incorrect-syntax number,
                        // instead of being run as SQL Server would run it.
                        response.Error(102, 1, 15, "The SQL Server stand-in does not run this statement: " + sql);
                        response.Done(rpc ? (byte)0xFE : (byte)0xFD, 0x0002, 0);
                        return;
                    }
                }
                catch (SqliteException exception)
                {
                    // SQLite failures with no matching case are reported as error 50000 with
                    // SQLite's message, rather than the specific error number SQL Server would
                    // raise.
                    var (number, text) = exception.SqliteExtendedErrorCode switch
                    {
                        2067 or 1555 => (2627, "Violation of UNIQUE KEY constraint. Cannot insert duplicate key. "),
                        787 => (547, "The INSERT statement conflicted with the FOREIGN KEY constraint. "),
                        1299 => (515, "Cannot insert the value NULL into a column that does not allow nulls. "),
                        _ => (50000, "")
                    };
                    response.Error(number, 1, 16, text + exception.Message);
                    response.Done(rpc ? (byte)0xFE : (byte)0xFD, 0x0002, 0);
                    return;
                }
                if (rpc)
                {
                    response.ReturnStatus(0);
                    response.Done(0xFE, 0x0000, 0);
                }
            }

            private static string TableName(string name)
            {
                var parts = Regex.Matches(name, @"\[(?:[^\]]|\]\])+\]|\w+");
                return Unquote(parts[^1].Value);
            }

            private static string Unquote(string name) => name.StartsWith('[') && name.EndsWith(']') ? name[1..^1].Replace("]]", "]") : name;

            private static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

            /// <summary>
            /// The SQL Server type name of a SQLite column as declared ("nvarchar(50)" gives nvarchar);
            /// SQLite's own type names give their nearest SQL Server type.
            /// </summary>
            private static string SqlTypeName(string declared)
            {
                string name = Regex.Replace(declared, @"\(.*", "").Trim().ToLowerInvariant();
                return name switch
                {
                    "" or "text" => "nvarchar",
                    "integer" => "bigint",
                    "real" => "float",
                    "blob" => "varbinary",
                    "numeric" => "decimal",
                    _ => name
                };
            }
            #endregion
        }
    }
}
