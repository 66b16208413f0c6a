/*
 * Holds the settings for copying attendance log records into a SQL Server table: server and
 * credentials, the target database and table, and a list of column mappings. The internal
 * constructor can fill in a preset target, while the public one leaves every property unset.
 * CreateConnectionString turns the connection settings into a connection string, and CreateCommand
 * builds a parameterized INSERT with one typed parameter per usable mapping. The command's
 * parameter values are not set here.
 */
using Minolin.Core.Definitions;
using Minolin.MicroService.Device.Definitions;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
 

namespace Minolin.MicroService.Device.Models
{
	public class DatabaseTransferModel
	{
		public DatabaseTransferModel() : this(false)
		{ }
		/// <summary>
		/// With setDefault false nothing is assigned, so the reference-type properties stay null.
		/// This is the path the public constructor takes.
		/// </summary>
		internal DatabaseTransferModel(bool setDefault)
		{
			if (setDefault)
			{
				this.ServerName = ".";
				this.IsWindowsAuthentication = true;
				this.DatabaseName = "dbDataCenter";
				this.TableName = "tblInOutData";
				// The log's Date field is mapped twice, once as a date and once as a time, so one
				// timestamp fills the two Int columns "Date" and "Time". ReaderType and
				// ReadCounter carry only Formatting and no FieldName, which is still enough for
				// CreateCommand to include them.
				this.Fields = new List<DatabaseTransferFieldModel>
				{
					new DatabaseTransferFieldModel
					{
						DestinationField = "CardID",
						DestinationFieldType = SqlDbType.BigInt,
						IsUnique = true,
						FieldName = AttendanceLogField.PersonelCode
					},
					new DatabaseTransferFieldModel
					{
						DestinationField = "Date",
						DestinationFieldType = SqlDbType.Int,
						IsUnique = true,
						FieldName = AttendanceLogField.Date,
						Formatting = "{en}yyMMdd"
					},
					new DatabaseTransferFieldModel
					{
						DestinationField = "Time",
						DestinationFieldType = SqlDbType.Int,
						IsUnique = true,
						FieldName = AttendanceLogField.Date,
						Formatting = "HHmmss"
					},
					new DatabaseTransferFieldModel
					{
						DestinationField = "InOutType",
						DestinationFieldType = SqlDbType.TinyInt,
						FieldName = AttendanceLogField.AuthenticationType,
						ConversionModel = new List<ConversionItem>
						{
							new ConversionItem
							{
								key = (int)AuthenticationType.Password,
								Value = "237"
							},
							new ConversionItem
							{
								key = (int)AuthenticationType.RFCard,
								Value = "226"
							},
							new ConversionItem
							{
								key = (int)AuthenticationType.Click,
								Value = "235"
							},
							new ConversionItem
							{
								key = (int)AuthenticationType.Unknown,
								Value = "204"
							},
							new ConversionItem
							{
								key = (int)AuthenticationType.Face,
								Value = "236"
							}
						}
					},
					new DatabaseTransferFieldModel
					{
						DestinationField = "ReaderType",
						DestinationFieldType = SqlDbType.TinyInt,
						Formatting = "8"
					},
					new DatabaseTransferFieldModel
					{
						DestinationField = "DeviceName",
						DestinationFieldType = SqlDbType.NChar,
						SqlTypeLength = 50,
						FieldName = AttendanceLogField.DeviceName
					},
					new DatabaseTransferFieldModel
					{
						DestinationField = "ReadCounter",
						DestinationFieldType = SqlDbType.TinyInt,
						Formatting = "0"
					},
					new DatabaseTransferFieldModel
					{
						DestinationField = "CapturedImage",
						DestinationFieldType = SqlDbType.Image,
						IsNullable = true,
						FieldName = AttendanceLogField.Image
					}
				};
			}
		}
		 
		public int? ID { get; set; }
		public string Name { get; set; }
		public bool Enabled { get; set; }
		public string ServerName { get; set; }
		public bool IsWindowsAuthentication { get; set; }
		public string? UserName { get; set; }
		public string? Password { get; set; }
		public string DatabaseName { get; set; }
		public string TableName { get; set; }
		public List<DatabaseTransferFieldModel>? Fields { get; set; }

		/// <summary>
		/// The Fields list is copied, so adding or removing mappings on the clone leaves the
		/// original list unchanged. The DatabaseTransferFieldModel objects inside it are shared by
		/// both instances.
		/// </summary>
		public DatabaseTransferModel ShallowClone()
		{
			var cloned = new DatabaseTransferModel
			{
				ID = this.ID,
				ServerName = this.ServerName,
				IsWindowsAuthentication = this.IsWindowsAuthentication,
				UserName = UserName,
				Password = Password,
				DatabaseName = DatabaseName,
				TableName = TableName,
				Fields = this.Fields?.ToList()
			};
			 

			return cloned;
		}

		public SqlCommand CreateCommand(SqlConnection connection)
		{
			var cmd = new SqlCommand("", connection);
			var names = new System.Text.StringBuilder(400);
			var values = new System.Text.StringBuilder(200);
			var quoter = new SqlCommandBuilder();
			names.Append("INSERT INTO ").Append(QuoteMultipartName(quoter, this.TableName ?? "")).Append(" (");
			values.Append(" VALUES (");
			if (this.Fields is not null)
			{
				// Mappings with neither a FieldName nor a Formatting are skipped, so they get no
				// column and no parameter.
				foreach (var field in this.Fields.Where(n => n.FieldName is not null || n.Formatting is not null)) 
				{
					var parameterName = ToParameterName(field.DestinationField);
					if (field.SqlTypeLength is not null)
					{
						// When no DestinationFieldType is set, the parameter falls back to
						// SqlDbType.Text.
						cmd.Parameters.Add(parameterName, field.DestinationFieldType ?? SqlDbType.Text, field.SqlTypeLength.Value);
					}
					else
					{
						cmd.Parameters.Add(parameterName, field.DestinationFieldType ?? SqlDbType.Text);
					}
					// " VALUES (" is 9 characters long, so a comma is written only from the second
					// included field onward.
					if (values.Length > 9)
					{
						names.Append(',');
						values.Append(',');
					}
					// Unquoting before quoting keeps a name that is already bracketed from being
					// bracketed twice.
					names.Append(quoter.QuoteIdentifier(quoter.UnquoteIdentifier(field.DestinationField)));
					values.Append(parameterName);
				}
			}
			names.Append(')').Append(values).Append(')');

			cmd.CommandText = names.ToString();

			return cmd;
		}

		private static string QuoteMultipartName(SqlCommandBuilder quoter, string name)
		{
			// Each dot-separated part is trimmed and quoted on its own, so "dbo . tblInOutData"
			// becomes "[dbo].[tblInOutData]".
			return string.Join(".", name.Split('.').Select(part => quoter.QuoteIdentifier(quoter.UnquoteIdentifier(part.Trim()))));
		}

		private static string ToParameterName(string field)
		{
			// Only letters, digits, '_', '@', '$' and '#' are allowed. A name such as "In Out"
			// therefore throws ArgumentException before any SQL text is built.
			if (string.IsNullOrEmpty(field) || !field.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '$' || c == '#'))
				throw new ArgumentException("Destination field name is not a valid parameter name: " + field);
			return "@" + field;
		}

		public string CreateConnectionString(bool forMetadata)
		{
			var builder = new SqlConnectionStringBuilder();
			builder.DataSource = ServerName ?? "";
			// With forMetadata true, no InitialCatalog is set, so the connection opens without
			// naming DatabaseName.
			if (forMetadata == false)
				builder.InitialCatalog = this.DatabaseName ?? "";
			if (this.IsWindowsAuthentication == true)
			{
				builder.IntegratedSecurity = true;
			}
			else
			{
				// A null UserName or Password is written as an empty string.
				builder.UserID = this.UserName ?? "";
				builder.Password = this.Password ?? "";
			}
			return builder.ConnectionString;
		}
	}
}
