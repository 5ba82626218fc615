// Does a caller's part for the Oracle transfer library (OracleTransferCore) and no more: fills SourceServer and DestinationServer, hands in
// events that write to the console, calls MoveData() and reports HasErrors (exit code 1 when it has errors).
// Usage: OracleTransferExample.exe <SQL Server> <user> <password> <database prefix> <database postfix> <Oracle service> <schema prefix>
//        OracleTransferExample.exe schemas <Oracle service> <schema prefix> [<SYSTEM password>]
// MoveData creates no schemas: the second form makes them, running schema.sql once per database as SYSTEM (see there).
using System;
using System.IO;
using Oracle.DataAccess.Client;
using OracleTransferCore;

public static class Program
{
  public static int Main(string[] args)
  {
    if (args.Length >= 3 && args[0] == "schemas")
    {
      CreateSchemas(args[1], args[2], args.Length > 3 ? args[3] : "manager");
      return 0;
    }
    if (args.Length < 7)
    {
      Console.WriteLine("Usage: OracleTransferExample.exe <SQL Server> <user> <password> <database prefix> <database postfix> <Oracle service> <schema prefix>");
      Console.WriteLine("       OracleTransferExample.exe schemas <Oracle service> <schema prefix> [<SYSTEM password>]");
      return 1;
    }
    Migrator migrator = new Migrator();
    migrator.SourceServer = new MigrationSeverInfo(args[0], args[1], args[2], args[3], args[4]);
    migrator.DestinationServer = new OracleMigrationSeverInfo(args[5], args[6]);
    migrator.Events = new ConsoleEvents();
    migrator.MoveData();
    Console.WriteLine("HasErrors: " + migrator.HasErrors);
    return migrator.HasErrors ? 1 : 0;
  }

  class ConsoleEvents : IMigratorEvents
  {
    int rows;

    public void Log(string message)
    {
      Console.WriteLine(message);
    }

    public void Error(Exception e)
    {
      Console.WriteLine("Error: " + e);
    }

    public void ResetCounter()
    {
      rows = 0;
    }

    public void Step()
    {
      Console.WriteLine("  row " + ++rows);
    }
  }

  // Per database, the user MoveData logs on as (prefix + name, archive as arc, recyclebin as recbin): schema.sql with {USER}
  // replaced, statement by statement, as SYSTEM and, from its CONNECT line on, as that user.
  static void CreateSchemas(string service, string prefix, string systemPassword)
  {
    string script = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql"));
    foreach (string db in Scripts.DBNames)
    {
      string user = prefix + db.Replace("archive", "arc").Replace("recyclebin", "recbin");
      OracleConnection connection = Open(service, "system", systemPassword);
      foreach (string statement in script.Replace("{USER}", user).Split(new[] { "\n;" }, StringSplitOptions.None))
      {
        if (statement.Trim().StartsWith("CONNECT "))
        {
          connection.Dispose();
          connection = Open(service, user, user);
        }
        else if (statement.Trim().Length > 0)
        {
          OracleCommand command = connection.CreateCommand();
          command.CommandText = statement;
          command.ExecuteNonQuery();
        }
      }
      connection.Dispose();
      Console.WriteLine("Schema created: " + user);
    }
  }

  static OracleConnection Open(string service, string user, string password)
  {
    OracleConnection connection = new OracleConnection("Data Source=" + service + ";User Id=" + user + ";Password=" + password);
    connection.Open();
    return connection;
  }
}
