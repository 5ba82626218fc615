// Copies the old (5.x) database site/App_Data/master.db into the SQL Server database and the Oracle schema that
// site/web.config names "sqlserver" and "oracle", each made anew in the old layout (old-sqlserver.sql, old-oracle.sql)
// through its client. Run by databases.sh with Mono's C# shell, in this folder's parent.
using System.IO;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Text.RegularExpressions;
using System.Xml;
using Oracle.DataAccess.Client;

var config = new XmlDocument();
config.Load("site/web.config");
Func<string, string> connectionString = name => Environment.ExpandEnvironmentVariables(config.SelectSingleNode("//connectionStrings/add[@name='" + name + "']/@connectionString").Value);
Action<IDbConnection, string> execute = (connection, sql) => { using (var command = connection.CreateCommand()) { command.CommandText = sql; command.ExecuteNonQuery(); } };
string[] guidColumns = { "ID", "TemplateID", "MasterID", "ParentID", "Id", "ItemId", "FieldId" };

// Each table's rows, IDs as the vendor keeps them, inserted with parameters named by the vendor's mark.
Action<IDbConnection, string, string, string, Func<Guid, object>> copy = (target, open, close, mark, id) => {
  using (var source = new SQLiteConnection("Data Source=site/App_Data/master.db")) {
    source.Open();
    foreach (var table in new[] { "Items", "SharedFields", "UnversionedFields", "VersionedFields", "Properties" }) {
      using (var select = new SQLiteCommand("SELECT * FROM [" + table + "]", source))
      using (var reader = select.ExecuteReader()) {
        var columns = new List<string>();
        for (int i = 0; i < reader.FieldCount; i++) columns.Add(reader.GetName(i));
        var sql = "INSERT INTO " + open + table + close + " (" + string.Join(", ", columns.Select(c => open + c + close)) + ") VALUES (" + string.Join(", ", columns.Select(c => mark + c)) + ")";
        while (reader.Read()) {
          using (var insert = target.CreateCommand()) {
            insert.CommandText = sql;
            var oracle = insert as OracleCommand;
            if (oracle != null) oracle.BindByName = true;
            for (int i = 0; i < columns.Count; i++) {
              var parameter = insert.CreateParameter();
              parameter.ParameterName = mark + columns[i];
              object value = reader.GetValue(i);
              parameter.Value = guidColumns.Contains(columns[i]) ? id(Guid.Parse(Convert.ToString(value))) : value;
              insert.Parameters.Add(parameter);
            }
            insert.ExecuteNonQuery();
          }
        }
      }
    }
  }
};

var sqlServer = new SqlConnectionStringBuilder(connectionString("sqlserver"));
var catalog = sqlServer.InitialCatalog;
sqlServer.InitialCatalog = "master";
using (var connection = new SqlConnection(sqlServer.ConnectionString)) {
  connection.Open();
  execute(connection, "IF DB_ID('" + catalog + "') IS NULL CREATE DATABASE [" + catalog + "]");
}
using (var connection = new SqlConnection(connectionString("sqlserver"))) {
  connection.Open();
  var tables = new List<string>();
  using (var command = new SqlCommand("SELECT name FROM sysobjects WHERE xtype = 'U'", connection))
  using (var reader = command.ExecuteReader())
    while (reader.Read()) tables.Add(reader.GetString(0));
  foreach (var table in tables) execute(connection, "DROP TABLE [" + table + "]");
  foreach (var batch in Regex.Split(File.ReadAllText("databases/old-sqlserver.sql"), @"^GO$", RegexOptions.Multiline))
    if (batch.Trim().Length > 0) execute(connection, batch);
  copy(connection, "[", "]", "@", guid => guid);
}

var oracle = new DbConnectionStringBuilder { ConnectionString = connectionString("oracle") };
var user = (string)oracle["User Id"];
using (var connection = new OracleConnection("Data Source=" + oracle["Data Source"] + ";User Id=system;Password=system")) {
  connection.Open();
  try { execute(connection, "DROP USER " + user + " CASCADE"); } catch (OracleException) { }
  execute(connection, "CREATE USER " + user + " IDENTIFIED BY \"" + oracle["Password"] + "\"");
  execute(connection, "GRANT CONNECT, RESOURCE TO " + user);
}
using (var connection = new OracleConnection(connectionString("oracle"))) {
  connection.Open();
  foreach (var statement in Regex.Split(File.ReadAllText("databases/old-oracle.sql"), @"^/$", RegexOptions.Multiline))
    execute(connection, statement.Trim());
  copy(connection, "\"", "\"", ":", guid => string.Concat(guid.ToByteArray().Select(b => b.ToString("X2"))));
}
