/*
 * Console entry point that copies a database between two data providers. The first two arguments
 * name the source and the target as provider:connection string, and any further arguments are
 * parsed as options. Handlers are attached to the transfer context's events and print progress as
 * databases are created, deleted or finalised and as tables are copied. Per-record progress is
 * printed only with the verbose flag. A failure prints the exception and sets exit code 1.
 */
using System;
using System.Reflection;
using Sitecore.DALSALIA.Data;
using Sitecore.DALSALIA.Data.Context;
using Sitecore.DALSALIA.Data.Event;
using Sitecore.DALSALIA.Utility;

namespace Sitecore.DALSALIA.Migrate
{
  class Program
  {
    /// <summary>
    /// Records shown in the current table's progress line. OnTableCopying resets it, and
    /// OnRecordInserted increments it only in verbose mode.
    /// </summary>
    static private int count;
    static private bool verbose;

    /// <summary>
    /// Prints the tool version from the running assembly's major and minor numbers and its full
    /// build version, followed by the usage text.
    /// </summary>
    static void Help()
    {
      var asm = Assembly.GetExecutingAssembly();
      var asmName = asm.GetName();

      Console.Write("Migrate " + asmName.Version.Major + "." + asmName.Version.Minor);
      Console.WriteLine(" (Build " + asmName.Version + ")");

      Console.WriteLine("The tool helps to convert a sitecore database in different directions");
      Console.WriteLine();

      Console.WriteLine("Usage : migrate <source provider:connection string> <target provider:connection string>|help ");
      Console.WriteLine("                [tablespace=\"value\"] [oracledatadirectory=\"value\"] [systempassword=\"value\"] [verbose]");
      Console.WriteLine("Options:");
      Console.WriteLine();
      Console.WriteLine("   <source provider:connection string>\t Defines the source for the migration tool.");
      Console.WriteLine("                                      \t source provider - type of the source data provider,");
      Console.WriteLine("                                      \t connection string - sets the connection string to an existed database");
      Console.WriteLine("   <target provider:connection string>\t Defines the target for the migration tool.");
      Console.WriteLine("                                      \t target provider - type of the target data provider,");
      Console.WriteLine("                                      \t connection string - sets the connection string to the database that will");
      Console.WriteLine("                                      \t be created. If the database exists it will be deleted.");
      Console.WriteLine();
      Console.WriteLine("   [tablespace=\"value\"]             \t Using only if target provider is Oracle. The \"value\" defines");
      Console.WriteLine("                                      \t tablespace for the future database");
      Console.WriteLine("   [oracledatadirectory=\"value\"]    \t Using only if target provider is Oracle. The \"value\" defines");
      Console.WriteLine("                                      \t the oracle data directory where database will be created");
      Console.WriteLine("   [systempassword=\"value\"]         \t Using only if target provider is Oracle. The \"value\" defines");
      Console.WriteLine("                                      \t the password for the SYSTEM account.");
      Console.WriteLine("   help                               \t Print this message");
      Console.WriteLine("   verbose                            \t Print detailed output");
    }

    static void Main(string[] args)
    {
      // "help" is recognised only as the first argument, compared without regard to case.
      if (args.Length > 0 && args[0].ToLower() == "help")
      {
        Help();
        return;
      }

      // Both the source and the target must be given; otherwise usage is shown without an error
      // exit code.
      if (args.Length < 2)
      {
        Console.WriteLine("Migration failed: missing binding argument.");
        Console.WriteLine();
        Help();
        return;
      }

      // Scans every argument, including the source and target, so any argument equal to "verbose"
      // in any case turns on detailed output.
      SetVerbose(args);

      // Only the arguments after the source and target are parsed as options.
      TransferContext context = new TransferContext(true, CommandLineUtil.ParseParameters(args, 2));
      context.IsEstimated = false;
      context.RecordInserted += OnRecordInserted;
      context.Created += OnDatabaseCreated;
      context.Deleted += OnDatabaseDeleted;
      context.Finalized += OnDatabaseFinalized;
      context.TableCopying += OnTableCopying;
      context.TableSkipped += context_TableSkipped;
      context.TableCopied += OnTableCopied;
      context.TableNotFound += OnTableNotFound;

      try
      {
        // The first argument is the source and the second the target, each passed through
        // unchanged.
        TransferUtil.CopyDatabase(args[0], args[1], context);
      }
      catch (Exception ex)
      {
        Console.Out.WriteLine("Migration failed with error: " + ex);
        Console.Out.WriteLine();
        Console.Out.WriteLine("Try \"migrate help\" for more information");
        // The exit code is set only here, so a run that completes leaves it at 0.
        Environment.ExitCode = 1;
      }
    }

    /// <summary>
    /// With verbose on, the formatted script output comes before the message. Otherwise a blank
    /// line stands in its place.
    /// </summary>
    static private void OnDatabaseCreated(object sender, DatabaseCreatedArgs e)
    {
      Console.WriteLine("{1}Database created: {0}".FormatWith(e.ConnectionString,
                                                              verbose ? e.ScriptOutput.FormatExecOutput() : "\r\n"));
    }

    static private void OnDatabaseDeleted(object sender, DatabaseDeletedArgs e)
    {
      Console.WriteLine("{1}Database deleted: {0}".FormatWith(e.ConnectionString,
                                                              verbose ? e.ScriptOutput.FormatExecOutput() : "\r\n"));
    }

    static private void OnDatabaseFinalized(object sender, DatabaseFinalizedArgs e)
    {
      Console.WriteLine("{1}Database finalized: {0}".FormatWith(e.ConnectionString,
                                                                verbose ? e.ScriptOutput.FormatExecOutput() : "\r\n"));
    }

    /// <summary>
    /// The line ends with a carriage return but no new line, so each record overwrites the same
    /// console line with the running count and the record's first field value.
    /// </summary>
    static private void OnRecordInserted(object sender, RecordInsertedArgs e)
    {
      if (verbose)
      {
        count++;

        Console.Write("\tProcessed records: {0}. Current: {1}\r".FormatWith(count, e.Record.Fields[0].Value.ToString()));
      }
    }

    /// <summary>
    /// In verbose mode, a table that had records first gets a new line, so the message does not
    /// overwrite the last progress line.
    /// </summary>
    static private void OnTableCopied(object sender, TableCopiedArgs e)
    {
      if (verbose && e.Table.Count() > 0)
      {
        Console.WriteLine(string.Empty);
      }

      Console.WriteLine("Copied table: {0}".FormatWith(e.Table.Name));
    }

    /// <summary>
    /// Resets the running record count for the new table before printing its name and record count.
    /// </summary>
    static private void OnTableCopying(object sender, TableCopyingArgs e)
    {
      count = 0;
      Console.WriteLine("Copying table: {0}, records count: {1}".FormatWith(e.Table.Name, e.Table.Count()));
    }

    static private void OnTableNotFound(object sender, TableNotFoundArgs e)
    {
      Console.WriteLine("Table: {0} is not found".FormatWith(e.TableName));
    }

    /// <summary>
    /// Stops at the first match, and the flag is never cleared once set.
    /// </summary>
    static void SetVerbose(string[] args)
    {
      foreach (var arg in args)
      {
        if (arg.ToLower() == "verbose")
        {
          verbose = true;
          break;
        }
      }
    }

    private static void context_TableSkipped(object sender, TableCopyingArgs e)
    {
      Console.WriteLine("Table: {0} was skipped".FormatWith(e.Table.Name));
    }
  }
}
