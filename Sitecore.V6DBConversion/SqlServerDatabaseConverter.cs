/*
 * Upgrades an older SQL Server database in place by running SQL scripts loaded from
 * /sitecore/admin/upgrade/SqlServer. Convert runs its steps in a fixed order: table conversion,
 * blob conversion, proxy conversion and then deletion of the temporary tables. Any exception stops
 * the sequence, is reported through output and makes Convert return false. Blob conversion reads
 * base64 text from each "Old" field table and stores the decoded bytes through the provider's blob
 * storage. It then points the new field rows at the resulting blob ids. The connection string
 * comes from the provider's reflected data API.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Security.Cryptography;
using Sitecore.Collections;
using Sitecore.Data.DataProviders;
using Sitecore.Data.SqlServer;
using Sitecore.Diagnostics;
using Sitecore.IO;
using Sitecore.StringExtensions;

namespace Sitecore.V6DBConversion
{
	public class SqlServerDatabaseConverter
	{
		private string _setFieldSql;
		private static readonly string[] FieldsTables = { "SharedFields", "VersionedFields", "UnversionedFields" };
		/// <summary>
		/// One static MD5 instance, used to spot identical blob contents.
		/// </summary>
		private static MD5 _hashProvider = MD5.Create();

		public bool IsOldDatabase(SqlServerDataProvider provider)
		{
			var cs = GetConnectionString(provider);

			var sql = GetSql("IsOldDatabase");

			var result = ExecuteScalar(cs, sql);

			// True only when the last script batch returns the int 1.
			return result != null && result is int && (int) result == 1;
		}

		public bool Convert(SqlServerDataProvider provider, IOutput output)
		{
			try
			{
				var cs = GetConnectionString(provider);

				output.Info("Converting tables & copying item data...");
				var sql = GetSql("ConvertTables");
				ExecuteScalar(cs, sql);
		
				output.Info("Converting blob values... ");
				ConvertBlobValues(cs, provider);

				output.Info("Converting proxy...");
				var proxySql = GetSql("ConvertProxyDefinitions");
				ExecuteScalar(cs, proxySql);

				output.Info("Deleting temporary tables...");
				var deleteSql = GetSql("DeleteTables");
				ExecuteScalar(cs, deleteSql);

				return true;
			}
			catch(Exception ex)
			{
				output.Error("Failed to upgrade the database", ex);
				return false;
			}
		}

		public void ConvertBlobValues(string connectionString, SqlServerDataProvider provider)
		{
			var context = new CallContext(null, 0);
			var sql = GetSql("GetBlobValues");

			// Maps a content hash to the blob id already installed for it. It lives for a single
			// call, so two fields with identical bytes share one stored blob.
			var hashCache = new Dictionary<Guid, Guid>();

			using(var conn = new SqlConnection(connectionString))
			{
				conn.Open();

				foreach( var table in FieldsTables)
				{
					// Updates are collected first and applied after the reader closes, because the
					// same connection cannot run another command while a reader is open on it.
					var pairs = new List<Pair<Guid, Guid>>();
					// Values are read from the table's "Old" copy, for example SharedFieldsOld,
					// and written to the table itself.
					var blobSql = sql.Replace("_table_", table + "Old");
					using(var cmd = new SqlCommand(blobSql, conn))
					{
						cmd.CommandTimeout = 1200;
						var reader = cmd.ExecuteReader();
						while(reader.Read())
						{
							var fieldId = (Guid)reader[0];
							var text = (string)reader[1];
							var data = System.Convert.FromBase64String(text);

							// MD5 produces 16 bytes, which is exactly the length a Guid
							// constructor needs.
							var hash = new Guid(_hashProvider.ComputeHash(data));
							Guid blobId;

							if (hashCache.ContainsKey(hash))
							{
								blobId = hashCache[hash];
							}
							else
							{
								blobId = InstallBlob(data, provider, context);
								hashCache.Add(hash, blobId);
							}

							pairs.Add(new Pair<Guid, Guid>(fieldId, blobId));
						}

						reader.Close();
					}

					foreach(var pair in pairs)
					{
						SetFieldValue(conn, table, pair.Part1, pair.Part2.ToString());
					}
				}
			}
		}

		private int SetFieldValue(SqlConnection conn, string tableName, Guid fieldId, string value)
		{
			// The SetField script is loaded once and then reused for every table.
			if (_setFieldSql == null)
			{
				_setFieldSql = GetSql("SetField");
			}

			var sql = _setFieldSql.Replace("_table_", tableName);

			using(var cmd = new SqlCommand(sql, conn))
			{
				cmd.Parameters.AddWithValue("Value", value);
				cmd.Parameters.AddWithValue("Id", fieldId);
				return cmd.ExecuteNonQuery();
			}
		}


		private static Guid InstallBlob(byte[] binaryData, DataProvider dataProvider, CallContext callContext)
		{
			var id = Guid.NewGuid();

			using(var stream = new MemoryStream(binaryData))
			{
				dataProvider.SetBlobStream(stream, id, callContext);
			}

			return id;
		}

		private object ExecuteScalar(string cs, string sql)
		{
			object result = null;

			using(var conn = new SqlConnection(cs))
			{
				conn.Open();

				// Scripts are split into batches on "GO" followed by CRLF. Only the last batch's
				// scalar result is returned.
				foreach(var query in sql.Split(new[] { "GO\r\n" }, StringSplitOptions.RemoveEmptyEntries))
				{
					using(var cmd = new SqlCommand(query, conn))
					{
						cmd.CommandTimeout = 1000;
						result = cmd.ExecuteScalar();
					}
				}
			}

			return result;
		}

		private string GetConnectionString(Sitecore.Data.DataProviders.Sql.SqlDataProvider provider)
		{
			var wrapper = new DataProviderWrapper(provider);
			var api = wrapper.Api;

			return api.ConnectionString;
		}

		private string GetSql(string name)
		{
			var path = FileUtil.MapPath("/sitecore/admin/upgrade/SqlServer/" + name + ".sql");
			// A missing script file fails this assertion before any attempt to open it.
			Assert.IsTrue(File.Exists(path), "Cannot find file '{0}'".FormatWith(path));

			try
			{
				using(var stream = File.OpenRead(path))
				{
					return new StreamReader(stream).ReadToEnd();
				}
			}
			catch(Exception ex)
			{
				// Read failures are rethrown with the script path, keeping the cause as the inner
				// exception.
				throw new Exception("Cannot open a file '{0}'".FormatWith(path), ex);
			}
		}
	}
}
